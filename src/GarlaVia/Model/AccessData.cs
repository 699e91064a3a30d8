using Newtonsoft.Json;

namespace GarlaVia.Model
{
    public class AccessData
    {
        [JsonProperty("devices")]
        public string[] Devices { get; set; }

        [JsonProperty("virtualButtons")]
        public string[] VirtualButtons { get; set; }

        public static string SerializeFromHandles(string[] devicesHandles, string[] virtualButtonsHandles)
        {
            var ad = new AccessData
            {
                Devices = devicesHandles,
                VirtualButtons = virtualButtonsHandles
            };

            var s = JsonConvert.SerializeObject(ad, Formatting.None);

            return s;
        }
    }
}
