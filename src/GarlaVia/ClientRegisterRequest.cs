namespace GarlaVia
{
    using Newtonsoft.Json;

    /// <summary>Client register request.</summary>
    public class ClientRegisterRequest : IApiRequest
    {
        /// <summary>Gets or sets the client's identifier.</summary>
        ///
        /// <value>The client's identifier.</value>
        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        /// <summary>Gets or sets the client application.</summary>
        ///
        /// <value>The client application.</value>
        [JsonProperty("clientApplication")]
        public string ClientApplication { get; set; }

        /// <summary>Gets or sets the client application build.</summary>
        ///
        /// <value>The client application build.</value>
        [JsonProperty("clientBuild")]
        public int ClientBuild { get; set; }

        /// <summary>Gets or sets the client model.</summary>
        ///
        /// <value>The client model.</value>
        [JsonProperty("clientModel")]
        public string ClientModel { get; set; }
    }
}
