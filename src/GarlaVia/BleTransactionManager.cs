/*
 * Runs a queued sequence of GATT writes, reads and checks against one service of a Bluetooth LE
 * device, all over a single connection. The builder methods only append closures to a step list.
 * Start connects, optionally raises connection priority, discovers services, runs each step in
 * order while reporting progress, and disconnects and closes in a finally block. Every GATT call
 * goes through Next, which keeps one pending completion source that the Callback class completes
 * from the Android callbacks, so operations run one at a time. Abort cancels a shared token that
 * ends the pending operation or delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Java.Util;
using static Android.Bluetooth.BluetoothGatt;

namespace GarlaVia
{
    public class BleTransactionManager
    {
        /// <summary>
        /// Writes are split into 20-byte chunks. A streamed read continues while a read returns at
        /// least 512 bytes. WriteAttempts also bounds read retries.
        /// </summary>
        private const int ChunkSize = 20, MaxValueLength = 512, WriteAttempts = 3;

        private readonly Context context;
        private readonly string bleAddress;
        private readonly UUID serviceUuid;
        /// <summary>
        /// Filled by the builder methods and run only by Start, in the order the steps were added.
        /// </summary>
        private readonly List<Func<BluetoothGattService, Task>> steps = new List<Func<BluetoothGattService, Task>>();
        /// <summary>
        /// There is one token for the whole instance, so once Abort is called every later Next or
        /// Delay fails and the instance cannot run again.
        /// </summary>
        private readonly CancellationTokenSource abort = new CancellationTokenSource();

        private BleDeviceEncoder encoder;
        /// <summary>
        /// Null means no length prefix. Each Write reads this value at the moment Write is called.
        /// </summary>
        private int? lengthOffset;
        private bool fastConnection;
        /// <summary>
        /// retryDelay is the pause between failed attempts and is 500 ms unless UseFastConnection
        /// changes it. streamDelay stays 0 unless UseFastConnection sets it.
        /// </summary>
        private int streamDelay, retryDelay = 500;
        private BluetoothGatt gatt;
        /// <summary>
        /// Holds the single operation in flight. Each Next call replaces it, and it is completed
        /// from the GATT callbacks.
        /// </summary>
        private TaskCompletionSource<byte[]> pending;

        /// <summary>
        /// Raised after each step with (steps done, step count). For streamed writes it is also
        /// raised after each chunk with (bytes sent, byte length) and IsStreamWrite set.
        /// </summary>
        public event EventHandler<BleTransactionManagerProgressEventArgs> Progress;

        public BleTransactionManager(Context context, string bleAddress, UUID service)
        {
            this.context = context;
            this.bleAddress = bleAddress;
            this.serviceUuid = service;
        }

        /// <summary>
        /// streamDelay applies between the chunks of every multi-chunk write, including plain Write
        /// calls, not only WriteStream.
        /// </summary>
        public BleTransactionManager UseFastConnection(int streamDelay, int retryDelay)
        {
            fastConnection = true;
            this.streamDelay = streamDelay;
            this.retryDelay = retryDelay;
            return this;
        }

        /// <summary>
        /// offset is added to the payload length in the two-byte prefix. Only Write calls made
        /// after this one use it.
        /// </summary>
        public BleTransactionManager PrependDataLength(int offset)
        {
            lengthOffset = offset;
            return this;
        }

        /// <summary>
        /// Only affects Write calls made after this one, because each Write captures the encoder
        /// when it is called.
        /// </summary>
        public BleTransactionManager EncodeWrites(BleDeviceEncoder encoder)
        {
            this.encoder = encoder;
            return this;
        }

        // once/write: a single attempt, no retry on a failed GATT write; interval/delay: pause after the write
        public BleTransactionManager Write(UUID uuid, byte[] data, bool once = false, int interval = 0, bool write = false, int delay = 0)
        {
            // Captured now so that later builder calls do not change a step that is already
            // queued.
            var writeEncoder = encoder;
            var offset = lengthOffset;
            steps.Add(async service =>
            {
                var value = writeEncoder == null ? data : ((DeviceGatewayEncoder)writeEncoder).EncodeGatewayWrite(data);
                if (offset != null)
                {
                    var length = value.Length + offset.Value;
                    // Big-endian 16-bit prefix: a 30-byte value with offset 2 gets 0x00 0x20 (32)
                    // in front, giving 32 bytes in total. Bits above 16 are dropped.
                    value = new[] { (byte)(length >> 8), (byte)length }.Concat(value).ToArray();
                }
                // The final false keeps per-chunk progress events off for plain writes.
                await WriteChunks(service, uuid, value, once || write, false);
                await Delay(interval + delay);
            });
            return this;
        }

        /// <summary>
        /// Unlike Write, the data is sent as given, with no encoder or length prefix, and a
        /// progress event follows each chunk.
        /// </summary>
        public BleTransactionManager WriteStream(UUID uuid, byte[] data, int delay = 0)
        {
            steps.Add(async service =>
            {
                await WriteChunks(service, uuid, data, false, true);
                await Delay(delay);
            });
            return this;
        }

        // once: a single read; canStream: go on reading while the value fills a whole attribute
        public BleTransactionManager Read(UUID uuid, Action<UUID, byte[]> callback, bool once = false, bool canStream = false)
        {
            steps.Add(async service =>
            {
                byte[] value;
                do
                {
                    // once gives a single attempt, otherwise up to three. The callback receives
                    // every value read, and the loop stops at the first value shorter than 512
                    // bytes.
                    value = await ReadValue(service, uuid, once ? 1 : WriteAttempts);
                    callback(uuid, value);
                }
                while (canStream && value.Length >= MaxValueLength);
            });
            return this;
        }

        // Polls the characteristic every interval until validityCheck says the value is final, then the predicate accepts or refuses it
        public BleTransactionManager Check(UUID uuid, Func<byte[], bool> predicate, Action<UUID, byte[], bool> callback = null, Func<byte[], bool> validityCheck = null, int interval = 0)
        {
            steps.Add(async service =>
            {
                var value = await ReadValue(service, uuid, WriteAttempts);
                // Without validityCheck the first read is used. With one, polling has no upper
                // bound and ends only when the check passes, a read fails three times, or Abort is
                // called.
                while (validityCheck != null && !validityCheck(value))
                {
                    // An interval of 0 or less falls back to retryDelay.
                    await Delay(interval > 0 ? interval : retryDelay);
                    value = await ReadValue(service, uuid, WriteAttempts);
                }

                var accepted = predicate(value);
                callback?.Invoke(uuid, value, accepted);
                if (!accepted)
                {
                    // Throwing ends Start and skips the remaining steps, while its finally block
                    // still disconnects.
                    throw new InvalidOperationException($"Check of {uuid} refused");
                }
            });
            return this;
        }

        /// <summary>
        /// Awaiting this surfaces any GattException, InvalidOperationException or cancellation
        /// raised by the connection, the discovery or a step.
        /// </summary>
        public async Task Start()
        {
            var adapter = ((BluetoothManager)context.GetSystemService(Context.BluetoothService)).Adapter;
            var device = adapter.GetRemoteDevice(bleAddress);
            try
            {
                // The lambda counts the operation as started when ConnectGatt returns a connection
                // object. The await then ends in OnConnectionStateChange.
                await Next(() => (gatt = device.ConnectGatt(context, false, new Callback(this))) != null);
                if (fastConnection)
                {
                    // Requested without waiting for a callback, so it bypasses Next.
                    gatt.RequestConnectionPriority(GattConnectionPriority.High);
                }

                await Next(gatt.DiscoverServices);
                // A missing service ends the run with an exception, and the finally block still
                // closes the connection.
                var service = gatt.GetService(serviceUuid) ?? throw new InvalidOperationException($"Service {serviceUuid} not found on {bleAddress}");

                for (var i = 0; i < steps.Count; i++)
                {
                    await steps[i](service);
                    // Raised only after a step finishes, so a failing step reports nothing.
                    Progress?.Invoke(this, new BleTransactionManagerProgressEventArgs(i + 1, steps.Count));
                }
            }
            finally
            {
                // gatt is still null here if ConnectGatt returned null or the connect never ran.
                gatt?.Disconnect();
                gatt?.Close();
                gatt = null;
            }
        }

        public void Abort()
        {
            // Cancels the pending source through its token registration and ends any running
            // Delay, so Start throws a cancellation and then disconnects.
            abort.Cancel();
        }

        private async Task WriteChunks(BluetoothGattService service, UUID uuid, byte[] value, bool once, bool isStream)
        {
            var characteristic = Characteristic(service, uuid);
            // The offset == 0 test makes an empty value still send one empty chunk. A 45-byte
            // value goes out as chunks of 20, 20 and 5 bytes.
            for (var offset = 0; offset < value.Length || offset == 0; offset += ChunkSize)
            {
                var chunk = value.Skip(offset).Take(ChunkSize).ToArray();
                for (var attempt = 1; ; attempt++)
                {
                    try
                    {
                        // If SetValue or WriteCharacteristic returns false, Next throws
                        // GattException, which is retried like a failed status.
                        await Next(() => characteristic.SetValue(chunk) && gatt.WriteCharacteristic(characteristic));
                        break;
                    }
                    catch (GattException) when (!once && attempt < WriteAttempts)
                    {
                        // Reached only when once is false and fewer than three attempts have
                        // failed; otherwise the GattException escapes. Cancellation is never
                        // caught here.
                        await Delay(retryDelay);
                    }
                }

                if (isStream)
                {
                    // For 45 bytes this reports 20, 40 and 45 out of 45.
                    Progress?.Invoke(this, new BleTransactionManagerProgressEventArgs(Math.Min(offset + ChunkSize, value.Length), value.Length, true));
                }
                // Pauses between chunks only, never after the last one.
                if (offset + ChunkSize < value.Length)
                {
                    await Delay(streamDelay);
                }
            }
        }

        private async Task<byte[]> ReadValue(BluetoothGattService service, UUID uuid, int attempts)
        {
            var characteristic = Characteristic(service, uuid);
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    // A null characteristic value becomes an empty array, so callbacks and the
                    // 512-byte test never see null.
                    return await Next(() => gatt.ReadCharacteristic(characteristic)) ?? new byte[0];
                }
                catch (GattException) when (attempt < attempts)
                {
                    // Reached only before the last allowed attempt. With attempts of 1, the first
                    // failure is thrown.
                    await Delay(retryDelay);
                }
            }
        }

        private BluetoothGattCharacteristic Characteristic(BluetoothGattService service, UUID uuid)
        {
            return service.GetCharacteristic(uuid) ?? throw new InvalidOperationException($"Characteristic {uuid} not found on {bleAddress}");
        }

        // Starts one GATT operation and waits for its callback
        private async Task<byte[]> Next(Func<bool> operation)
        {
            abort.Token.ThrowIfCancellationRequested();
            // RunContinuationsAsynchronously keeps the awaiting code from running inline on the
            // thread that delivers the GATT callback.
            pending = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            using (abort.Token.Register(() => pending.TrySetCanceled()))
            {
                // pending is created before the operation starts, so a callback that fires
                // immediately still finds it.
                if (!operation())
                {
                    throw new GattException("GATT operation not started");
                }
                return await pending.Task;
            }
        }

        private Task Delay(int milliseconds)
        {
            // Zero or negative values return at once, without checking the token.
            return milliseconds > 0 ? Task.Delay(milliseconds, abort.Token) : Task.CompletedTask;
        }

        /// <summary>
        /// A non-success status becomes a GattException so that WriteChunks and ReadValue can retry
        /// it. A null pending makes the call do nothing.
        /// </summary>
        private void Complete(GattStatus status, byte[] value)
        {
            if (status == GattStatus.Success)
            {
                pending?.TrySetResult(value);
            }
            else
            {
                pending?.TrySetException(new GattException($"GATT status {status}"));
            }
        }

        /// <summary>
        /// The retry filters catch only this type; any other exception passes straight through
        /// them.
        /// </summary>
        private class GattException : Exception
        {
            public GattException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Routes the Android GATT callbacks into whatever operation the manager has pending.
        /// </summary>
        private class Callback : BluetoothGattCallback
        {
            private readonly BleTransactionManager manager;

            public Callback(BleTransactionManager manager)
            {
                this.manager = manager;
            }

            public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
            {
                // A connected state completes the connect, or fails it when status is not success.
                if (newState == ProfileState.Connected)
                {
                    manager.Complete(status, null);
                }
                else
                {
                    // Any other state fails whatever operation is waiting, so a drop during a step
                    // ends Start.
                    manager.pending?.TrySetException(new GattException($"Disconnected from {manager.bleAddress}"));
                }
            }

            public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) => manager.Complete(status, null);

            public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) => manager.Complete(status, characteristic.GetValue());

            public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) => manager.Complete(status, null);
        }
    }

    /// <summary>
    /// Carries either step progress or per-chunk byte progress; IsStreamWrite tells which.
    /// </summary>
    public class BleTransactionManagerProgressEventArgs : EventArgs
    {
        public BleTransactionManagerProgressEventArgs(int progress, int total, bool isStreamWrite = false)
        {
            Total = total;
            Progress = progress;
            IsStreamWrite = isStreamWrite;
        }

        public int Total { get; }
        public int Progress { get; }
        public bool IsStreamWrite { get; }
    }
}
