namespace GarlaVia
{
    using Newtonsoft.Json;

    /// <summary>Client register response.</summary>
    public class ClientRegisterResponse
    {
        /// <summary>Gets or sets the credential authority's certificate.</summary>
        ///
        /// <value>The credential authority's certificate.</value>
        [JsonProperty("caCertificate")]
        public string CACertificate { get; set; }

        /// <summary>Gets or sets the user's identifier.</summary>
        ///
        /// <value>The user's identifier.</value>
        [JsonProperty("userId")]
        public string UserId { get; set; }

        /// <summary>Gets or sets the user's certificate.</summary>
        ///
        /// <value>The user's certificate.</value>
        [JsonProperty("userPfx")]
        public string UserPfx { get; set; }
    }
}
