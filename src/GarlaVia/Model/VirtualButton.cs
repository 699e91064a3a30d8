/*
 * Local row for a virtual button that belongs to a plant. It holds its type, name, secret bytes,
 * counter and last save time. Id, UserId, IsCloud and DeviceCount stay out of JSON. DeviceCount is
 * also not stored in the table.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace GarlaVia.Model
{
    [Table("virtual_buttons")]
    public class VirtualButton
	{
		[Column("_id"), PrimaryKey, AutoIncrement, JsonIgnore]
		public int Id { get; set; }

		[Column("user_id"), JsonIgnore]
		public int? UserId { get; set; }

		[Column("type")]
		public string Type { get; set; }

		/// <summary>
		/// A static field, so it is not a column. It is a fixed value for comparing with Type.
		/// </summary>
		public static readonly string TypeScenario = "AES128/SCENARIO";

		[Column("handle")]
		public string Handle { get; set; }

		[Column("plant_handle")]
		public string PlantHandle { get; set; }

		[Column("name")]
		public string Name { get; set; }

		[Column("secret")]
		public byte[] Secret { get; set; }

		[Column("counter")]
		public int Counter { get; set; }

		[Column("last_save")]
		public DateTime LastSave { get; set; }

		[Column("is_cloud"), JsonIgnore]
		public bool IsCloud { get; set; }

		/// <summary>
		/// Ignore skips this column, so the value is 0 after each load until code fills it.
		/// </summary>
		[Ignore, JsonIgnore]
		public int DeviceCount { get; set; }

		public override string ToString()
		{
			return $"[VirtualButton {Handle} Plant = {PlantHandle} Name = {Name}]";
		}
    }
}
