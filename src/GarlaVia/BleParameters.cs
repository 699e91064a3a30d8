/*
 * String keys used to label BLE values: a UUID, a data payload, a status and a device name.
 */
using GarlaVia.Model;

namespace GarlaVia
{
    public static class BleParameters
    {
        public const string Uuid = "com.zentavik.ble.Uuid";
        public const string Data = "com.zentavik.ble.Data";
        public const string Status = "com.zentavik.ble.Status";
        public const string DeviceName = "com.zentavik.ble.DeviceName";
    }
}
