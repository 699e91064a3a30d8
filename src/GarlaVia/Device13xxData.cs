namespace GarlaVia
{
    using System;
    using System.Linq;
    using SystemText = System.Text;
    using Newtonsoft.Json;
    using GarlaVia.Model;

    /// <summary>Represents a 13xx device's configuration data.</summary>
    public class Device13xxData : YeslyDeviceData
    {
        /// <summary>Gets the length of the name of the device.</summary>
        ///
        /// <value>The length of the name of the device.</value>
        public override int DeviceNameLength
        {
            get { return 12; }
        }

        /// <summary>Gets the length of the name of the channel.</summary>
        ///
        /// <value>The length of the name of the channel.</value>
        public override int ChannelNameLength
        {
            get { return 16; }
        }

        /// <summary>Gets a count of the supported buttons on the specified channel.</summary>
        ///
        /// <param name="channel">Device's channel.</param>
        ///
        /// <returns>Supported buttons for the specified channel.</returns>
        public override int GetSupportedButtonsCount(int channel)
        {
            return 4;
        }

        /// <summary>Gets or sets the ch 1 name.</summary>
        ///
        /// <value>The ch 1 name.</value>
        public string Ch1Name { get; set; }

        /// <summary>Gets or sets the ch 1 function.</summary>
        ///
        /// <value>The ch 1 function.</value>
        public int Ch1Function { get; set; }

        /// <summary>Gets or sets the using chanel 1 minute/second setting for parameter 1.</summary>
        ///
        /// <value>The using chanel 1 minute/second setting for parameter 1.</value>
        public int Ch1T1 { get; set; }

        /// <summary>Gets or sets the using chanel 1 minute/second setting for parameter 2.</summary>
        ///
        /// <value>The using chanel 1 minute/second setting for parameter 2.</value>
        public int Ch1T2 { get; set; }

        /// <summary>Gets or sets the ch 1 r count.</summary>
        ///
        /// <value>The ch 1 r count.</value>
        public int Ch1R { get; set; }

        /// <summary>Gets or sets the ch 2 name.</summary>
        ///
        /// <value>The ch 2 name.</value>
        public string Ch2Name { get; set; }

        /// <summary>Gets or sets the ch 2 function.</summary>
        ///
        /// <value>The ch 2 function.</value>
        public int Ch2Function { get; set; }

        /// <summary>Gets or sets the using chanel 2 minute/second setting for parameter 1.</summary>
        ///
        /// <value>The using chanel 2 minute/second setting for parameter 1.</value>
        public int Ch2T1 { get; set; }

        /// <summary>Gets or sets the using chanel 2 minute/second setting for parameter 2.</summary>
        ///
        /// <value>The using chanel 2 minute/second setting for parameter 2.</value>
        public int Ch2T2 { get; set; }

        /// <summary>Gets or sets the ch 2 r count.</summary>
        ///
        /// <value>The ch 2 r count.</value>
        public int Ch2R { get; set; }

        /// <summary>Initializes a new instance of the <see cref="Device13xxData" /> class.</summary>
        ///
        /// <param name="tag">The tag.</param>
        public Device13xxData(string tag)
        {
            // Both timers start at 1, which equals T1Min and T2Min, and R starts at RMin.
            Ch1Name = DefaultChannel1Name;

            // Tags other than the three listed leave both function codes at 0.
            switch (tag)
            {
                case DeviceInfo.Finder1372:
                case DeviceInfo.Finder1322:
                {
                    Ch1Function = 162;
                    Ch2Function = 162;
                    break;
                }

                case DeviceInfo.Finder13S2:
                {
                    Ch1Function = Device13xxFunction.FnShutter;
                    Ch2Function = Device13xxFunction.FnShutter;
                    break;
                }
            }

            Ch1T1 = 1;
            Ch1T2 = 1;
            Ch2Name = DefaultChannel2Name;
            Ch2T1 = 1;
            Ch2T2 = 1;
            Ch1R = 0;
            Ch2R = 0;
        }

        /// <summary>Updates the configuration of the specified channel.</summary>
        ///
        /// <param name="channel">Device's channel.</param>
        /// <param name="data">   Configuration data (optional). Received from the device.</param>
        public void UpdateChannel(int channel, byte[] data)
        {
            Device13xxFunction function;
            // A function code that is not in ByCode is ignored, and the stored configuration stays
            // as it was.
            if (!Device13xxFunction.ByCode.TryGetValue(data[5], out function))
            {
                return;
            }

            // The name starts at byte 8 and ends at the first zero byte. For example, a zero at
            // index 13 gives a 5-byte name. It is capped at ChannelNameLength, 16.
            var zeroPos = Array.IndexOf(data, (byte)0, 8);
            if (zeroPos != -1)
            {
                zeroPos = Math.Min(zeroPos - 8, ChannelNameLength);
            }
            else
            {
                zeroPos = ChannelNameLength;
            }

            // Bytes 5 to 7 and 24 are read, so data must be at least 25 bytes long or an index
            // exception is thrown.
            var channelName = SystemText.Encoding.UTF8.GetString(data, 8, zeroPos).Trim();

            // Channels other than 1 and 2 are parsed but nothing is stored.
            if (channel == 1)
            {
                Ch1Name = channelName;
                Ch1Function = function.Code;
                Ch1T1 = data[6];
                Ch1T2 = data[7];
                Ch1R = data[24];
            }

            if (channel == 2)
            {
                Ch2Name = channelName;
                Ch2Function = function.Code;
                Ch2T1 = data[6];
                Ch2T2 = data[7];
                Ch2R = data[24];
            }
        }

        /// <summary>Gets a Bluetooth payload for the specified channel.</summary>
        ///
        /// <param name="tag">   The tag.</param>
        /// <param name="channel">Device's channel.</param>
        ///
        /// <returns>The channel bytes.</returns>
        public byte[] GetChannelBytes(string tag, int channel)
        {
            // The stored function code must be found in ByCode. GetFunction returns null
            // otherwise, and the property reads below would then throw.
            var function = GetFunction(channel);
            var name = GetValidChannelNameBytes(GetName(channel));
            var payload = new byte[27];
            // The layout is byte 0 for the function, bytes 1 and 2 for the timers, the name from
            // byte 3, and byte 19 for R. The remaining bytes stay zero.
            payload[0] = (byte)((function.IsChannel1Only) && channel == 2 ? 0 : function.Code);
            payload[1] = (byte)(function.HasParameterT1 ? GetT(channel, 1) : 0);
            // The 13S2 always carries T2, matching SetFunction, which keeps that value at 1 or
            // above for this tag.
            payload[2] = (byte)(((function.HasParameterT2) || tag == DeviceInfo.Finder13S2) ? GetT(channel, 2) : 0);
            Array.Copy(name, 0, payload, 3, name.Length);
            // R is sent only for the 13S2 and is zero for the other tags.
            payload[19] = (byte)(tag == DeviceInfo.Finder13S2 ? GetR(channel) : 0);
            return payload;
        }

        /// <summary>Gets the name of the channel.</summary>
        ///
        /// <param name="channel">Device's channel.</param>
        ///
        /// <returns>The name.</returns>
        public string GetName(int channel)
        {
            return channel == 1 ? Ch1Name : (channel == 2 ? Ch2Name : null);
        }

        /// <summary>Sets the name of the channel.</summary>
        ///
        /// <param name="channel">Device's channel.</param>
        /// <param name="name">   The name.</param>
        public void SetName(int channel, string name)
        {
            if (channel == 1)
            {
                Ch1Name = name;
            }

            if (channel == 2)
            {
                Ch2Name = name;
            }
        }

        /// <summary>Gets the function of the channel.</summary>
        ///
        /// <param name="channel">Device's channel.</param>
        ///
        /// <returns>The function.</returns>
        public Device13xxFunction GetFunction(int channel)
        {
            if (channel == 1)
            {
                Device13xxFunction function;
                if (Device13xxFunction.ByCode.TryGetValue(Ch1Function, out function))
                {
                    return function;
                }
            }
            else if (channel == 2)
            {
                Device13xxFunction function;
                if (Device13xxFunction.ByCode.TryGetValue(Ch2Function, out function))
                {
                    return function;
                }
            }

            return null;
        }

        /// <summary>Sets the function of the channel.</summary>
        ///
        /// <param name="tag">     The tag.</param>
        /// <param name="channel"> Device's channel.</param>
        /// <param name="function">The function.</param>
        public void SetFunction(string tag, int channel, Device13xxFunction function)
        {
            // The null check runs before the channel check, so an invalid channel with a null
            // function still throws.
            if (function == null)
            {
                throw new ArgumentNullException("function");
            }

            if (channel == 1)
            {
                Ch1Function = function.Code;

                // A timer the new function uses is raised from 0 to 1, so it is never sent as 0.
                // Any other existing value is kept.
                if (function.HasParameterT1)
                {
                    if (Ch1T1 == 0)
                    {
                        Ch1T1 = 1;
                    }
                }

                // This condition must stay the same as the T2 condition in GetChannelBytes.
                if ((function.HasParameterT2) || tag == DeviceInfo.Finder13S2)
                {
                    if (Ch1T2 == 0)
                    {
                        Ch1T2 = 1;
                    }
                }
            }

            if (channel == 2)
            {
                Ch2Function = function.Code;

                if (function.HasParameterT1)
                {
                    if (Ch2T1 == 0)
                    {
                        Ch2T1 = 1;
                    }
                }

                if ((function.HasParameterT2) || tag == DeviceInfo.Finder13S2)
                {
                    if (Ch2T2 == 0)
                    {
                        Ch2T2 = 1;
                    }
                }
            }
        }

        /// <summary>Gets the t parameter of the channel.</summary>
        ///
        /// <param name="channel">Device's channel.</param>
        /// <param name="timer">  The timer.</param>
        ///
        /// <returns>The t.</returns>
        public int GetT(int channel, int timer)
        {
            if (channel == 1)
            {
                // Any timer number other than 1 selects T2.
                return timer == 1 ? Ch1T1 : Ch1T2;
            }

            if (channel == 2)
            {
                return timer == 1 ? Ch2T1 : Ch2T2;
            }

            // Channels other than 1 and 2 read as 0.
            return 0;
        }

        /// <summary>Sets the t parameter of the channel.</summary>
        ///
        /// <param name="channel">Device's channel.</param>
        /// <param name="timer">  The timer.</param>
        /// <param name="value">  The value.</param>
        public void SetT(int channel, int timer, int value)
        {
            if (channel == 1)
            {
                // Any timer number other than 1 writes T2. No range check is applied here.
                if (timer == 1)
                {
                    Ch1T1 = value;
                }
                else
                {
                    Ch1T2 = value;
                }
            }

            if (channel == 2)
            {
                if (timer == 1)
                {
                    Ch2T1 = value;
                }
                else
                {
                    Ch2T2 = value;
                }
            }
        }

        /// <summary>Gets the r parameter of the channel.</summary>
        ///
        /// <param name="channel">Device's channel.</param>
        ///
        /// <returns>The r.</returns>
        public int GetR(int channel)
        {
            if (channel == 1)
            {
                return Ch1R;
            }

            if (channel == 2)
            {
                return Ch2R;
            }

            return 0;
        }

        /// <summary>Sets the r parameter of the channel.</summary>
        ///
        /// <param name="channel">Device's channel.</param>
        /// <param name="value">  The value.</param>
        public void SetR(int channel, int value)
        {
            if (channel == 1)
            {
                Ch1R = value;
            }

            if (channel == 2)
            {
                Ch2R = value;
            }
        }

        public override string Serialize()
        {
            return JsonConvert.SerializeObject(this, Formatting.None);
        }

        public bool Normalize()
        {
            // Null names become empty strings and surrounding whitespace is removed. This method
            // always returns true.
            Ch1Name = (Ch1Name?.Trim()) ?? "";
            Ch2Name = (Ch2Name?.Trim()) ?? "";
            return true;
        }

        /// <summary>Deserialize device data.</summary>
        ///
        /// <param name="json">The JSON.</param>
        /// <param name="tag"> The tag.</param>
        ///
        /// <returns>The device data.</returns>
        public static Device13xxData Deserialize(string json, string tag)
        {
            // The tag is used only when json is null, to pick default function codes. On the other
            // path the stored values come from the JSON.
            return (json == null ? new Device13xxData(tag) : JsonConvert.DeserializeObject<Device13xxData>(json));
        }

        /// <summary>Deserialize the configuration object of a device.</summary>
        ///
        /// <param name="device">The device.</param>
        ///
        /// <returns>The device data.</returns>
        public static Device13xxData Deserialize(Device device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            return Deserialize(device.Configuration, device.Tag);
        }

        /// <summary>Updates the configuration of a device.</summary>
        ///
        /// <param name="device">The device.</param>
        /// <param name="channel">Device's channel.</param>
        /// <param name="data">   Configuration data (optional). Received from the device.</param>
        public static void UpdateDeviceConfiguration(Device device, int channel, byte[] data)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // This is a read-modify-write of the device's JSON. The configuration is serialized
            // again even when UpdateChannel ignored the data.
            var data13xx = Deserialize(device);
            data13xx.UpdateChannel(channel, data);
            device.Configuration = data13xx.Serialize();
        }

        /// <summary>Formats a timer.</summary>
        ///
        /// <param name="platform">The platform.</param>
        /// <param name="value">   The value.</param>
        ///
        /// <returns>Formatted value.</returns>
        public static string FormatT(IPlatform platform, int value)
        {
            // Values 0 and below also take the first scale. Above T1Max, 224, the result is an
            // empty string.
            if (value <= 59)
            {
                return string.Format(platform.GetLocalizedString("device_1372_cfg_t_scale1_fmt"), value);
            }
            else if (value <= 179)
            {
                // Values 60 to 179 map onto 1 to 120 on the second scale.
                return string.Format(platform.GetLocalizedString("device_1372_cfg_t_scale2_fmt"), value - 59);
            }
            else if (value <= 224)
            {
                // Worked values: 180 gives 2 and 30, 181 gives 3 and 0, and 224 gives 24 and 30.
                var quarterHours = (value - 179) / 2 + 2;
                // This alternates between 30 and 0 on odd and even values.
                var minutes = ((value - 1) % 2) * 30;
                return string.Format(platform.GetLocalizedString("device_1372_cfg_t_scale3_fmt"), quarterHours, minutes);
            }

            return "";
        }

        /// <summary>The name of the default device.</summary>
        public const string DefaultName = "13.xx device";

        /// <summary>The name of the default 13.xx channel 1.</summary>
        public const string DefaultChannel1Name = "Channel 1";

        /// <summary>The name of the default 13.xx channel 2.</summary>
        public const string DefaultChannel2Name = "Channel 2";

        /// <summary>The scenario count.</summary>
        public const int ScenarioCount = 8;

        /// <summary>Minimum value of the first timer parameter.</summary>
        public const int T1Min = 1;

        /// <summary>Maximum value of the first timer parameter.</summary>
        public const int T1Max = 224;

        /// <summary>Minimum value of the second timer parameter.</summary>
        public const int T2Min = 1;

        /// <summary>Maximum value of the second timer parameter.</summary>
        public const int T2Max = 224;

        /// <summary>Maximum value of the maximum number of repetitions parameter.</summary>
        public const int RMax = 30;

        /// <summary>Minimum value of the maximum number of repetitions parameter.</summary>
        public const int RMin = 0;
    }
}
