/*
 * Response to a shared-plants check, listing share records as an array.
 */
using Newtonsoft.Json;

namespace GarlaVia
{
	public class PlantsSharedCheckResponse
	{
		[JsonProperty("plantsShared")]
		public ApiPlantShared[] PlantsShared { get; set; }
	}
}
