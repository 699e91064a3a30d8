/*
 * The JSON body that sends the client's known plant versions so the server can answer with the
 * plants that differ.
 */
using Newtonsoft.Json;

namespace GarlaVia
{
    public class PlantsCheckRequest : IApiRequest
    {
        [JsonProperty("clientApplication")]
        public string ClientApplication { get; set; }

        [JsonProperty("clientBuild")]
        public int ClientBuild { get; set; }

        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        [JsonProperty("clientModel")]
        public string ClientModel { get; set; }

        /// <summary>
        /// One handle-and-version entry per plant the client holds.
        /// </summary>
        [JsonProperty("plants")]
        public ApiPlantVersion[] Plants { get; set; }
    }
}
