/*
 * Defines a row of the SQLite "rooms_device_keys" table, holding a handle, owner user id, last
 * save time and cloud flag.
 */
using System;

using SQLite;

namespace GarlaVia.Model {

    [Table("rooms_device_keys")]
    public class RoomDeviceKey {

        [PrimaryKey, AutoIncrement, Column("_id")]
        public int Id { get; set; }

        [Column("user_id")]
        public int? UserId { get; set; }

        [Column("handle")]
        public string Handle { get; set; }

        [Column("last_save")]
        public DateTime LastSave { get; set; }

        [Column("is_cloud")]
        public bool IsCloud { get; set; }

    }

}
