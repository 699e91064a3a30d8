/*
 * Adds 13xx button encoding: EncodeButton advances the counter through the key store and returns
 * the MAC-tagged packet. CreateButtonAdv builds the same value byte into an untagged 13-byte
 * buffer with a zero counter and four trailing zero bytes.
 */
using System.Threading.Tasks;

namespace GarlaVia
{
    public class Device13xxEncoder : BleDeviceEncoder
    {
        public async Task<byte[]> EncodeButton(int buttonIndex, bool isPressed)
        {
            await ServiceLocator.Instance.Get<IKeyStore>().UpdateKeyCounter(Key, 0);

            byte[] iv = CreateIV();

            byte value = (byte)(buttonIndex >= 0
                ? (isPressed ? 1 : 0) | (1 << buttonIndex)
                : 0);
            byte[] inputBuffer = CreateInputBufferForAdv(iv, value);
            return EncodeInputBufferForAdv(iv, inputBuffer);
        }

        public static byte[] CreateButtonAdv(int buttonIndex, bool isPressed)
        {
            byte value = (byte)(buttonIndex >= 0
                ? (isPressed ? 1 : 0) | (1 << buttonIndex)
                : 0);

            return CreateInputBufferForAdv(null, value, null, 4);
        }
    }
}
