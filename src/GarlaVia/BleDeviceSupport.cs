/*
 * Reads BLE advertisement manufacturer data. GetDeviceTag classifies a frame by manufacturer id
 * and type byte. The other readers take that tag and pull the address, gateway flags, counter,
 * firmware version and channel or button state from fixed offsets of the same array.
 * GetDeviceDelays supplies per-model timing tuples. Apart from the two writable manufacturer id
 * fields, no state is kept.
 */
using System;
using System.Linq;

namespace GarlaVia
{
    public static class BleDeviceSupport
    {
        /// <summary>
        /// The Bluetooth base UUID carrying the 16-bit Device Information service number 0x180A.
        /// </summary>
        public static readonly Guid UuidDeviceInfoService = new Guid(0x0000180A, 0x0000, 0x1000, 0x80, 0x00, 0x00, 0x80, 0x5F, 0x9B, 0x34, 0xFB);

        /// <summary>
        /// GetDeviceTag compares the manufacturer id against these fields, which are not readonly,
        /// so assigning them changes how frames are classified.
        /// </summary>
        public static int FinderBluetoothManufacturerId = 0x561;
        public static int EnoceanBluetoothManufacturerId = 0x3DA;

        public static string GetDeviceTag(Guid uuid)
        {
            return null;
        }

