/*
 * Request body for accepting a shared plant, identifying the calling client and carrying the pin
 * under the JSON names in the attributes.
 */
using Newtonsoft.Json;

namespace GarlaVia
{
	public class PlantSharedAcceptRequest : IApiRequest
	{
		[JsonProperty("clientApplication")]
		public string ClientApplication { get; set; }

		[JsonProperty("clientBuild")]
		public int ClientBuild { get; set; }

		[JsonProperty("clientId")]
		public string ClientId { get; set; }

		[JsonProperty("clientModel")]
		public string ClientModel { get; set; }

		/// <summary>
		/// Here the pin is sent as a plain string, while the handover request sends a salt and hash
		/// instead.
		/// </summary>
		[JsonProperty("pin")]
		public string Pin { get; set; }

		[JsonProperty("obsoleteClientId")]
		public string ObsoleteClientId { get; set; }
	}
}
