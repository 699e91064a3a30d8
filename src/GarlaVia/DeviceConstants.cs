/*
 * Declares a flags enum of device feature bits that combine bitwise, and a plain device status
 * enum.
 */
using System;

namespace GarlaVia
{
    [Flags]
    public enum Device1YxxFeatures : int
    {
        None = 0,
        ButtonsConfigurationSupport = 0x01,
    }

    public enum DeviceStatus : int
    {
        Unknown = 0,
        Unavailable = 1,
        Off = 2,
        On = 3,
    }
}
