/*
 * The server's reply to a plant update, carrying the stored plant.
 */
using Newtonsoft.Json;

namespace GarlaVia
{
    public class PlantUpdateResponse
    {
        [JsonProperty("plant")]
        public ApiPlant Plant { get; set; }
    }
}
