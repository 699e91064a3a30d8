/*
 * The server's reply to a share request, carrying the resulting shared-plant record.
 */
using Newtonsoft.Json;

namespace GarlaVia
{
    public class PlantShareResponse
    {
        [JsonProperty("plantShared")]
        public ApiPlantShared PlantShared { get; set; }
    }
}
