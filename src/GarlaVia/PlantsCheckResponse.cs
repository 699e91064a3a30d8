/*
 * The server's answer to a plants check, as full plant records.
 */
using Newtonsoft.Json;

namespace GarlaVia
{
    public class PlantsCheckResponse
    {
        [JsonProperty("plants")]
        public ApiPlant[] Plants { get; set; }
    }
}