        /// <summary>
        /// Bit 6 of the first byte marks a repeater and the other bits give the device type. Each
        /// known Finder type also needs at least 11 bytes, or null is returned. Example: data[0] =
        /// 0x42 gives type 2, isRepeater true and tag 1571. Unlisted types such as 3 and unknown
        /// manufacturer ids give null.
        /// </summary>
        public static string GetDeviceTag(int manufacturerId, byte[] data, out bool isRepeater)
        {
            isRepeater = false;

            if (manufacturerId == FinderBluetoothManufacturerId && data != null && data.Length > 0)
            {
                int deviceType = data[0] & ~(1 << 6);
                isRepeater = deviceType != data[0];
                switch (deviceType)
                {
                    case 1:
                        if (data.Length < 11)
                        {
                            // Should at least have handle, flag and counter
                            return null;
                        }
                        return DeviceInfo.Finder1372;

                    case 2:
                        if (data.Length < 11)
                        {
                            // Should at least have handle, flag and counter
                            return null;
                        }
                        return DeviceInfo.Finder1571;

                    case 4:
                        if (data.Length < 11)
                        {
                            // Should at least have handle, flag and counter
                            return null;
                        }
                        return DeviceInfo.FinderGateway;

                    case 5:
                        if (data.Length < 11)
                        {
                            // Should at least have handle, flag and counter
                            return null;
                        }
                        return DeviceInfo.Finder1322;

                    case 6:
                        if (data.Length < 11)
                        {
                            // Should at least have handle, flag and counter
                            return null;
                        }
                        return DeviceInfo.Finder13S2;

                    case 7:
                        if (data.Length < 11)
                        {
                            // Should at least have handle, flag and counter
                            return null;
                        }
                        return DeviceInfo.Finder1521;

                    case 8:
                        if (data.Length < 11)
                        {
                            // Should at least have handle, flag and counter
                            return null;
                        }
                        return DeviceInfo.Finder1521Led;
                }
            }
            else if (manufacturerId == EnoceanBluetoothManufacturerId)
            {
                // Ignore short frames
                if (data.Length >= 15)
                {
                    // Overflow
                    if (data[11] == 9 || data[12] == 9)
                    {
                        // An EnOcean frame of 15 or more bytes counts as 1YP2 when byte 11 or byte
                        // 12 equals 9.
                        return DeviceInfo.Finder1YP2;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// For Finder tags, the bytes passed to BitUtils.EncodeHexString with a colon separator are
        /// 05, 61, the type byte without the repeater bit, then data bytes 1 to 3. Example: data 42
        /// A0 B1 C2 gives the bytes 05 61 02 A0 B1 C2.
        /// </summary>
        public static string GetDeviceAddress(string tag, byte[] data)
        {
            switch (tag)
            {
                case DeviceInfo.Finder1372:
                case DeviceInfo.Finder1322:
                case DeviceInfo.Finder13S2:
                case DeviceInfo.Finder1571:
                case DeviceInfo.Finder1521:
                case DeviceInfo.Finder1521Led:
                case DeviceInfo.FinderGateway:
                    if (data != null && data.Length >= 4)
                    {
                        int value = data[0] & ~(1 << 6);
                        return BitUtils.EncodeHexString(new byte[] { 0x05, 0x61, (byte)value, data[1], data[2], data[3] }, ":");
                    }
                    break;

                case DeviceInfo.Finder1YP2:
                    // For 1YP2, the last three address bytes are data 9 to 11 in reverse order
                    // when byte 12 is 9 and byte 11 is not, and data 12 to 14 in order otherwise;
                    // both get the prefix 05:61:09. Example: data 9 to 11 = 10 20 30 in the first
                    // case gives 30 20 10 after the prefix.
                    if (data.Length >= 15)
                    {
                        // Overflow
                        if (data[11] != 9 && data[12] == 9)
                        {
                            byte[] addr = data
                                .Skip(9)
                                .Take(3)
                                .Reverse()
                                .ToArray();
                            return "05:61:09:" + BitUtils.EncodeHexString(addr, ":");
                        }
                        else
                        {
                            byte[] addr = data
                                .Skip(12)
                                .Take(3)
                                .ToArray();
                            return "05:61:09:" + BitUtils.EncodeHexString(addr, ":");
                        }
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Only the gateway has flags: bits 0, 1 and 2 of byte 7 map to WifiConnected,
        /// MqttConnected and SubGhzEnabled. Data shorter than 8 bytes, or any other tag, gives 0.
        /// Example: byte 7 = 0x05 sets WifiConnected and SubGhzEnabled.
        /// </summary>
        public static int GetFlags(string tag, byte[] data)
        {
            if (tag == DeviceInfo.FinderGateway)
            {
                GatewayFlags flags = 0;
                if (data != null && data.Length >= 8)
                {
                    if ((data[7] & (1 << 0)) != 0)
                    {
                        flags = flags | GatewayFlags.WifiConnected;
                    }
                    if ((data[7] & (1 << 1)) != 0)
                    {
                        flags = flags | GatewayFlags.MqttConnected;
                    }
                    if ((data[7] & (1 << 2)) != 0)
                    {
                        flags = flags | GatewayFlags.SubGhzEnabled;
                    }
                }
                return (int)flags;
            }
            return 0;
        }

        /// <summary>
        /// Bytes 8 and 9 form a big-endian 16-bit counter, so 0x01 0x2C gives 300. The gateway,
        /// 1YP2 and other tags give 0.
        /// </summary>
        public static int GetDeviceCounter(string tag, byte[] data)
        {
            switch (tag)
            {
                case DeviceInfo.Finder1372:
                case DeviceInfo.Finder1322:
                case DeviceInfo.Finder13S2:
                case DeviceInfo.Finder1571:
                case DeviceInfo.Finder1521:
                case DeviceInfo.Finder1521Led:
                    if (data != null && data.Length >= 11)
                    {
                        return (data[8] << 8) | data[9];
                    }
                    break;
            }
            return 0;
        }

        /// <summary>
        /// The 13xx and 15xx tags read byte 10. 1YP2 reads byte 15 when present, gives -1 for
        /// shorter data and 0 for null data. The gateway gives -1, and other tags or short data
        /// give 0.
        /// </summary>
        public static int GetDeviceFirmwareVersion(string tag, byte[] data)
        {
            switch (tag)
            {
                case DeviceInfo.Finder1372:
                case DeviceInfo.Finder1322:
                case DeviceInfo.Finder13S2:
                case DeviceInfo.Finder1571:
                case DeviceInfo.Finder1521:
                case DeviceInfo.Finder1521Led:
                    if (data != null && data.Length >= 11)
                    {
                        return data[10];
                    }
                    break;

                case DeviceInfo.Finder1YP2:
                    if (data != null)
                    {
                        if (data.Length >= 16)
                        {
                            return data[15];
                        }

                        return -1;
                    }
                    break;

                case DeviceInfo.FinderGateway:
                    return -1;
            }
            return 0;
        }

        /// <summary>
        /// Data shorter than 11 bytes is Unavailable for every tag, since it is checked before the
        /// tag. 13xx reads channel 1 from bit 0 and channel 2 from bit 4 of byte 6. 15xx has only
        /// channel 1, which is On when byte 4 exceeds byte 5, so equal values read Off. Other tags
        /// or channels give Unknown.
        /// </summary>
        public static DeviceStatus GetDeviceChannelStatus(string tag, byte[] data, int channel)
        {
            if (data == null || data.Length < 11)
            {
                return DeviceStatus.Unavailable;
            }

            switch (tag)
            {
                case DeviceInfo.Finder1372:
                case DeviceInfo.Finder1322:
                case DeviceInfo.Finder13S2:
                    if (channel == 1)
                    {
                        if ((data[6] & 0x01) == 0x01)
                        {
                            return DeviceStatus.On;
                        }
                        else
                        {
                            return DeviceStatus.Off;
                        }
                    }
                    if (channel == 2)
                    {
                        if ((data[6] & 0x10) == 0x10)
                        {
                            return DeviceStatus.On;
                        }
                        else
                        {
                            return DeviceStatus.Off;
                        }
                    }
                    break;

                case DeviceInfo.Finder1571:
                case DeviceInfo.Finder1521:
                case DeviceInfo.Finder1521Led:
                    if (channel == 1)
                    {
                        if (data[4] > data[5])
                        {
                            return DeviceStatus.On;
                        }
                        else
                        {
                            return DeviceStatus.Off;
                        }
                    }
                    break;
            }
            return DeviceStatus.Unknown;
        }

        /// <summary>
        /// For 13xx and 15xx, buttons 1 and 2 are bits 0 and 4 of byte 7. For 1YP2, every bit of
        /// the mask must be set: button 1 needs 0x03 and button 2 needs 0x05 in byte 4. So a byte 4
        /// of 0x03 reads button 1 On and button 2 Off.
        /// </summary>
        public static DeviceStatus GetDeviceButtonStatus(string tag, byte[] data, int button)
        {
            if (data == null || data.Length < 11)
            {
                return DeviceStatus.Unavailable;
            }

            switch (tag)
            {
                case DeviceInfo.Finder1372:
                case DeviceInfo.Finder1322:
                case DeviceInfo.Finder13S2:
                case DeviceInfo.Finder1571:
                case DeviceInfo.Finder1521:
                case DeviceInfo.Finder1521Led:
                    if (button == 1)
                    {
                        if ((data[7] & 0x01) != 0x01)
                        {
                            return DeviceStatus.Off;
                        }
                        else
                        {
                            return DeviceStatus.On;
                        }
                    }
                    if (button == 2)
                    {
                        if ((data[7] & 0x10) != 0x10)
                        {
                            return DeviceStatus.Off;
                        }
                        else
                        {
                            return DeviceStatus.On;
                        }
                    }
                    break;

                case DeviceInfo.Finder1YP2:
                    if (button == 1)
                    {
                        if ((data[4] & 0x03) != 0x03)
                        {
                            return DeviceStatus.Off;
                        }
                        else
                        {
                            return DeviceStatus.On;
                        }
                    }
                    if (button == 2)
                    {
                        if ((data[4] & 0x05) != 0x05)
                        {
                            return DeviceStatus.Off;
                        }
                        else
                        {
                            return DeviceStatus.On;
                        }
                    }

                    break;
            }
            return DeviceStatus.Unknown;
        }

        /// <summary>
        /// Returns the four named timings for a model, with a separate tuple for a null info. Only
        /// 1YP2 varies by platform, and PlatformIOS gets its own tuple. Unlisted tags fall to the
        /// default, which equals the 1322 and gateway tuples.
        /// </summary>
        public static (int scanTimeout, int sendWaitCommandDelay, int sendAwakeDelay, int sendWaitCommandDelay90) GetDeviceDelays(DeviceInfo info, string platform)
        {
            if (info == null)
            {
                return (5000, 50, 40, 40);
            }

            switch (info.Tag)
            {
                case DeviceInfo.Finder1372:
                    return (5000, 100, 100, 190);

                case DeviceInfo.Finder1322:
                case DeviceInfo.Finder13S2:
                    return (500, 50, 40, 10);

                case DeviceInfo.Finder1571:
                    return (5000, 100, 100, 100);

                case DeviceInfo.Finder1521:
                case DeviceInfo.Finder1521Led:
                    return (500, 100, 100, 30);

                case DeviceInfo.Finder1YP2:
                    if (platform == PlatformNames.PlatformIOS)
                    {
                        return (500, 100, 30, 5);
                    }
                    else
                    {
                        return (500, 50, 20, 10);
                    }

                case DeviceInfo.FinderGateway:
                    return (500, 50, 40, 10);

                default:
                    return (500, 50, 40, 10);
            }
        }
    }
}
