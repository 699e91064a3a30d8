/*
 * Maps one row of the SQLite table named configuration, holding a user's profile fields, tokens,
 * client details and certificate strings, plus several nullable timestamps. Column names come from
 * the attributes. The two Ignore properties are computed from stored columns and are not persisted
 * themselves.
 */
using System;
using System.Linq;
using SQLite;

namespace GarlaVia
{
    [Table("configuration")]
    public class Configuration
    {
        public const int VERSION = 101;

        /// <summary>
        /// Stored in the column _id as the primary key.
        /// </summary>
        [PrimaryKey, Column("_id")]
        public int Id { get; set; }

        [Column("schema_version")]
        public int SchemaVersion { get; set; }

        [Column("user_id")]
        public int UserId { get; set; }

        [Column("user_given_name")]
        public string UserGivenName { get; set; }

        [Column("user_last_name")]
        public string UserLastName { get; set; }

        [Column("user_email")]
        public string UserEmail { get; set; }

        [Column("user_sharing_code")]
        public string UserSharingCode { get; set; }

        [Column("user_country")]
        public string UserCountry { get; set; }

        [Column("user_language")]
        public string UserLanguage { get; set; }

        [Column("mobile_token")]
        public string MobileToken { get; set; }

        [Column("last_update")]
        public DateTime LastUpdate { get; set; }

        [Column("user_markets")]
        public string UserMarkets { get; set; }

        [Column("gcm_token")]
        public string GcmToken { get; set; }

        [Column("apn_token")]
        public string ApnToken { get; set; }

        /// <summary>
        /// Nullable, unlike LastUpdate, so an unset value is stored as null. The two dates after it
        /// work the same way.
        /// </summary>
        [Column("privacy_policy_accepted_on")]
        public DateTime? PrivacyPolicyAcceptedOn { get; set; }

        [Column("tutorial_finished_on")]
        public DateTime? TutorialFinishedOn { get; set; }

        [Column("registration_skipped_on")]
        public DateTime? RegistrationSkippedOn { get; set; }

        [Column("client_id")]
        public string ClientId { get; set; }

        [Column("client_model")]
        public string ClientModel { get; set; }

        [Column("ca_certificate")]
        public string CACertificate { get; set; }

        [Column("mqtt_certificate")]
        public string MqttCertificate { get; set; }

        [Column("user_handle")]
        public string UserHandle { get; set; }

        [Column("user_pfx")]
        public string UserPfx { get; set; }        

        [Ignore]
        public int[] UserMarketIds
        {
            // Parses UserMarkets as colon-separated ids, so "3:7" gives [3, 7]. A null or empty
            // string gives null, and a non-numeric part makes int.Parse throw FormatException.
            get
            {
                if (!string.IsNullOrEmpty(UserMarkets))
                {
                    var marketIds = UserMarkets.Split(':')
                        .Select(x => int.Parse(x))
                        .ToArray();

                    return marketIds;
                }

                return null;
            }
            set
            {
                // [3, 7] is stored as "3:7". An empty array stores an empty string, which the
                // getter then reads back as null.
                UserMarkets = value != null ? string.Join(":", value) : null;
            }
        }

        [Ignore]
        public string UserDisplayName
        {
            get
            {
                // Either name alone is enough: given name "Ann" with a null last name gives "Ann"
                // after Trim.
                if (!string.IsNullOrEmpty(UserGivenName) || !string.IsNullOrEmpty(UserLastName))
                {
                    return string.Format("{0} {1}", UserGivenName, UserLastName).Trim();
                }
                else
                {
                    // Used only when both names are null or empty, and it may itself be null.
                    return UserEmail;
                }
            }
        }

    }
}
