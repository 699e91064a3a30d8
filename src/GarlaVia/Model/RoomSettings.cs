/*
 * Holds a room's handle, color and icon in memory, with no table mapping and only a three-argument
 * constructor.
 */
namespace GarlaVia.Model
{
    public class RoomSettings
    {
        /// <summary>
        /// Arguments come in the order handle, color, icon, which puts color before icon, unlike
        /// the property order.
        /// </summary>
        public RoomSettings(string handle, string color, string icon)
        {
            this.Handle = handle;
            this.Color = color;
            this.Icon = icon;
        }

        public string Handle { get; set; }

        public string Icon { get; set; }

        public string Color { get; set; }
    }
}
