/*
 * Defines a row of the SQLite "device_buttons" table whose Type is one of two string constants.
 * FromFinderButton turns a Device into a button row by copying the shared identity fields.
 * DeviceCount exists only in memory.
 */
using System;

using Newtonsoft.Json;

using SQLite;

namespace GarlaVia.Model {

    [Table("device_buttons")]
    public class DeviceButton {

        public static readonly string TypeEnocean4 = "ENOCEAN4";
        public static readonly string TypeFinderButton = "FINDERBUTTON";

        /// <summary>
        /// Copies the user, handle, plant handle, name and save time from the device and sets Type
        /// to TypeFinderButton. Id stays 0, Data stays null and IsCloud stays false. A null device
        /// throws NullReferenceException.
        /// </summary>
        public static DeviceButton FromFinderButton(Device device) {
            return new DeviceButton() {
                UserId = device.UserId,
                Type = TypeFinderButton,
                Handle = device.Handle,
                PlantHandle = device.PlantHandle,
                Name = device.Name,
                LastSave = device.LastSave,
            };
        }

        [PrimaryKey, AutoIncrement, Column("_id")]
        public int Id { get; set; }

        [Column("user_id")]
        public int? UserId { get; set; }

        [Column("type")]
        public string Type { get; set; }

        [Column("handle")]
        public string Handle { get; set; }

        [Column("plant_handle")]
        public string PlantHandle { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("data")]
        public string Data { get; set; }

        [Column("last_save")]
        public DateTime LastSave { get; set; }

        [Column("is_cloud")]
        public bool IsCloud { get; set; }

        [Ignore, JsonIgnore]
        public int DeviceCount { get; set; }

    }

}
