/*
 * Describes a version notice for a client application: the build it applies to, whether it blocks
 * use, when it takes effect, and messages keyed by string with a title and text.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarlaVia
{
    public class VersionManagement
    {
        [JsonProperty("application")]
        public string ApplicationName { get; set; }

        [JsonProperty("build")]
        public int BuildNumber { get; set; }
        
        [JsonProperty("isBlocking")]
        public bool IsBlocking { get; set; }

        /// <summary>
        /// Non-nullable, so a missing or null validFrom leaves DateTime's default value.
        /// </summary>
        [JsonProperty("validFrom", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime ValidFrom { get; set; }

        /// <summary>
        /// Each entry holds one title and one text; a missing key leaves the dictionary null.
        /// </summary>
        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, VersionManagementMessage> Message { get; set; }
    }

    public class VersionManagementMessage
    {
        [JsonProperty("text")]
        public string text;

        [JsonProperty("title")]
        public string title;
    }
}
