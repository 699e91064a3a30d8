/*
 * JSON shape with two integer channel values named channel1 and channel2. Keys missing from the
 * input leave them at 0.
 */
using Newtonsoft.Json;

namespace GarlaVia.Model
{
    public class ScenarioConfiguration
    {
        [JsonProperty("channel1")]
        public int Channel1 { get; set; }

        [JsonProperty("channel2")]
        public int Channel2 { get; set; }
    }
}
