/*
 * Provides helpers shared by the Finder device screens. They cut a name to a UTF-8 byte limit,
 * build localization and image keys from the device tag and a function tag, pull a button's secret
 * out of its stored text and give the scenario count per model. Unknown tags do not throw here:
 * the key builders insert an empty segment and the scenario count is 0.
 */
using System.Text;
using GarlaVia.Model;

namespace GarlaVia
{
    public static class DeviceSupport
    {
        /// <summary>
        /// Drops one character at a time from the end until the UTF-8 form fits. For example,
        /// "Cucina€" is 6 + 3 = 9 bytes, so with a limit of 8 it becomes "Cucina" (6 bytes). A null
        /// name throws in GetBytes.
        /// </summary>
        public static byte[] GetNameBytes(string name, int maxLength)
        {
            var bytes = Encoding.UTF8.GetBytes(name);
            while (bytes.Length > maxLength)
            {
                name = name.Substring(0, name.Length - 1);
                bytes = Encoding.UTF8.GetBytes(name);
            }

            return bytes;
        }

        /// <summary>
        /// This returns a function as specified in the localization for given tag.
        /// Device function may be device specific, so we have to take the device into
        /// account.
        /// </summary>
        public static string GetLocalizableFunctionName(Device device, string tag)
        {
            string deviceInfoTag = null;

            switch (device.Tag)
            {
                case DeviceInfo.Finder1322:
                case DeviceInfo.Finder13S2:
                case DeviceInfo.Finder1372:
                    deviceInfoTag = "1372";
                    break;

                case DeviceInfo.Finder1521:
                case DeviceInfo.Finder1571:
                case DeviceInfo.Finder1521Led:
                    deviceInfoTag = "1571";
                    break;
            }

            return $"device_{deviceInfoTag}_function_name_{tag}";
        }

        /// <summary>
        /// Only the 1322 function "RIa" and the 13S2 function "TP" get model-specific images; every
        /// other 13xx function uses the 1372 image. An unlisted device tag again leaves an empty
        /// segment.
        /// </summary>
        public static string GetFunctionImageName(Device device, string functionTag)
        {
            string imageTag = null;

            switch (device.Tag)
            {
                case DeviceInfo.Finder1322:
                    switch (functionTag)
                    {
                        case "RIa":
                            imageTag = "1322";
                            break;

                        default:
                            imageTag = "1372";
                            break;
                    }
                    break;

                case DeviceInfo.Finder1372:
                    imageTag = "1372";
                    break;

                case DeviceInfo.Finder13S2:
                    switch (functionTag)
                    {
                        case "TP":
                            imageTag = "13S2";
                            break;

                        default:
                            imageTag = "1372";
                            break;
                    }
                    break;

                case DeviceInfo.Finder1521:
                case DeviceInfo.Finder1571:
                case DeviceInfo.Finder1521Led:
                    imageTag = "1571";
                    break;
            }

            return $"device_{imageTag}_function_{functionTag}";

        }

        /// <summary>
        /// The secret is 32 characters of colon-separated hex, starting at index 5 when Data begins
        /// with 'F' and at index 17 otherwise. Data shorter than the start index plus 32 makes
        /// Substring throw.
        /// </summary>
        public static byte [] GetDeviceButtonSecret(DeviceButton button)
        {
            if (button.Data[0] == 'F')
            {
                return BitUtils.DecodeHexString(button.Data.Substring(5, 32), ":");
            }

            return BitUtils.DecodeHexString(button.Data.Substring(17, 32), ":");
        }

        /// <summary>
        /// Devices outside the 13xx and 15xx families report no scenarios.
        /// </summary>
        public static int GetScenarioCount(Device device)
        {
            switch(device.Tag)
            {
                case DeviceInfo.Finder1372:
                case DeviceInfo.Finder1322:
                case DeviceInfo.Finder13S2:
                    return Device13xxData.ScenarioCount;

                case DeviceInfo.Finder1571:
                case DeviceInfo.Finder1521:
                case DeviceInfo.Finder1521Led:
                    return Device15xxData.ScenarioCount;

                default:
                    return 0;
            }
        }
    }
}
