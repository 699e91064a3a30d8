/*
 * The JSON body that asks the server to share a plant with a recipient, optionally protected by a
 * PIN given as a salt and hash.
 */
using Newtonsoft.Json;

namespace GarlaVia
{
    public class PlantShareRequest : IApiRequest
    {
        [JsonProperty("clientApplication")]
        public string ClientApplication { get; set; }

        [JsonProperty("clientBuild")]
        public int ClientBuild { get; set; }

        [JsonProperty("plantHandle")]
        public string PlantHandle { get; set; }

        [JsonProperty("hasPin")]
        public bool HasPin { get; set; }

        /// <summary>
        /// Salt and hash are not filled by CopyFrom; the caller must set them when HasPin is true.
        /// </summary>
        [JsonProperty("pinSalt")]
        public string PinSalt { get; set; }

        [JsonProperty("pinHash")]
        public string PinHash { get; set; }

        [JsonProperty("recipientEmail")]
        public string RecipientEmail { get; set; }

        [JsonProperty("recipientGivenName")]
        public string RecipientGivenName { get; set; }

        [JsonProperty("recipientLastName")]
        public string RecipientLastName { get; set; }

        /// <summary>
        /// Also left to the caller, like the client fields.
        /// </summary>
        [JsonProperty("accessData")]
        public string AccessData { get; set; }

        /// <summary>
        /// Copies only the plant handle, the PIN flag and the recipient's details; client, PIN salt
        /// and hash and access data keep their current values.
        /// </summary>
        public void CopyFrom(PlantShareInfo info)
        {
            this.PlantHandle = info.PlantHandle;
            this.HasPin = info.HasPin;
            this.RecipientEmail = info.RecipientEmail;
            this.RecipientGivenName = info.RecipientGivenName;
            this.RecipientLastName = info.RecipientLastName;
        }
    }
}
