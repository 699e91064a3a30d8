/*
 * Extension methods that read and write the name of one channel of a Device, with both methods
 * sharing the same dispatch. They branch on the device Tag into two configuration families, 13xx
 * and 15xx, and each family has its own data type that is deserialized from the device. Reading
 * builds "device name - channel name". Writing changes the name and serializes the data back into
 * Configuration. Any other tag throws NotSupportedException.
 */
using System;

using GarlaVia.Model;

namespace GarlaVia {

    public static class DeviceExtensions {

        public static string GetDeviceChannelName(this Device device, int channel) {
            if (device == null) {
                throw new ArgumentNullException(nameof(device));
            }
            switch (device.Tag) {
            case DeviceInfo.Finder1322:
            case DeviceInfo.Finder13S2:
            case DeviceInfo.Finder1372: {
                Device13xxData data = Device13xxData.Deserialize(device);
                // If Deserialize returns null, the null-conditional call yields null, which
                // concatenates as empty, so the result is e.g. "Kitchen - ".
                return device.Name + " - " + data?.GetName(channel);
            }
            case DeviceInfo.Finder1521:
            case DeviceInfo.Finder1571:
            case DeviceInfo.Finder1521Led: {
                Device15xxData data = Device15xxData.Deserialize(device);
                return device.Name + " - " + data?.GetName(channel);
            }
            default:
                throw new NotSupportedException("device not supported: " + device.Tag);
            }
        }

        public static void SetDeviceChannelName(this Device device, int channel, string name) {
            if (device == null) {
                throw new ArgumentNullException(nameof(device));
            }
            if (name == null) {
                throw new ArgumentNullException(nameof(name));
            }
            switch (device.Tag) {
            case DeviceInfo.Finder1322:
            case DeviceInfo.Finder13S2:
            case DeviceInfo.Finder1372: {
                Device13xxData data = Device13xxData.Deserialize(device);
                data.SetName(channel, name);
                // Only the in-memory Configuration string is replaced here; persisting the device
                // is left to the caller.
                device.Configuration = data.Serialize();
                break;
            }
            case DeviceInfo.Finder1521:
            case DeviceInfo.Finder1571:
            case DeviceInfo.Finder1521Led: {
                Device15xxData data = Device15xxData.Deserialize(device);
                data.SetName(channel, name);
                device.Configuration = data.Serialize();
                break;
            }
            default:
                throw new NotSupportedException("device not supported: " + device.Tag);
            }
        }

    }

}
