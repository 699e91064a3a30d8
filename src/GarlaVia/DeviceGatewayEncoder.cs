/*
 * Builds an authenticated gateway write frame using BouncyCastle AES-CCM. The frame is the
 * payload, then four bytes taken from the IV, then a 4-byte tag. The tag is computed over the
 * payload and IV bytes as associated data only, so the payload itself stays in plain form.
 */
using System;

using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace GarlaVia {

    public class DeviceGatewayEncoder : BleDeviceEncoder {

        public byte[] EncodeGatewayWrite(byte[] payload) {
            if (payload == null) {
                throw new ArgumentNullException(nameof(payload));
            }

            // A fresh random counter is stored on Key before CreateIV is called.
            Key.Counter = NextCounter();
            byte[] iv = CreateIV();

            byte[] bytes = new byte[payload.Length + 8];

            Array.Copy(payload, 0, bytes, 0, payload.Length);

            // IV bytes 6 to 9 fill the four bytes after the payload. For a 10-byte payload the
            // frame is 18 bytes long, with IV bytes at 10 to 13 and the tag at 14 to 17.
            Array.Copy(iv, 6, bytes, payload.Length, 4);

            byte[] sign = new byte[4];

            CcmBlockCipher cipher = new CcmBlockCipher(new AesEngine());
            // A MAC size of 32 bits gives a 4-byte tag, matching the length of sign.
            cipher.Init(true, new AeadParameters(new KeyParameter(Key.Secret), 32, iv));
            // Authenticates every byte except the last four, the slot the tag is copied into
            // afterwards.
            cipher.ProcessAadBytes(bytes, 0, bytes.Length - 4);
            cipher.DoFinal(sign, 0);

            Array.Copy(sign, 0, bytes, bytes.Length - 4, 4);

            return bytes;
        }

        private static int NextCounter() {
            byte[] buffer = new byte[4];
            using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create()) {
                rng.GetBytes(buffer);
            }
            // Masking clears the sign bit, so the range is 0 to int.MaxValue; the bytes FF FF FF
            // FF read as -1 and become 2147483647.
            return BitConverter.ToInt32(buffer, 0) & int.MaxValue;
        }

    }

}
