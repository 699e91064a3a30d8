/*
 * Adds 15xx button and brightness encoding. The Encode methods advance the counter and tag the
 * packet as the base class does, while the Create…Adv methods build untagged 13-byte buffers
 * holding the same value byte.
 */
using System.Threading.Tasks;

namespace GarlaVia
{
    public class Device15xxEncoder : BleDeviceEncoder
    {
        public async Task<byte[]> EncodeButton(int channel, bool isPressed)
        {
            await ServiceLocator.Instance.Get<IKeyStore>().UpdateKeyCounter(Key, 0);

            byte[] iv = CreateIV();

            byte value = (byte)(channel >= 0
                ? (isPressed ? 1 : 0) | (1 << channel)
                : 0);
            byte[] inputBuffer = CreateInputBufferForAdv(iv, value);
            return EncodeInputBufferForAdv(iv, inputBuffer);
        }

        public async Task<byte[]> EncodeBrightness(int channel, int value)
        {
            await ServiceLocator.Instance.Get<IKeyStore>().UpdateKeyCounter(Key, 0);

            byte[] iv = CreateIV();

            // Brightness sets the top bit: value 50 gives 0x80 | 0x32 = 0xB2, and values above 127
            // share bits with that flag.
            byte payload = (byte)(0x80 | value);
            byte[] inputBuffer = CreateInputBufferForAdv(iv, payload);
            return EncodeInputBufferForAdv(iv, inputBuffer);
        }

        public static byte[] CreateButtonAdv(int buttonIndex, bool isPressed)
        {
            byte value = (byte)(buttonIndex >= 0
                ? (isPressed ? 1 : 0) | (1 << buttonIndex)
                : 0);

            return CreateInputBufferForAdv(null, value, null, 4);
        }

        public static byte[] CreateSetBrightnessAdv(int channel, int value)
        {
            byte payload = (byte)(0x80 | value);

            return CreateInputBufferForAdv(null, payload, null, 4);
        }
    }
}
