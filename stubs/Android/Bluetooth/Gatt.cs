// Stand-in for Android.Bluetooth's GATT client (Mono.Android): reaches a simulated device's GATT server; where none answers it fails with 133, disconnected.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Java.Util;

namespace Android.Bluetooth
{
    public enum GattStatus
    {
        Success = 0,
        ReadNotPermitted = 2,
        WriteNotPermitted = 3,
        RequestNotSupported = 6,
        InvalidAttributeLength = 13,
        Failure = 257
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3
    }

    public enum GattConnectionPriority
    {
        Balanced = 0,
        High = 1,
        LowPower = 2
    }

    [System.Flags]
    public enum GattProperty
    {
        Read = 2,
        WriteNoResponse = 4,
        Write = 8
    }

    [System.Flags]
    public enum GattPermission
    {
        Read = 1,
        Write = 16
    }

    // What a simulated device answers over GATT.
    public interface ISimulatedGattServer
    {
        IList<BluetoothGattService> Services { get; }

        GattStatus Write(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, byte[] value);

        // Sets the characteristic's value to what the device holds.
        GattStatus Read(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic);
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        readonly List<BluetoothGattCharacteristic> characteristics = new List<BluetoothGattCharacteristic>();

        public BluetoothGattService(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public IList<BluetoothGattCharacteristic> Characteristics => characteristics;

        public bool AddCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            characteristic.Service = this;
            characteristics.Add(characteristic);
            return true;
        }

        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        byte[] value;

        public BluetoothGattCharacteristic(UUID uuid, GattProperty properties, GattPermission permissions)
        {
            Uuid = uuid;
            Properties = properties;
            Permissions = permissions;
        }

        public UUID Uuid { get; }

        public GattProperty Properties { get; }

        public GattPermission Permissions { get; }

        public BluetoothGattService Service { get; internal set; }

        public byte[] GetValue() => value;

        public bool SetValue(byte[] value)
        {
            this.value = value;
            return true;
        }
    }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
        }

        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
        }

        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
        }

        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
        }
    }

    // One client connection. Callbacks come on a background thread, one at a time, as Android's binder thread gives them.
    public sealed class BluetoothGatt : Java.Lang.Object
    {
        const int ConnectTimeoutMs = 2000;

        readonly BluetoothGattCallback callback;
        readonly object queueLock = new object();
        ISimulatedGattServer server;
        Task pending = Task.CompletedTask;
        bool closed;

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
        {
            Device = device;
            this.callback = callback;
        }

        public BluetoothDevice Device { get; }

        public IList<BluetoothGattService> Services { get; private set; } = new List<BluetoothGattService>();

        void Queue(System.Action action)
        {
            lock (queueLock)
                pending = pending.ContinueWith(_ =>
                {
                    if (!closed)
                        action();
                });
        }

        public bool Connect()
        {
            Queue(() =>
            {
                var found = BluetoothAdapter.DefaultAdapter.IsEnabled ? SimulatedAir.FindGatt(Device.Address) : null;
                if (found == null)
                {
                    Task.Delay(ConnectTimeoutMs).Wait();
                    callback.OnConnectionStateChange(this, (GattStatus)133, ProfileState.Disconnected);
                    return;
                }
                server = found;
                callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
            });
            return true;
        }

        public void Disconnect()
        {
            Queue(() =>
            {
                if (server == null)
                    return;
                server = null;
                callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected);
            });
        }

        public void Close()
        {
            closed = true;
            server = null;
        }

        public bool DiscoverServices()
        {
            if (server == null)
                return false;
            Queue(() =>
            {
                Services = server?.Services ?? new List<BluetoothGattService>();
                callback.OnServicesDiscovered(this, server != null ? GattStatus.Success : GattStatus.Failure);
            });
            return true;
        }

        // The simulated link has no radio timing to tune; Android accepts the request while connected.
        public bool RequestConnectionPriority(GattConnectionPriority connectionPriority) => server != null;

        public BluetoothGattService GetService(UUID uuid) => Services.FirstOrDefault(s => s.Uuid.Equals(uuid));

        /// <summary>
        /// Any number of writes may be queued here, whereas Android returns false while another
        /// GATT operation is still outstanding, and also when the characteristic has neither write
        /// property.
        /// </summary>
        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (server == null)
                return false;
            var value = characteristic.GetValue();
            Queue(() => callback.OnCharacteristicWrite(this, characteristic,
                server?.Write(this, characteristic, value) ?? GattStatus.Failure));
            return true;
        }

        /// <summary>
        /// Reads queue without limit and without checking properties, whereas Android returns false
        /// for a characteristic without the read property or while another operation is pending.
        /// </summary>
        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (server == null)
                return false;
            Queue(() => callback.OnCharacteristicRead(this, characteristic,
                server?.Read(this, characteristic) ?? GattStatus.Failure));
            return true;
        }
    }
}
