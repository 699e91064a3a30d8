/*
 * Local row for one plant share between a sender and a recipient. It holds their names, emails and
 * roles, the share status, and the times the plant was shared, accepted or rejected. LastUpdate
 * folds those three timestamps into one value, and ToString uses it for a short log form.
 * PlantType still maps to its column but is flagged as obsolete.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace GarlaVia.Model
{
    [Table("plants_shared")]
    public class PlantShared
    {
        [Column("_id"), PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Column("user_id")]
        public int? UserId { get; set; }

        [Column("handle")]
        public string Handle { get; set; }

        [Column("plant_handle")]
        public string PlantHandle { get; set; }

        [Column("plant_name")]
        public string PlantName { get; set; }

        [Column("plant_type"), Obsolete]
        public string PlantType { get; set; }

        /// <summary>
        /// SenderUserId is not nullable, unlike UserId, so an unset value reads as 0.
        /// </summary>
        [Column("sender_user_id")]
        public int SenderUserId { get; set; }

        [Column("sender_full_name")]
        public string SenderFullName { get; set; }

        [Column("sender_email")]
        public string SenderEmail { get; set; }

        [Column("recipient_given_name")]
        public string RecipientGivenName { get; set; }

        [Column("recipient_last_name")]
        public string RecipientLastName { get; set; }

        [Column("recipient_email")]
        public string RecipientEmail { get; set; }

        [Column("has_pin")]
        public bool HasPin { get; set; }

        [Column("show_in_home")]
        public bool ShowInHome { get; set; }

        [Column("salt")]
        public string Salt { get; set; }

        [Column("data")]
        public string Data { get; set; }

        [Column("home_settings")]
        public string HomeSettings { get; set; }

        [Column("shared_on")]
        public DateTime? SharedOn { get; set; }

        [Column("accepted_on")]
        public DateTime? AcceptedOn { get; set; }

        [Column("rejected_on")]
        public DateTime? RejectedOn { get; set; }

        [Column("status")]
        public string Status { get; set; }
        
        [Column("sender_role")]
        public string SenderRole { get; set; }

        [Column("recipient_role")]
        public string RecipientRole { get; set; }

        /// <summary>
        /// Takes the first non-null value in the order rejected, then accepted, then shared. For
        /// example, SharedOn and AcceptedOn set with RejectedOn null gives AcceptedOn. All three
        /// null gives null.
        /// </summary>
        public DateTime? LastUpdate => RejectedOn ?? AcceptedOn ?? SharedOn;

        public override string ToString()
        {
            // A null LastUpdate is formatted as empty text after "LastUpdate = ".
            return string.Format("[PlantShared {0} LastUpdate = {1}]", Handle, LastUpdate);
        }
    }
}
