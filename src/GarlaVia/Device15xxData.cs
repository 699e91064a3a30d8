/*
 * Holds the settings of a single-channel Finder 15xx dimmer and converts them between the device's
 * byte format and the JSON stored on a Device. UpdateDeviceConfiguration is the main path: it
 * reads any stored JSON, seeds the channel name on first sync, unpacks the device bytes with
 * UpdateChannel and writes the JSON back to device.Configuration. GetChannelBytes packs the same
 * fields the other way. Only channel 1 exists; getters return defaults and setters do nothing for
 * any other channel number.
 */
using System;
using System.Linq;
using GarlaVia.Model;
using Newtonsoft.Json;

namespace GarlaVia
{
    /// <summary>
    /// This class is persisted in the database as JSON.
    /// </summary>
    public class Device15xxData : YeslyDeviceData
    {
        public const string DefaultName = "15.71";
        public const string DefaultChannel1Name = "Channel 1";

        /// <summary>
        /// Also used by DeviceSupport.GetScenarioCount for every 15xx tag.
        /// </summary>
        public const int ScenarioCount = 8;

        public const int F1Max = 60;

        /// <summary>
        /// DimOnOff and DimScene are limited to 0..3 because each is packed into two bits of one
        /// byte, while DimRegulation uses a whole nibble and so allows 0..15.
        /// </summary>
        public const int DimOnOffMin = 0;
        public const int DimOnOffMax = 3;
        public const int DimSceneMin = 0;
        public const int DimSceneMax = 3;
        public const int DimRegulationMin = 0;
        public const int DimRegulationMax = 15;

        public override int DeviceNameLength => 12;
        public override int ChannelNameLength => 16;

        /// <summary>
        /// Two buttons per scenario, so 8 × 2 = 16 for any channel.
        /// </summary>
        public override int GetSupportedButtonsCount(int channel) => ScenarioCount * 2;

        // Channel 1
        public string Ch1Name { get; set; }
        public int Ch1F1 { get; set; }
        public int Ch1T1DimOnOff { get; set; }
        public int Ch1T1DimRegulation { get; set; }
        public int Ch1T1DimScene { get; set; }
        public int Ch1T2Function { get; set; }
        public int Ch1T2Memory { get; set; }
        public int Ch1T2Blackout { get; set; }

        /// <summary>
        /// Sets factory defaults. The default function code depends on the tag: 1 (MED in the LED
        /// table) for Finder1521Led, 7 (AUTO) for the other models.
        /// </summary>
        public Device15xxData(string tag)
        {
            Ch1Name = DefaultChannel1Name;

            Ch1F1 = 5;
            Ch1T1DimOnOff = 0;
            Ch1T1DimRegulation = 0;
            Ch1T1DimScene = 0;
            switch (tag)
            {
                case DeviceInfo.Finder1521Led:
                    Ch1T2Function = 1;
                    break;
                
                default:
                    Ch1T2Function = 7;
                    break;
            }
            Ch1T2Memory = 0;
            Ch1T2Blackout = 0;
        }

        /// <summary>
        /// The LED variant accepts a dimming rate down to 1; other models start at 5, which matches
        /// the constructor's default Ch1F1.
        /// </summary>
        public static int GetMinDimmingRate(string tag) => tag == DeviceInfo.Finder1521Led ? 1 : 5;

        /// <summary>
        /// Unpacks a channel reply: byte 5 is F1, byte 6 holds dimming values, byte 7 holds the
        /// function code in its high nibble plus the memory and blackout flags. If that code is not
        /// in the function table for the tag, the method returns with nothing changed. An unknown
        /// tag makes GetByCode throw.
        /// </summary>
        public void UpdateChannel(string tag, int channel, byte[] data)
        {
            var function = Device15xxFunction.GetByCode(tag, BitUtils.MostSignificantNibble(data[7]));
            if (function == null)
                return;

            var nameLength = Array.IndexOf(data, (byte)0, 8);
            if (nameLength != -1)
                nameLength = Math.Min(nameLength - 8, ChannelNameLength);
            else
                nameLength = ChannelNameLength;

            switch (channel)
            {
                case 1:
                    Ch1F1 = data[5];
                    // Byte 6's high nibble holds DimOnOff in its low two bits and DimScene in its
                    // upper two bits, and the low nibble is regulation. For example, 0xB7 gives
                    // high nibble 1011, so DimOnOff = 3, DimScene = 2 and DimRegulation = 7.
                    Ch1T1DimOnOff = BitUtils.MostSignificantNibble(data[6]) & 3;
                    Ch1T1DimScene = (BitUtils.MostSignificantNibble(data[6]) & 12) >> 2;
                    Ch1T1DimRegulation = BitUtils.LeastSignificantNibble(data[6]);
                    Ch1T2Function = function.Code;
                    // Memory and blackout are bits 0 and 1 of byte 7, the same positions
                    // GetChannelBytes writes them to.
                    Ch1T2Memory = BitUtils.Bit(data[7], 0);
                    Ch1T2Blackout = BitUtils.Bit(data[7], 1);
                    break;
            }
        }

