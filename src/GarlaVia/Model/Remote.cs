/*
 * Local row for a remote that can be linked to a device channel, to a virtual button, or to both.
 * It also carries channel and button counts and up to two names and icons. The two IsLinked
 * properties only test whether the matching handle is non-null, and they are kept out of JSON.
 */
using SQLite;
using Newtonsoft.Json;

namespace GarlaVia.Model
{
    [Table("remotes")]
    public class Remote
    {
        [Column("_id"), PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Column("user_id")]
        public int? UserId { get; set; }

        [Column("handle")]
        public string Handle { get; set; }

        [Column("device_handle")]
        public string DeviceHandle { get; set; }

        [Column("device_channel")]
        public int DeviceChannel { get; set; }

        [Column("channels_count")]
        public int ChannelsCount { get; set; }

        [Column("buttons_count")]
        public int ButtonsCount { get; set; }

        [Column("virtual_button_handle")]
        public string VirtualButtonHandle { get; set; }

        [Column("name1")]
        public string Name1 { get; set; }

        [Column("name2")]
        public string Name2 { get; set; }

        /// <summary>
        /// New instances start with this icon in both slots until a value is assigned.
        /// </summary>
        [Column("icon1")]
        public string Icon1 { get; set; } = "device_light_bulb";

        [Column("icon2")]
        public string Icon2 { get; set; } = "device_light_bulb";

        [JsonIgnore]
        public bool IsLinkedToDevice
        {
            // Only null means unlinked, so an empty string still counts as linked.
            get { return DeviceHandle != null; }
        }

        [JsonIgnore]
        public bool IsLinkedToVirtualButton
        {
            get { return VirtualButtonHandle != null; }
        }

        public override string ToString()
        {
            return $"[Remote {Handle} Device = {DeviceHandle} VirtualButton = {VirtualButtonHandle}]";
        }
    }
}
