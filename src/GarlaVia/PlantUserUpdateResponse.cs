/*
 * The server's reply to a user access change, carrying the updated user record.
 */
using Newtonsoft.Json;

namespace GarlaVia
{
    public class PlantUserUpdateResponse
    {
        [JsonProperty("plantUser")]
        public ApiPlantUser PlantUser { get; set; }
    }
}
