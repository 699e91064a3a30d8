/*
 * Maps a device's tag to its family delegate, with three tags per family. Each call returns a new
 * delegate carrying that tag, and an unrecognised tag throws a plain Exception that names it.
 */
using GarlaVia;
using GarlaVia.Model;
using System;

namespace PelraRio
{
    public static class DeviceControl
    {
        public static IDeviceDelegate GetDeviceDelegate(Device device)
        {
            switch (device.Tag)
            {
                case DeviceInfo.Finder1322:
                case DeviceInfo.Finder13S2:
                case DeviceInfo.Finder1372:
                    return new Device13xxDelegate(device.Tag);

                case DeviceInfo.Finder1521:
                case DeviceInfo.Finder1521Led:
                case DeviceInfo.Finder1571:
                    return new Device15xxDelegate(device.Tag);

                default:
                    throw new Exception("The delegate for this device do not exists: " + device.Tag);
            }
        }
    }
}
