/*
 * Defines a row of the SQLite "plants" table that holds local and server state, sharing
 * permissions and home settings. Computed properties derive the current user's rights from Role,
 * AccessPolicy and the access window. IsValidTech is the base check that the Can* properties build
 * on.
 */
using System;

using Newtonsoft.Json;

using SQLite;

namespace GarlaVia.Model {

    [Table("plants")]
    public class Plant {

        [PrimaryKey, AutoIncrement, Column("_id"), JsonIgnore]
        public int Id { get; set; }

        [Column("user_id")]
        public int? UserId { get; set; }

        [Column("handle")]
        public string Handle { get; set; }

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

        [Column("show_in_home")]
        public bool ShowInHome { get; set; }

        [Column("salt")]
        public byte[] Salt { get; set; }

        [Column("status")]
        public string Status { get; set; }

        [Column("client_id")]
        public string ClientId { get; set; }

        [Column("client_serial")]
        public int ClientSerial { get; set; }

        [Column("server_data")]
        public string ServerData { get; set; }

        [Column("server_last_save")]
        public DateTime ServerLastSave { get; set; }

        /// <summary>
        /// IsActive is stored in the table but left out of the JSON.
        /// </summary>
        [Column("is_active"), JsonIgnore]
        public bool IsActive { get; set; }

        [Column("version")]
        public int Version { get; set; }

        [Column("role")]
        public string Role { get; set; }

        [Column("access_policy")]
        public string AccessPolicy { get; set; }

        [Column("access_to")]
        public DateTime? AccessTo { get; set; }

        [Column("access_from")]
        public DateTime? AccessFrom { get; set; }

        [Column("is_dirty")]
        public bool IsDirty { get; set; }

        [Column("has_owner")]
        public bool HasOwner { get; set; }

        [Column("home_settings")]
        public string HomeSettings { get; set; }

        [Column("home_settings_version")]
        public int HomeSettingsVersion { get; set; }

        [Column("sync_home_settings")]
        public bool SyncHomeSettings { get; set; }

        [Column("user_can_edit")]
        public bool UserCanEdit { get; set; }

        [Column("user_can_manage_gateways")]
        public bool UserCanManageGateways { get; set; }

        [Column("user_can_share")]
        public bool UserCanShare { get; set; }

        [Column("user_can_play_ble")]
        public bool UserCanPlayBle { get; set; }

        /// <summary>
        /// The only column with a non-default initial value: a newly constructed plant starts with
        /// this set to true.
        /// </summary>
        [Column("user_can_manage_techs")]
        public bool UserCanManageTechs { get; set; } = true;

        public override string ToString() {
            return $"[Plant {Handle} ServerLastSave = {ServerLastSave}]";
        }

        /// <summary>
        /// True only for the TECH role when the policy is "forever" or local time lies inside the
        /// window, both ends included. A null AccessFrom or AccessTo makes its comparison false, so
        /// that window fails. For example, a window of 09:00 to 17:00 passes at 12:00.
        /// </summary>
        public bool IsValidTech =>
            Role == "TECH" &&
            (AccessPolicy == "forever" ||
            AccessFrom <= DateTime.Now && DateTime.Now <= AccessTo);

        public bool IsOwner => Role == "OWNER";

        public bool IsUser => Role == "USER";

        public bool CanShowInHome => IsValidTech || IsOwner;

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads IsOwner || (IsValidTech &amp;&amp;
        /// !HasOwner).
        /// </summary>
        public bool CanBecomeOwner => IsOwner || IsValidTech && !HasOwner;

        /// <summary>
        /// Only a valid tech on a plant that has no owner yet can hand it over.
        /// </summary>
        public bool CanHandover => IsValidTech && !HasOwner;

        /// <summary>
        /// Grants editing only to owners and valid techs.
        /// </summary>
        public bool CanEdit => (IsValidTech || IsOwner) && !IsUser;

    }

}
