/*
 * Defines the JSON shapes for plants as the server sends and checks them. ApiPlant is the full
 * record: metadata, the caller's permission flags and the plant content in ApiPlantData.
 * ApiPlantSettings carries rooms, remotes and their links, and ApiPlantVersion is the reduced
 * handle-and-version pair used to ask the server which plants changed.
 */
using System;
using Newtonsoft.Json;
using GarlaVia.Model;

namespace GarlaVia
{
    /// <summary>
    /// One plant as seen by the current user; the role, access window and UserCan flags describe
    /// that user's rights rather than the plant itself.
    /// </summary>
    public class ApiPlant
    {
        [JsonProperty("handle")]
        public string Handle { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Plant content comes as a nested object here, while PlantUpdateRequest sends the same key
        /// as a string.
        /// </summary>
        [JsonProperty("data")]
        public ApiPlantData Data { get; set; }

        /// <summary>
        /// Home settings travel as an opaque string with their own version number, separate from
        /// the plant Version.
        /// </summary>
        [JsonProperty("homeSettings")]
        public string HomeSettings { get; set; }

        [JsonProperty("homeSettingsVersion")]
        public int HomeSettingsVersion { get; set; }

        [JsonProperty("syncHomeSettings")]
        public bool SyncHomeSettings { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("showInHome")]
        public bool ShowInHome { get; set; }

        [JsonProperty("role")]
        public string Role { get; set; }

        [JsonProperty("accessPolicy")]
        public string AccessPolicy { get; set; }

        [JsonProperty("accessFrom")]
        public DateTime? AccessFrom { get; set; }

        [JsonProperty("accessTo")]
        public DateTime? AccessTo { get; set; }

        [JsonProperty("hasOwner")]
        public bool HasOwner { get; set; }

        /// <summary>
        /// Non-nullable, so a missing or null lastSave leaves DateTime's default value rather than
        /// null.
        /// </summary>
        [JsonProperty("lastSave")]
        public DateTime LastSave { get; set; }

        [JsonProperty("userCanEdit")]
        public bool UserCanEdit { get; set; }

        [JsonProperty("userCanManageGateways")]
        public bool UserCanManageGateways { get; set; }

        [JsonProperty("userCanManageTechs")]
        public bool UserCanManageTechs { get; set; }

        [JsonProperty("userCanShare")]
        public bool UserCanShare { get; set; }

        [JsonProperty("userCanPlayBle")]
        public bool UserCanPlayBle { get; set; }

        /// <summary>
        /// Nullable, so a plant without a client key reads as null rather than index 0.
        /// </summary>
        [JsonProperty("clientKeyIndex")]
        public int? ClientKeyIndex { get; set; }

        [JsonProperty("clientStatus")]
        public string ClientStatus { get; set; }
    }

    /// <summary>
    /// Content lists of a plant; each list is optional in the JSON.
    /// </summary>
    public class ApiPlantData
    {
        /// <summary>
        /// Starting every array empty, combined with NullValueHandling.Ignore below, means a key
        /// that is missing or null in the JSON leaves an empty array, so readers can iterate
        /// without null checks.
        /// </summary>
        public ApiPlantData()
        {
            Keys = new Key[] { };
            Devices = new Device[] { };
            DeviceButtons = new DeviceButton[] { };
            VirtualButtons = new VirtualButton[] { };
            Scenarios = new Scenario[] { };
        }

        [JsonProperty("keys", NullValueHandling = NullValueHandling.Ignore)]
        public Key[] Keys { get; set; }

        [JsonProperty("devices", NullValueHandling = NullValueHandling.Ignore)]
        public Device[] Devices { get; set; }

        [JsonProperty("deviceButtons", NullValueHandling = NullValueHandling.Ignore)]
        public DeviceButton[] DeviceButtons { get; set; }

        [JsonProperty("virtualButtons", NullValueHandling = NullValueHandling.Ignore)]
        public VirtualButton[] VirtualButtons { get; set; }

        [JsonProperty("scenarios", NullValueHandling = NullValueHandling.Ignore)]
        public Scenario[] Scenarios { get; set; }
    }

    /// <summary>
    /// Home layout of a plant; any part may be absent, and absent or null parts stay null.
    /// </summary>
    public class ApiPlantSettings
    {
        [JsonProperty("settings", NullValueHandling = NullValueHandling.Ignore)]
        public PlantSettings Settings { get; set; }

        [JsonProperty("rooms", NullValueHandling = NullValueHandling.Ignore)]
        public Room[] Rooms { get; set; }

        [JsonProperty("remotes", NullValueHandling = NullValueHandling.Ignore)]
        public Remote[] Remotes { get; set; }

        [JsonProperty("roomRemotes", NullValueHandling = NullValueHandling.Ignore)]
        public RoomRemote[] RoomRemotes { get; set; }
    }

    /// <summary>
    /// Minimal version marker sent in PlantsCheckRequest so the server can compare it with its own
    /// copy.
    /// </summary>
    public class ApiPlantVersion
    {
        [JsonProperty("handle")]
        public string Handle { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }

        /// <summary>
        /// A public field rather than a property, but the JsonProperty attribute still maps it to
        /// syncHomeSettings.
        /// </summary>
        [JsonProperty("syncHomeSettings")]
        public bool SyncHomeSettings;

        [JsonProperty("homeSettingsVersion")]
        public int HomeSettingsVersion { get; set; }
    }
}
