/*
 * The server's list of the users of a plant.
 */
using Newtonsoft.Json;

namespace GarlaVia
{
    public class PlantUsersResponse
    {
        [JsonProperty("users")]
        public ApiPlantUser[] Users { get; set; }
    }
}
