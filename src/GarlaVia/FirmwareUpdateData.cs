/*
 * Settable property bag with no logic, describing a firmware version and its download location.
 */
using Newtonsoft.Json;

namespace GarlaVia
{
    public class FirmwareUpdateData
    {
        public string VersionName { get; set; }

        public int VersionNumber { get; set; }

        public string DownloadUrl { get; set; }
    }
}
