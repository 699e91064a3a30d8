/*
 * Pairs one Device with one Key, with no behaviour of its own.
 */
namespace GarlaVia.Model {
    public class DeviceKey {

        public Device Device { get; set; }

        public Key Key { get; set; }

    }

}
