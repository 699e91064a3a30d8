/*
 * Encodes virtual button presses with a key derived from the virtual button and no device, so
 * every nonce starts with 05 61 00 00 00 00.
 */
using System;
using System.Threading.Tasks;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using System.Security.Cryptography;

using Model = GarlaVia.Model;

namespace GarlaVia
{
    public class VirtualButtonEncoder : BleDeviceEncoder
    {
        /// <summary>
        /// Completes synchronously.
        /// </summary>
        public static Task<VirtualButtonEncoder> Create(Model.VirtualButton virtualButton)
        {
            var encoder = new VirtualButtonEncoder();
            encoder.Init(null, Model.Key.FromVirtualButton(virtualButton));
            return Task.FromResult(encoder);
        }

        /// <summary>
        /// clientSerial is passed to the key store along with the counter update, and the value
        /// byte is always 0.
        /// </summary>
        public async Task<byte[]> EncodeButton(int clientSerial)
        {
            var keyStore = ServiceLocator.Instance.Get<IKeyStore>();
            await keyStore.UpdateKeyCounter(Key, clientSerial);

            byte[] iv = CreateIV();

            byte[] inputBuffer = CreateInputBufferForAdv(iv, 0);
            return EncodeInputBufferForAdv(iv, inputBuffer);
        }

        /// <summary>
        /// Untagged 13-byte buffer with a zero value byte; byte 7, the last nonce slot, carries the
        /// client index truncated to one byte.
        /// </summary>
        public static byte[] CreateButtonAdv(int clientIndex)
        {
            var buttonAdv = CreateInputBufferForAdv(null, 0, null, 4);
            buttonAdv[7] = (byte)clientIndex;
            return buttonAdv;
        }
    }
}
