/*
 * Per-plant display settings stored in the plant_settings table, linked to a plant by its handle
 * and keyed by an auto-increment local id.
 */
using Newtonsoft.Json;
using SQLite;

namespace GarlaVia.Model
{
    [Table("plant_settings")]
    public class PlantSettings
    {
        /// <summary>
        /// The SQLite mapper needs a parameterless constructor to create instances when it reads
        /// rows.
        /// </summary>
        public PlantSettings()
        {
        }

        /// <summary>
        /// Name and UserId stay null here.
        /// </summary>
        public PlantSettings(string handle, string icon)
        {
            PlantHandle = handle;
            Icon = icon;
        }

        /// <summary>
        /// JsonIgnore keeps the local row id out of any JSON built from this object.
        /// </summary>
        [Column("_id"), PrimaryKey, AutoIncrement, JsonIgnore]
        public int Id { get; set; }

        [Column("user_id")]
        public int? UserId { get; set; }

        [Column("plant_handle")]
        public string PlantHandle { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("icon")]
        public string Icon { get; set; }
    }
}
