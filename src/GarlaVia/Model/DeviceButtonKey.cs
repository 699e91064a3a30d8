/*
 * Pairs a DeviceButton with a Key in one plain holder that has no table or JSON attributes of its
 * own.
 */
using Newtonsoft.Json;
using SQLite;

namespace GarlaVia.Model
{
    public class DeviceButtonKey
    {
        public DeviceButton DeviceButton { get; set; }

        public Key Key { get; set; }
    }
}
