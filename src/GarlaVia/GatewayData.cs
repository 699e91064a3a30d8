/*
 * Property bag holding one endpoint address string.
 */
using GarlaVia.Model;
using Newtonsoft.Json;

namespace GarlaVia
{
    public class GatewayData
    {
        public string MqttEndpointAddress { get; set; }
    }
}
