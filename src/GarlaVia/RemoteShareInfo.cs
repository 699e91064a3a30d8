/*
 * Holds a remote's handle, name and icon for sharing.
 */
using GarlaVia.Model;

namespace GarlaVia {
    public class RemoteShareInfo {

        public string Handle { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }

    }

}
