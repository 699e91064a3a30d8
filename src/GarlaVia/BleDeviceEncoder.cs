/*
 * Builds authenticated BLE payloads for the controllable devices. A static factory picks the
 * subclass from the device tag and binds it to a device and a key. After that, each instance
 * Encode method advances the key counter, builds a 13-byte nonce from the device address and the
 * counter, and computes a 4-byte AES-CCM tag over the message bytes. CCM is given only associated
 * data and no plaintext, so the output carries the plain fields plus the tag. Key.Counter is
 * shared state that CreateIV reads, so every encode must update it before building the nonce.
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
    public class BleDeviceEncoder
    {
        #region Factory methods

        /// <summary>
        /// Chooses the encoder subclass from the device tag for a fresh random master key. The
        /// gateway tag is not listed here, so it throws NotSupportedException, although
        /// CreateWithKey accepts it.
        /// </summary>
        public static BleDeviceEncoder CreateWithNewMasterKey(Model.Device device)
        {
            switch (device.Tag)
            {
                case DeviceInfo.Finder1372:
                case DeviceInfo.Finder1322:
                case DeviceInfo.Finder13S2:
                    return CreateWithNewMasterKey<Device13xxEncoder>(device);

                case DeviceInfo.Finder1571:
                case DeviceInfo.Finder1521:
                case DeviceInfo.Finder1521Led:
                    return CreateWithNewMasterKey<Device15xxEncoder>(device);

                case DeviceInfo.Finder1YP2:
                    return CreateWithNewMasterKey<Device1YxxEncoder>(device);

                default:
                    throw new NotSupportedException($"Device {device.Tag} doesn't support common BLE encoder");
            }
        }

        /// <summary>
        /// Fills MasterKeySize bytes from the system cryptographic random generator and wraps them
        /// in a master key with counter 0 and a new GUID string as handle. The key is only attached
        /// to the encoder and is not saved here. The cast back to TEncoder holds because Init
        /// returns this.
        /// </summary>
        public static TEncoder CreateWithNewMasterKey<TEncoder>(Model.Device device)
            where TEncoder : BleDeviceEncoder, new()
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            var keyMaterial = new byte[Model.Key.MasterKeySize];
            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(keyMaterial);
            }

            var masterKey = new Model.Key
            {
                Type = Model.Key.TypeMaster,
                Handle = Guid.NewGuid().ToString(),
                DeviceHandle = device.Handle,
                Counter = 0,
                Secret = keyMaterial,
                LastSave = DateTime.UtcNow
            };

            return (TEncoder)new TEncoder().Init(device, masterKey);
        }

        /// <summary>
        /// Uses the same tag dispatch as CreateWithNewMasterKey, plus the gateway tag, for a key
        /// the caller already has.
        /// </summary>
        public static BleDeviceEncoder CreateWithKey(Model.Device device, Model.Key key)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            switch (device.Tag)
            {
                case DeviceInfo.Finder1372:
                case DeviceInfo.Finder1322:
                case DeviceInfo.Finder13S2:
                    return new Device13xxEncoder().Init(device, key);

                case DeviceInfo.Finder1571:
                case DeviceInfo.Finder1521:
                case DeviceInfo.Finder1521Led:
                    return new Device15xxEncoder().Init(device, key);

                case DeviceInfo.FinderGateway:
                    return new DeviceGatewayEncoder().Init(device, key);

                case DeviceInfo.Finder1YP2:
                    return new Device1YxxEncoder().Init(device, key);

                default:
                    throw new NotSupportedException($"Device {device.Tag} doesn't support common BLE encoder");
            }
        }

        #endregion

        /// <summary>
        /// Six-byte address prefix of every nonce, set by Init.
        /// </summary>
        private byte[] hwaddr;

        protected BleDeviceEncoder()
        {
        }

        /// <summary>
        /// The first two bytes of hwaddr are forced to 0x05 0x61 and bytes 2 to 5 are copied from
        /// the device address, so AddressBytes must hold at least six bytes. A null device or null
        /// address gives 05 61 00 00 00 00, which is the case for VirtualButtonEncoder. It returns
        /// this so the factories can chain the call.
        /// </summary>
        protected BleDeviceEncoder Init(Model.Device device, Model.Key key)
        {
            Device = device;
            Key = key;
            var deviceHwaddr = device?.AddressBytes;
            if (deviceHwaddr != null)
            {
                hwaddr = new byte[6] { 0x05, 0x61, deviceHwaddr[2], deviceHwaddr[3], deviceHwaddr[4], deviceHwaddr[5] };
            }
            else
            {
                hwaddr = new byte[6] { 0x05, 0x61, 0, 0, 0, 0 };
            }
            return this;
        }

        public Model.Device Device { get; private set; }

        public Model.Key Key { get; private set; }

        /// <summary>
        /// Nonce layout: bytes 0 to 5 are hwaddr and BitUtils.PutInt32 writes the counter from
        /// offset 6; bytes it does not write stay zero. Thirteen bytes is the longest nonce CCM
        /// allows with AES. Bytes 6 to 9 are the ones the packet builders copy into their frames.
        /// </summary>
        protected byte[] CreateIV()
        {
            byte[] iv = new byte[13];
            Array.Copy(hwaddr, iv, 6);
            BitUtils.PutInt32(Key.Counter, iv, 6);
            return iv;
        }

        /// <summary>
        /// Lays out the advertisement record that the MAC covers: four header bytes, four nonce
        /// bytes (left zero when iv is null), the value byte at 8, then data from 9, then
        /// extraLength zero bytes. Example: no data and extraLength 4 gives 13 bytes, with bytes 9
        /// to 12 zero.
        /// </summary>
        protected static byte[] CreateInputBufferForAdv(byte[] iv, byte value, byte[] data = null, int extraLength = 0)
        {
            var inputBuffer = new byte[9 + (data != null ? data.Length : 0) + extraLength];
            inputBuffer[0] = 0x0C;       // length
            inputBuffer[1] = 0xFF;       // manufacturer specific data
            inputBuffer[2] = 0x61;       // finder bluetooth manufacturer id
            inputBuffer[3] = 0x05;
            if (iv != null)
            {
                inputBuffer[4] = iv[6];      // random part (iv[6...9])
                inputBuffer[5] = iv[7];
                inputBuffer[6] = iv[8];
                inputBuffer[7] = iv[9];
            }
            inputBuffer[8] = value;

            if (data != null)
            {
                Array.Copy(data, 0, inputBuffer, 9, data.Length);
            }

            return inputBuffer;
        }

        /// <summary>
        /// Computes a 32-bit CCM tag with the whole inputBuffer as associated data, then returns
        /// the buffer without its four header bytes and with the tag placed at offset 5. For a
        /// 9-byte buffer built from a value alone, the result is counter bytes 0 to 3, the value at
        /// 4 and the tag at 5 to 8. The header is inside the MAC but not in the packet, so checking
        /// the tag needs the same header.
        /// </summary>
        protected byte[] EncodeInputBufferForAdv(byte[] iv, byte[] inputBuffer)
        {
            byte[] mac = new byte[4];

            var cipher = new CcmBlockCipher(new AesEngine());
            cipher.Init(true, new AeadParameters(new KeyParameter(Key.Secret), 32, iv));
            cipher.ProcessAadBytes(inputBuffer, 0, inputBuffer.Length);
            cipher.DoFinal(mac, 0);

            var packet = new byte[inputBuffer.Length];
            Array.Copy(inputBuffer, 4, packet, 0, inputBuffer.Length - 4);
            Array.Copy(mac, 0, packet, 5, 4);

            return packet;
        }

        [Obsolete]
        public static byte[] EncodeAwake(byte value)
        {
            byte[] inputBuffer = CreateInputBufferForAdv(null, value);
            var buffer = new byte[inputBuffer.Length];
            Array.Copy(inputBuffer, 4, buffer, 0, inputBuffer.Length - 4);

            // reinit iv as without advertisement part
            BitUtils.PutInt32(0, buffer, 0);
            return buffer;
        }

        /// <summary>
        /// The key store updates the counter before CreateIV reads it. Value example: buttonIndex 2
        /// pressed gives 1 | 4 = 5, and released gives 4. A negative index gives 0, and an index
        /// above 7 loses its bit in the byte cast.
        /// </summary>
        public async Task<byte[]> EncodeScenarioButton(int buttonIndex, bool isPressed)
        {
            await ServiceLocator.Instance.Get<IKeyStore>().UpdateKeyCounter(Key, 0);

            byte[] iv = CreateIV();

            byte value = (byte)(buttonIndex >= 0
                ? (isPressed ? 1 : 0) | (1 << buttonIndex)
                : 0);
            byte[] inputBuffer = CreateInputBufferForAdv(iv, value);
            return EncodeInputBufferForAdv(iv, inputBuffer);
        }

        /// <summary>
        /// Frame: the command at 0, counter bytes 1 to 4, the payload from 5, zero fill, then the
        /// tag in the last four bytes. The MAC covers the whole array, including those last four
        /// bytes as they are before the tag is written. Example: a 3-byte payload with length 12
        /// puts the payload at 5 to 7 and the tag at 8 to 11.
        /// </summary>
        public async Task<byte[]> EncodeCommand(byte command, byte[] payload, int? length = null)
        {
            if (payload == null)
            {
                throw new ArgumentNullException(nameof(payload));
            }

            if (length != null && length < payload.Length + 5)
            {
                throw new ArgumentException("should be greater then payload.Length + 5", nameof(length));
            }

            // A stored key (Id above 0) has its counter advanced by the key store. Otherwise, or
            // when no key store is registered, the counter is advanced locally with
            // IncrementKeyCounter.
            var keyStore = ServiceLocator.Instance.Get<IKeyStore>();
            if (keyStore != null && Key.Id > 0)
            {
                await keyStore.UpdateKeyCounter(Key, 0);
            }
            else
            {
                Key.Counter = IncrementKeyCounter(Key.Counter);
            }

            byte[] iv = CreateIV();

            var bytes = new byte[length ?? payload.Length + 5];
            bytes[0] = command;

            Array.Copy(iv, 6, bytes, 1, 4);             // iv part

            Array.Copy(payload, 0, bytes, 5, payload.Length);

            byte[] mac = new byte[4];
            var cipher = new CcmBlockCipher(new AesEngine());
            cipher.Init(true, new AeadParameters(new KeyParameter(Key.Secret), 32, iv));
            cipher.ProcessAadBytes(bytes, 0, bytes.Length);
            cipher.DoFinal(mac, 0);

            Array.Copy(mac, 0, bytes, bytes.Length - 4, 4);

            return bytes;
        }

        /// <summary>
        /// Frame: the payload, the counter bytes, the tag, then extraLength zero bytes outside the
        /// MAC, which covers only payload plus counter. Example: a 16-byte payload with extraLength
        /// 2 gives 26 bytes: payload 0 to 15, counter 16 to 19, tag 20 to 23, zeros at 24 and 25.
        /// </summary>
        public async Task<byte[]> EncodeFirmwareUpdate(byte[] payload, int extraLength)
        {
            if (payload == null)
            {
                throw new ArgumentNullException(nameof(payload));
            }

            // Same counter rule as EncodeCommand: the key store for stored keys, otherwise a local
            // increment.
            var keyStore = ServiceLocator.Instance.Get<IKeyStore>();
            if (keyStore != null && Key.Id > 0)
            {
                await keyStore.UpdateKeyCounter(Key, 0);
            }
            else
            {
                Key.Counter = IncrementKeyCounter(Key.Counter);
            }

            byte[] iv = CreateIV();

            var bytes = new byte[payload.Length + 8 + extraLength];
            Array.Copy(payload, 0, bytes, 0, payload.Length);
            Array.Copy(iv, 6, bytes, payload.Length, 4);

            byte[] mac = new byte[4];
            var cipher = new CcmBlockCipher(new AesEngine());
            cipher.Init(true, new AeadParameters(new KeyParameter(Key.Secret), 32, iv));
            cipher.ProcessAadBytes(bytes, 0, bytes.Length - 4 - extraLength);
            cipher.DoFinal(mac, 0);

            Array.Copy(mac, 0, bytes, bytes.Length - 4 - extraLength, 4);

            return bytes;
        }

        /// <summary>
        /// Steps the counter by one and keeps its low byte in 128..255 for non-negative counters by
        /// adding 128 whenever the low byte drops below 128. Examples: 0 gives 129, 127 gives 128,
        /// and 255 gives 256 and then 384.
        /// </summary>
        private static int IncrementKeyCounter(int counter)
        {
            counter += 1;
            if (counter % 256 < 128)
            {
                counter += 128;
            }
            return counter;
        }
    }
}
