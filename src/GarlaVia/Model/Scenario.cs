/*
 * Defines a row of the SQLite "scenarios" table, tied to a device by DeviceHandle. Its Id and
 * UserId are kept out of the JSON.
 */
using System;

using Newtonsoft.Json;

using SQLite;

namespace GarlaVia.Model {

    [Table("scenarios")]
    public class Scenario {

        [PrimaryKey, AutoIncrement, Column("_id"), JsonIgnore]
        public int Id { get; set; }

        [Column("user_id"), JsonIgnore]
        public int? UserId { get; set; }

        [Column("handle")]
        public string Handle { get; set; }

        [Column("device_handle")]
        public string DeviceHandle { get; set; }

        [Column("type")]
        public string Type { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("configuration")]
        public string Configuration { get; set; }

        [Column("last_save")]
        public DateTime LastSave { get; set; }

        [Column("is_cloud")]
        public bool IsCloud { get; set; }

        [Column("index")]
        public int Index { get; set; }

        /// <summary>
        /// True once a handle is assigned. This value is neither stored nor serialized.
        /// </summary>
        [Ignore, JsonIgnore]
        public bool Exists => Handle != null;

    }

}
