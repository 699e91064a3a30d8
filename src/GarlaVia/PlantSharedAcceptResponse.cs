/*
 * Response to accepting a share, returning only an integer client key index.
 */
using Newtonsoft.Json;

namespace GarlaVia
{
	public class PlantSharedAcceptResponse
	{
		[JsonProperty("clientKeyIndex")]
		public int ClientKeyIndex { get; set; }
	}
}
