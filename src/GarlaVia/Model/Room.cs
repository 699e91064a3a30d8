/*
 * Defines a row of the SQLite "rooms" table, linked to its plant by PlantHandle, with a display
 * name, icon and color. UserId may be null.
 */
using SQLite;

namespace GarlaVia.Model {
    [Table("rooms")]
    public class Room {

        [PrimaryKey, AutoIncrement, Column("_id")]
        public int Id { get; set; }

        [Column("user_id")]
        public int? UserId { get; set; }

        [Column("handle")]
        public string Handle { get; set; }

        [Column("plant_handle")]
        public string PlantHandle { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("icon")]
        public string Icon { get; set; }

        [Column("color")]
        public string Color { get; set; }

    }

}
