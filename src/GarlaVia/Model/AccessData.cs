/*
 * Builds the compact JSON payload that carries device handles and virtual-button handles together,
 * under the keys "devices" and "virtualButtons".
 */
using Newtonsoft.Json;

namespace GarlaVia.Model
{
    public class AccessData
    {
        [JsonProperty("devices")]
        public string[] Devices { get; set; }

        [JsonProperty("virtualButtons")]
        public string[] VirtualButtons { get; set; }

        /// <summary>
        /// Wraps both arrays as given and serializes with no indentation. Default Json.NET settings
        /// write a null array as JSON null rather than leaving the key out.
        /// </summary>
        public static string SerializeFromHandles(string[] devicesHandles, string[] virtualButtonsHandles)
        {
            var accessData = new AccessData
            {
                Devices = devicesHandles,
                VirtualButtons = virtualButtonsHandles
            };

            return JsonConvert.SerializeObject(accessData, Formatting.None);
        }
    }
}
