/*
 * Pairs one Device with a list of Key records, with no behaviour.
 */
using System.Collections.Generic;

namespace GarlaVia.Model {
    public class DeviceKeys {

        public Device Device { get; set; }

        public IList<Key> Keys { get; set; }

    }

}
