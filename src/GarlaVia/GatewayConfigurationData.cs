/*
 * Settable property bag with no logic, holding identifiers, certificates and key material for a
 * gateway plus a client key index. Nothing here validates or parses them.
 */
using GarlaVia.Model;
using Newtonsoft.Json;

namespace GarlaVia
{
    public class GatewayConfigurationData
    {
        public string PlantHandle { get; set; }

        public string GatewayId { get; set; }

        public string GatewayHandle { get; set; }

        public string GatewayCrt { get; set; }

        public string GatewayKey { get; set; }

        public string ServerCertificate { get; set; }

        public string CACertificate { get; set; }

        public int ClientKeyIndex { get; set; }
    }
}
