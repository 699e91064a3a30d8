/*
 * Enums for MQTT connection state-change events and for a gateway's kind of connection: none,
 * remote or local.
 */
using GarlaVia.Model;

namespace PelraRio
{
    public enum MqttServiceConnectionStateChangedEvent
    {
        Connect = 1,
        Disconnect,
        Gateway
    }

    public enum MqttGatewayConnection
    {
        None,
        Remote,
        Local
    }
}