        /// <summary>
        /// Builds a 27-byte block (8 + 16 + 3) from the channel 1 fields whatever channel is
        /// passed. Byte 0 is F1, byte 1 is the dimming byte, byte 2 is the function and flags, the
        /// name starts at byte 3 and the rest stays zero. Byte 1 matches byte 6 of UpdateChannel's
        /// input: scene 2, on/off 3, regulation 7 packs to 0x80 | 0x30 | 0x07 = 0xB7.
        /// </summary>
        public byte[] GetChannelBytes(int channel)
        {
            var nameBytes = GetValidChannelNameBytes(Ch1Name);

            var bytes = new byte[8 + ChannelNameLength + 3];
            bytes[0] = (byte)Ch1F1;
            bytes[1] = (byte)((Ch1T1DimScene << 6) | (Ch1T1DimOnOff << 4) | Ch1T1DimRegulation);
            bytes[2] = (byte)((Ch1T2Function << 4) | (Ch1T2Blackout << 1) | Ch1T2Memory);
            Array.Copy(nameBytes, 0, bytes, 3, nameBytes.Length);

            return bytes;
        }

        public string GetName(int channel)
        {
            switch (channel)
            {
                case 1: return Ch1Name;
                default: return null;
            }
        }

        public void SetName(int channel, string name)
        {
            switch (channel)
            {
                case 1:
                    // Trims the name; a null name throws here.
                    Ch1Name = name.Trim();
                    break;
            }
        }

        /// <summary>
        /// Returns null for any channel other than 1, or when the stored code is not in the tag's
        /// table.
        /// </summary>
        public Device15xxFunction GetFunction(string tag, int channel)
        {
            switch (channel)
            {
                case 1:
                    return Device15xxFunction.GetByCode(tag, Ch1T2Function);
            }

            return null;
        }

        public void SetFunction(int channel, Device15xxFunction function)
        {
            // The null check comes before the channel check, so a null function throws even for a
            // channel that would be ignored.
            if (function == null)
                throw new ArgumentNullException(nameof(function));

            switch (channel)
            {
                case 1: 
                    Ch1T2Function = function.Code;
                    break;
            }
        }

        public int GetF1(int channel)
        {
            switch (channel)
            {
                case 1: return Ch1F1;
                default: return 0;

            }
        }

        public void SetF1(int channel, int value)
        {
            switch (channel)
            {
                case 1:
                    Ch1F1 = value;
                    break;

            }
        }

        public int GetDimOnoff(int channel)
        {
            switch (channel)
            {
                case 1: return Ch1T1DimOnOff;
                default: return 0;
            }
        }

        public void SetDimOnoff(int channel, int value)
        {
            switch (channel)
            {
                case 1:
                    Ch1T1DimOnOff = value;
                    break;
            }
        }

        public int GetDimScene(int channel)
        {
            switch (channel)
            {
                case 1: return Ch1T1DimScene;
                default: return 0;
            }
        }

        public void SetDimScene(int channel, int value)
        {
            switch (channel)
            {
                case 1:
                    Ch1T1DimScene = value;
                    break;
            }
        }

        public int GetDimRegulation(int channel)
        {
            switch (channel)
            {
                case 1: return Ch1T1DimRegulation;
                default: return 0;
            }
        }

        public void SetDimRegulation(int channel, int value)
        {
            switch (channel)
            {
                case 1:
                    Ch1T1DimRegulation = value;
                    break;
            }
        }


        /// <summary>
        /// True only for channel 1 with a stored value of exactly 1.
        /// </summary>
        public bool GetMemory(int channel)
        {
            return channel == 1 && Ch1T2Memory == 1;
        }

        public void SetMemory(int channel, bool value)
        {
            switch (channel)
            {
                case 1:
                    Ch1T2Memory = value ? 1 : 0;
                    break;
            }
        }

        public bool GetBlackout(int channel)
        {
            return channel == 1 && Ch1T2Blackout == 1;
        }

        public void SetBlackout(int channel, bool value)
        {
            switch (channel)
            {
                case 1:
                    Ch1T2Blackout = value ? 1 : 0;
                    break;
            }
        }

        /// <summary>
        /// Compact JSON with no indentation; this string is what UpdateDeviceConfiguration stores
        /// in device.Configuration.
        /// </summary>
        public override string Serialize() => JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.None);
        /// <summary>
        /// Replaces a null name with an empty string and trims it; always reports success.
        /// </summary>
        public bool Normalize()
        {
            Ch1Name = Ch1Name?.Trim() ?? "";
            return true;
        }

        /// <summary>
        /// A null JSON string yields fresh defaults for the given tag instead of a deserialized
        /// object.
        /// </summary>
        public static Device15xxData Deserialize(string json, string deviceTag) =>
            json == null ? new Device15xxData(deviceTag) : JsonConvert.DeserializeObject<Device15xxData>(json);

        public static Device15xxData Deserialize(Device device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            // A device with no stored configuration gets the tag's defaults.
            return device.Configuration == null ? new Device15xxData(device.Tag) : Deserialize(device.Configuration, device.Tag);
        }

        /// <summary>
        /// Updates the device configuration for the specified channel.
        /// Channel is 1-based
        /// </summary>
        public static void UpdateDeviceConfiguration(Device device, int channel, byte[] data)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            if (data == null)
                throw new ArgumentNullException(nameof(data));

            var configuration = Device15xxData.Deserialize(device);

            // Only on the first sync, when nothing is stored yet, is the channel name seeded from
            // the device name. Later syncs keep the stored name, because UpdateChannel never
            // touches Ch1Name.
            if (device.Configuration == null)
            {
                configuration.Ch1Name = device.Name; // So initial device name can be changed right after sync'ing
            }

            configuration.UpdateChannel(device.Tag, channel, data);

            // The change lives only on the Device object until the caller persists it.
            device.Configuration = configuration.Serialize();
        }
    }
}
