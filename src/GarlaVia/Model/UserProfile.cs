/*
 * JSON form of a user profile exchanged with the API. Apart from id and handle, null fields are
 * left out of the output. FirstName is an alias for GivenName, so either JSON key fills the same
 * value, and UpdatedPlants never goes into JSON.
 */
using Newtonsoft.Json;

namespace GarlaVia.Model
{
    public class UserProfile
    {
        /// <summary>
        /// Id is a plain int with no null handling, so it is written even when unset, as 0.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("handle")]
        public string Handle { get; set; }

        [JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }

        [JsonProperty("givenName", NullValueHandling = NullValueHandling.Ignore)]
        public string GivenName { get; set; }

        [JsonProperty("lastName", NullValueHandling = NullValueHandling.Ignore)]
        public string LastName { get; set; }

        [JsonProperty("sharingCode", NullValueHandling = NullValueHandling.Ignore)]
        public string SharingCode { get; set; }

        [JsonProperty("mobileToken", NullValueHandling = NullValueHandling.Ignore)]
        public string MobileToken { get; set; }

        /// <summary>
        /// Reads and writes GivenName directly. A profile with GivenName set therefore emits both
        /// givenName and firstName with the same text.
        /// </summary>
        [JsonProperty("firstName", NullValueHandling = NullValueHandling.Ignore)]
        public string FirstName { get { return GivenName; } set { GivenName = value; } }

        /// <summary>
        /// Excluded from JSON, so it only carries data inside the app.
        /// </summary>
        [JsonIgnore]
        public string[] UpdatedPlants { get; set; }
    }
}
