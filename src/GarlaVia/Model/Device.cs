/*
 * Defines a row of the SQLite "devices" table that is also serialized with Newtonsoft JSON.
 * Properties marked Ignore are not stored in the table, and those also marked JsonIgnore are left
 * out of the JSON too. AddressBytes is derived on each read by decoding Address as hex separated
 * by ":".
 */
using System;

using Newtonsoft.Json;

using SQLite;

namespace GarlaVia.Model {

    [Table("devices")]
    public class Device {

        [PrimaryKey, AutoIncrement, Column("_id")]
        public int Id { get; set; }

        [Column("user_id")]
        public int? UserId { get; set; }

        [Column("handle")]
        public string Handle { get; set; }

        [Column("plant_handle")]
        public string PlantHandle { get; set; }

        [Column("tag")]
        public string Tag { get; set; }

        [Column("device_id")]
        public string DeviceId { get; set; }

        [Column("address")]
        public string Address { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("pin")]
        public string Pin { get; set; }

        [Column("data")]
        public byte[] Data { get; set; }

        [Column("configuration")]
        public string Configuration { get; set; }

        [Column("last_save")]
        public DateTime LastSave { get; set; }

        [Column("is_cloud")]
        public bool IsCloud { get; set; }

        [Column("gateway_handle")]
        public string GatewayHandle { get; set; }

        /// <summary>
        /// Flags, DeviceCount and FirmwareVersion exist only in memory and appear in neither the
        /// table nor the JSON.
        /// </summary>
        [Ignore, JsonIgnore]
        public int Flags { get; set; }

        public const int AddressLength = 6;

        [Ignore, JsonIgnore]
        public int DeviceCount { get; set; }

        [Ignore, JsonIgnore]
        public int FirmwareVersion { get; set; }

        /// <summary>
        /// Marked Ignore but not JsonIgnore, so it is decoded from Address each time JSON is
        /// written.
        /// </summary>
        [Ignore]
        public byte[] AddressBytes => BitUtils.DecodeHexString(Address, ":");

        public override string ToString() {
            return "[Device " + Handle + " Plant = " + PlantHandle + "]";
        }

    }

}
