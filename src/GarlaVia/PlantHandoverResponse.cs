/*
 * Response to a handover, wrapping the single resulting share record.
 */
using Newtonsoft.Json;

namespace GarlaVia
{
	public class PlantHandoverResponse
	{
		[JsonProperty("plantShared")]
		public ApiPlantShared PlantShared { get; set; }
	}
}
