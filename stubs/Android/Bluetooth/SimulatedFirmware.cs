// Stand-in for the Finder relays' and dimmers' firmware update over GATT: a signed header, the image in chunks, a checksum, a restart with the image's version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Java.Util;

namespace Android.Bluetooth
{
    // Service d973f2e0, firmware write e5, firmware check e6. The check reads {phase, 0, 0, status}: phase 1 after the header
    // (254 accepted, 1 refused), phase 2 once the announced length has arrived (255 image taken, 3 checksum mismatch).
    // The device stops advertising while it takes an image and restarts after RebootMs with the image's first byte as its version.
    public partial class SimulatedFinderDevice : ISimulatedGattServer
    {
        const int RebootMs = 1500;

        static readonly UUID ServiceUuid = UUID.FromString("d973f2e0-b19e-11e2-9e96-0800200c9a66");
        static readonly UUID WriteUuid = UUID.FromString("d973f2e5-b19e-11e2-9e96-0800200c9a66");
        static readonly UUID CheckUuid = UUID.FromString("d973f2e6-b19e-11e2-9e96-0800200c9a66");

        BluetoothGattService service;
        MemoryStream image;
        int imageLength;
        uint imageChecksum;
        byte[] check = new byte[4];
        Timer reboot;

        public override ISimulatedGattServer Gatt => this;

        // Discovered on each connection: a transfer cut off by a lost link starts afresh.
        IList<BluetoothGattService> ISimulatedGattServer.Services
        {
            get
            {
                lock (this)
                {
                    if (image != null)
                        Advertise();
                    image = null;
                    check = new byte[4];
                    if (service == null)
                    {
                        service = new BluetoothGattService(ServiceUuid);
                        service.AddCharacteristic(new BluetoothGattCharacteristic(WriteUuid, GattProperty.Write, GattPermission.Write));
                        service.AddCharacteristic(new BluetoothGattCharacteristic(CheckUuid, GattProperty.Read, GattPermission.Read));
                    }
                    return new[] { service };
                }
            }
        }

        GattStatus ISimulatedGattServer.Write(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, byte[] value)
        {
            if (!characteristic.Uuid.Equals(WriteUuid))
                return GattStatus.WriteNotPermitted;
            lock (this)
            {
                if (image == null)
                    Header(value);
                else
                {
                    image.Write(value);
                    if (image.Length >= imageLength)
                        Complete();
                }
            }
            return GattStatus.Success;
        }

        GattStatus ISimulatedGattServer.Read(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            if (!characteristic.Uuid.Equals(CheckUuid))
                return GattStatus.ReadNotPermitted;
            lock (this)
                characteristic.SetValue(check.ToArray());
            return GattStatus.Success;
        }

        // {1, 0, 0, length (3 bytes, big-endian)}, 4 IV bytes, 4-byte AES-CCM tag over the 10 bytes before it with one of the device's keys, checksum (4 bytes, big-endian)
        void Header(byte[] value)
        {
            var address = Convert.FromHexString(Address.Replace(":", ""));
            var nonce = new byte[] { 0x05, 0x61, address[2], address[3], address[4], address[5] }.Concat(value.Skip(6).Take(4)).Concat(new byte[3]).ToArray();
            bool Signed(string key)
            {
                var tag = new byte[4];
                using (var ccm = new AesCcm(Convert.FromBase64String(key)))
                    ccm.Encrypt(nonce, Array.Empty<byte>(), Array.Empty<byte>(), tag, value.Take(10).ToArray());
                return tag.SequenceEqual(value.Skip(10).Take(4));
            }
            if (value.Length != 18 || value[0] != 1 || !Keys.Any(Signed))
            {
                check = new byte[] { 1, 0, 0, 1 };
                return;
            }
            imageLength = (value[3] << 16) | (value[4] << 8) | value[5];
            imageChecksum = (uint)((value[14] << 24) | (value[15] << 16) | (value[16] << 8) | value[17]);
            image = new MemoryStream();
            check = new byte[] { 1, 0, 0, 254 };
            ManufacturerData = null;
        }

        void Complete()
        {
            var bytes = image.ToArray();
            image = null;
            var taken = bytes.Aggregate(0u, (sum, b) => sum + b) == imageChecksum;
            check = new byte[] { 2, 0, 0, (byte)(taken ? 255 : 3) };
            reboot = new Timer(_ =>
            {
                lock (this)
                {
                    if (taken)
                        Firmware = bytes[0];
                    Advertise();
                }
            }, null, RebootMs, Timeout.Infinite);
        }
    }
}
