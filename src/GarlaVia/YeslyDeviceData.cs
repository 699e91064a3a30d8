namespace GarlaVia
{
    using System;

    /// <summary>Represents a Yesly device's configuration.</summary>
    public abstract class YeslyDeviceData
    {
        /// <summary>GATT device service UUID.</summary>
        public static readonly Guid UuidDevice = Guid.Parse("d973f2e0-b19e-11e2-9e96-0800200c9a66");

        /// <summary>GATT command characteristic UUID.</summary>
        public static readonly Guid UuidCommands = Guid.Parse("d973f2e2-b19e-11e2-9e96-0800200c9a66");

        /// <summary>GATT channel 1 characteristic UUID.</summary>
        public static readonly Guid UuidChannel1 = Guid.Parse("d973f2e3-b19e-11e2-9e96-0800200c9a66");

        /// <summary>GATT channel 2 characteristic UUID.</summary>
        public static readonly Guid UuidChannel2 = Guid.Parse("d973f2e4-b19e-11e2-9e96-0800200c9a66");

        /// <summary>GATT firmware write characteristic UUID.</summary>
        public static readonly Guid UuidFirmwareWrite = Guid.Parse("d973f2e5-b19e-11e2-9e96-0800200c9a66");

        /// <summary>GATT firmware check characteristic UUID.</summary>
        public static readonly Guid UuidFirmwareCheck = Guid.Parse("d973f2e6-b19e-11e2-9e96-0800200c9a66");

        /// <summary>GATT command button mode.</summary>
        public const byte CommandButtonMode = 0x10;

        /// <summary>GATT command device name.</summary>
        public const byte CommandName = 0x40;

        /// <summary>GATT command associate master key.</summary>
        public const byte CommandAssociateMasterKey = 0x50;

        /// <summary>GATT command associate slave key.</summary>
        public const byte CommandAssociateSlaveKey = 0x51;

        /// <summary>GATT command clear master key.</summary>
        public const byte CommandClearMasterKey = 0x52;

        /// <summary>GATT command clear slave key.</summary>
        public const byte CommandClearSlaveKey = 0x53;

        /// <summary>GATT command associate enocean.</summary>
        public const byte CommandAssociateEnocean = 0x60;

        /// <summary>GATT command clear enocean.</summary>
        public const byte CommandClearEnocean = 0x61;

        /// <summary>GATT command clear all enoceans.</summary>
        public const byte CommandClearAllEnoceans = 0x62;

        /// <summary>GATT command associate scenarios.</summary>
        public const byte CommandAssociateScenario = 0x63;

        /// <summary>GATT command clear scenarios.</summary>
        public const byte CommandClearScenario = 0x64;

        /// <summary>GATT command check key master.</summary>
        public const byte CommandCheckKeyMaster = 0x70;

        /// <summary>GATT command check key slave.</summary>
        public const byte CommandCheckKeySlave = 0x71;

        /// <summary>GATT command check key enocean.</summary>
        public const byte CommandCheckKeyEnocean = 0x72;

        /// <summary>Gets the length of the name of the device.</summary>
        ///
        /// <value>The length of the name of the device.</value>
        public abstract int DeviceNameLength { get; }

        /// <summary>Gets the length of the name of the channel.</summary>
        ///
        /// <value>The length of the name of the channel.</value>
        public abstract int ChannelNameLength { get; }

        /// <summary>Gets a count of the supported buttons on the specified channel.</summary>
        ///
        /// <param name="channel">Device's channel.</param>
        ///
        /// <returns>Supported buttons for the specified channel.</returns>
        public abstract int GetSupportedButtonsCount(int channel);

        /// <summary>Gets a valid device name.</summary>
        ///
        /// <param name="name">The name.</param>
        ///
        /// <returns>The valid device name.</returns>
        public byte[] GetValidDeviceNameBytes(string name)
        {
            // The maximum length comes from the derived class, so each device family sets its own
            // limit for the name bytes.
            return DeviceSupport.GetNameBytes(name, DeviceNameLength);
        }

        /// <summary>Gets a valid channel name.</summary>
        ///
        /// <param name="name">The name.</param>
        ///
        /// <returns>The valid channel name.</returns>
        public byte[] GetValidChannelNameBytes(string name)
        {
            // Same as the device name, but limited by ChannelNameLength, which the derived class
            // may set to a different value.
            return DeviceSupport.GetNameBytes(name, ChannelNameLength);
        }

        /// <summary>Creates new Device Data.</summary>
        ///
        /// <param name="device">The device.</param>
        ///
        /// <returns>A Device Data.</returns>
        public static YeslyDeviceData Create(GarlaVia.Model.Device device)
        {
            // The tag picks the concrete data class and is passed on to it, so one class can serve
            // several tags.
            switch (device.Tag)
            {
                case DeviceInfo.Finder1372:
                case DeviceInfo.Finder1322:
                case DeviceInfo.Finder13S2:
                {
                    // Finder1372, Finder1322 and Finder13S2 all share Device13xxData.
                    return new Device13xxData(device.Tag);
                }

                case DeviceInfo.Finder1571:
                case DeviceInfo.Finder1521:
                case DeviceInfo.Finder1521Led:
                {
                    // Finder1571, Finder1521 and Finder1521Led all share Device15xxData.
                    return new Device15xxData(device.Tag);
                }

                case DeviceInfo.Finder1YP2:
                {
                    // Finder1YP2 is a known tag but has no common data, so it gets null rather
                    // than an exception. Callers must check for null before using the result.
                    return null;
                }

                default:
                {
                    // Any tag not listed above throws, so a newly added device tag has to be given
                    // a case here before Create can accept it.
                    throw new NotSupportedException("Device " + device.Tag + " doesn't support common BLE device data");
                }
            }
        }

        /// <summary>Serializes this instance to JSON.</summary>
        ///
        /// <returns>JSON text.</returns>
        public abstract string Serialize();

        /// <summary>Constructor for derived types to be called.</summary>
        protected YeslyDeviceData()
        {
        }
    }
}
