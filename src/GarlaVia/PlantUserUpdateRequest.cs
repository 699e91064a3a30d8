/*
 * The JSON body that changes one user's access to a plant: the policy and an optional time window,
 * plus the client identity.
 */
using System;
using Newtonsoft.Json;

namespace GarlaVia
{
    public class PlantUserUpdateRequest : IApiRequest
    {
        [JsonProperty("userHandle")]
        public string UserHandle { get; set; }

        [JsonProperty("plantHandle")]
        public string PlantHandle { get; set; }

        [JsonProperty("accessPolicy")]
        public string AccessPolicy { get; set; }

        /// <summary>
        /// Either end of the window may be null; with default null handling the key is still sent
        /// with a null value.
        /// </summary>
        [JsonProperty("accessFrom")]
        public DateTime? AccessFrom { get; set; }

        [JsonProperty("accessTo")]
        public DateTime? AccessTo { get; set; }

        [JsonProperty("clientApplication")]
        public string ClientApplication { get; set; }

        [JsonProperty("clientBuild")]
        public int ClientBuild { get; set; }
    }
}
