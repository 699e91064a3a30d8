/*
 * Declares an encoder that inherits everything from BleDeviceEncoder and adds nothing.
 */
namespace GarlaVia {

    public class Device1YxxEncoder : BleDeviceEncoder {

    }

}
