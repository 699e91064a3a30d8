/*
 * Holds a room's handle, name, icon and color for sharing.
 */
using GarlaVia.Model;

namespace GarlaVia {
    public class RoomShareInfo {

        public string Handle { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string Color { get; set; }

    }

}
