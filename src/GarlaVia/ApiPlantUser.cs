/*
 * Holds one user's membership in a plant as exchanged with the server in JSON. It carries the
 * user's identity, role and status, plus an optional access policy with a time window and the last
 * save time.
 */
using System;
using Newtonsoft.Json;

namespace GarlaVia
{
    public class ApiPlantUser
    {
        [JsonProperty("handle")]
        public string Handle;

        [JsonProperty("firstName")]
        public string FirstName;

        [JsonProperty("lastName")]
        public string LastName;

        [JsonProperty("email")]
        public string Email;

        [JsonProperty("role")]
        public string Role;

        /// <summary>
        /// The policy, both ends of the access window and LastSave are left out of the JSON when
        /// null, so a user with no limits is written without any of these keys.
        /// </summary>
        [JsonProperty("accessPolicy", NullValueHandling = NullValueHandling.Ignore)]
        public string AccessPolicy;

        [JsonProperty("accessTo", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? AccessTo;

        [JsonProperty("accessFrom", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? AccessFrom;

        [JsonProperty("status")]
        public string Status;

        [JsonProperty("lastSave", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastSave;

        /// <summary>
        /// Serializer settings that write dates in ISO format and treat them as UTC, for callers
        /// that serialize this type with them.
        /// </summary>
        public JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
        {
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };
    }
}
