/*
 * The JSON body that sends a changed plant to the server: identity and version, name, content,
 * status and home settings.
 */
using System;
using Newtonsoft.Json;

namespace GarlaVia
{
    public class PlantUpdateRequest : IApiRequest
    {
        [JsonProperty("clientApplication")]
        public string ClientApplication { get; set; }

        [JsonProperty("clientBuild")]
        public int ClientBuild { get; set; }

        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        [JsonProperty("handle")]
        public string Handle { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Plant content goes out as a string, while ApiPlant receives the same data key as an
        /// ApiPlantData object.
        /// </summary>
        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("homeSettings")]
        public string HomeSettings { get; set; }

        /// <summary>
        /// Home settings have their own version number next to the plant Version.
        /// </summary>
        [JsonProperty("homeSettingsVersion")]
        public int HomeSettingsVersion { get; set; }

        [JsonProperty("syncHomeSettings")]
        public bool SyncHomeSettings { get; set; }

        /// <summary>
        /// These nullable flags use default null handling, so an unset flag is sent as an explicit
        /// null rather than left out.
        /// </summary>
        [JsonProperty("showInHome")]
        public bool? ShowInHome { get; set; }

        [JsonProperty("isTech")]
        public bool? IsTech { get; set; }

        [JsonProperty("isOwner")]
        public bool? IsOwner { get; set; }
    }
}
