/*
 * Pairs a VirtualButton with a Key, in the same way DeviceButtonKey does for device buttons.
 */
using Newtonsoft.Json;

namespace GarlaVia.Model
{
    public class VirtualButtonKey
    {
        public VirtualButton VirtualButton { get; set; }

        public Key Key { get; set; }
    }
}
