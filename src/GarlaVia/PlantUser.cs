/*
 * Defines a row of the SQLite "plants_users" table, describing one person's role, access policy
 * and access window on a plant. Its Id is kept out of the JSON, and the dates are nullable.
 */
using System;

using Newtonsoft.Json;

using SQLite;

namespace GarlaVia {

    [Table("plants_users")]
    public class PlantUser {

        [Column("_id"), PrimaryKey, AutoIncrement, JsonIgnore]
        public int Id { get; set; }

        [Column("handle")]
        public string Handle { get; set; }

        [Column("first_name")]
        public string FirstName { get; set; }

        [Column("last_name")]
        public string LastName { get; set; }

        [Column("email")]
        public string Email { get; set; }

        [Column("role")]
        public string Role { get; set; }

        [Column("access_policy")]
        public string AccessPolicy { get; set; }

        /// <summary>
        /// These dates may be null, for example when the policy has no window.
        /// </summary>
        [Column("access_to")]
        public DateTime? AccessTo { get; set; }

        [Column("access_from")]
        public DateTime? AccessFrom { get; set; }

        [Column("status")]
        public string Status { get; set; }

        [Column("last_save")]
        public DateTime? LastSave { get; set; }

        [Column("plant_handle")]
        public string PlantHandle { get; set; }

    }

}
