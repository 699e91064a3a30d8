/*
 * Request body for rejecting a shared plant, carrying only client identification fields and no
 * pin.
 */
using Newtonsoft.Json;

namespace GarlaVia
{
	public class PlantSharedRejectRequest : IApiRequest
	{
		[JsonProperty("clientApplication")]
		public string ClientApplication { get; set; }

		[JsonProperty("clientBuild")]
		public int ClientBuild { get; set; }

		[JsonProperty("clientId")]
		public string ClientId { get; set; }

		[JsonProperty("clientModel")]
		public string ClientModel { get; set; }
	}
}
