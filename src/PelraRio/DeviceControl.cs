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
                case "1322":
                case "13S2":
                case "1372":
                    return new Device13xxDelegate(device.Tag);

                case "1521":
                case "1521LED":
                case "1571":
                    return new Device15xxDelegate(device.Tag);

                default:
                    throw new Exception("The delegate for this device do not exists: " + device.Tag);
            }
        }
    }
}
