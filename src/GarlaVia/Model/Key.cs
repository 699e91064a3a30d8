/*
 * Defines a row of the SQLite "keys" table that stores a secret and counter together with handles
 * linking it to a device, button, virtual button or scenario. Type holds one of six "AES128/..."
 * strings. Three factories build unsaved keys from buttons, and each one gives the new key a new
 * random GUID handle.
 */
using System;

using Newtonsoft.Json;

using SQLite;

namespace GarlaVia.Model {

    [Table("keys")]
    public class Key {

        public static readonly string TypeMaster = "AES128/MASTER";
        public static readonly string TypeSlave = "AES128/SLAVE";
        public static readonly string TypeScenario = "AES128/SCENARIO";
        public static readonly string TypeEnocean = "AES128/ENOCEAN";
        public static readonly string TypeGateway = "AES128/GATEWAY";
        public static readonly string TypeFinderButton = "AES128/FINDERBUTTON";

        /// <summary>
        /// All three sizes are 16 bytes, the 128 bits named in the type strings.
        /// </summary>
        public const int MasterKeySize = 16;
        public const int SlaveKeySize = 16;
        public const int EnoceanKeySize = 16;

        /// <summary>
        /// Builds an Enocean key whose secret comes from DeviceSupport for that button. The button
        /// number is stored in Button, and Counter stays 0.
        /// </summary>
        public static Key FromDeviceButton(DeviceButton button, int buttonNumber) {
            return new Key() {
                Type = TypeEnocean,
                Handle = Guid.NewGuid().ToString(),
                DeviceButtonHandle = button.Handle,
                Secret = DeviceSupport.GetDeviceButtonSecret(button),
                Button = buttonNumber
            };
        }

        /// <summary>
        /// Builds a scenario key from a virtual button. Secret is assigned by reference, so the key
        /// and the button share one array, and Counter starts from the button's current value.
        /// </summary>
        public static Key FromVirtualButton(VirtualButton button) {
            return new Key() {
                Type = TypeScenario,
                Handle = Guid.NewGuid().ToString(),
                VirtualButtonHandle = button.Handle,
                Secret = button.Secret,
                Counter = button.Counter
            };
        }

        /// <summary>
        /// Builds a Finder button key. The device supplies only the handle, and the secret array is
        /// taken by reference from the given key.
        /// </summary>
        public static Key FromFinderButton(Device button, Key key, int buttonNumber) {
            return new Key() {
                Type = TypeFinderButton,
                Handle = Guid.NewGuid().ToString(),
                DeviceButtonHandle = button.Handle,
                Secret = key.Secret,
                Button = buttonNumber
            };
        }

        /// <summary>
        /// The local row id is never written to JSON.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("_id"), JsonIgnore]
        public int Id { get; set; }

        [Column("user_id")]
        public int? UserId { get; set; }

        [Column("type")]
        public string Type { get; set; }

        [Column("handle")]
        public string Handle { get; set; }

        [Column("device_handle")]
        public string DeviceHandle { get; set; }

        [Column("device_button_handle")]
        public string DeviceButtonHandle { get; set; }

        [Column("virtual_button_handle")]
        public string VirtualButtonHandle { get; set; }

        [Column("scenario_handle")]
        public string ScenarioHandle { get; set; }

        [Column("pin")]
        public string Pin { get; set; }

        [Column("secret")]
        public byte[] Secret { get; set; }

        [Column("counter")]
        public int Counter { get; set; }

        [Column("last_save")]
        public DateTime LastSave { get; set; }

        [Column("is_cloud")]
        public bool IsCloud { get; set; }

        [Column("channel")]
        public int Channel { get; set; }

        [Column("button")]
        public int Button { get; set; }

        [Column("index")]
        public int Index { get; set; }

    }

}
