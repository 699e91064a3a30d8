// Stand-in for Android.Bluetooth.LE (Mono.Android): scanning and advertising over the simulated air (SimulatedAir).
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.OS
{
    public sealed class ParcelUuid : Java.Lang.Object
    {
        public ParcelUuid(Java.Util.UUID uuid)
        {
            Uuid = uuid;
        }

        public Java.Util.UUID Uuid { get; }

        public override string ToString() => Uuid.ToString();
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanMode
    {
        Opportunistic = -1,
        LowPower = 0,
        Balanced = 1,
        LowLatency = 2
    }

    public enum ScanCallbackType
    {
        AllMatches = 1,
        FirstMatch = 2,
        MatchLost = 4
    }

    public enum AdvertiseMode
    {
        LowPower = 0,
        Balanced = 1,
        LowLatency = 2
    }

    public enum AdvertiseTx
    {
        PowerUltraLow = 0,
        PowerLow = 1,
        PowerMedium = 2,
        PowerHigh = 3
    }

    public enum AdvertiseFailure
    {
        DataTooLarge = 1,
        TooManyAdvertisers = 2,
        AlreadyStarted = 3,
        InternalError = 4,
        FeatureUnsupported = 5
    }

    public sealed class ScanFilter : Java.Lang.Object
    {
    }

    // Every simulated device is heard at every scan mode, so the settings hold nothing.
    public sealed class ScanSettings : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            public Builder SetScanMode(ScanMode scanMode) => this;

            public ScanSettings Build() => new ScanSettings();
        }
    }

    // The advertisement as heard: the device's name, service UUIDs and manufacturer-specific data by company id.
    public sealed class ScanRecord : Java.Lang.Object
    {
        readonly IDictionary<int, byte[]> manufacturerData;

        internal ScanRecord(string deviceName, IList<ParcelUuid> serviceUuids, IDictionary<int, byte[]> manufacturerData)
        {
            DeviceName = deviceName;
            ServiceUuids = serviceUuids;
            this.manufacturerData = manufacturerData;
        }

        public string DeviceName { get; }

        public IList<ParcelUuid> ServiceUuids { get; }

        public byte[] GetManufacturerSpecificData(int manufacturerId) =>
            manufacturerData.TryGetValue(manufacturerId, out var data) ? (byte[])data.Clone() : null;
    }

    public sealed class ScanResult : Java.Lang.Object
    {
        internal ScanResult(BluetoothDevice device, ScanRecord scanRecord, int rssi)
        {
            Device = device;
            ScanRecord = scanRecord;
            Rssi = rssi;
        }

        public BluetoothDevice Device { get; }

        public ScanRecord ScanRecord { get; }

        public int Rssi { get; }
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
        }
    }

    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
        internal BluetoothLeScanner()
        {
        }

        /// <summary>
        /// Filters and settings are ignored, so every advertisement on the simulated air reaches
        /// the callback, whereas Android delivers only results that match one of the filters.
        /// </summary>
        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback) => SimulatedAir.AddScanner(callback);

        public void StopScan(ScanCallback callback) => SimulatedAir.RemoveScanner(callback);
    }

    public sealed class AdvertiseSettings : Java.Lang.Object
    {
        public bool IsConnectable { get; private set; } = true;

        public sealed class Builder : Java.Lang.Object
        {
            readonly AdvertiseSettings settings = new AdvertiseSettings();

            // Mode, power and timeout (0: none, all the app uses) change nothing on the simulated air.
            public Builder SetAdvertiseMode(AdvertiseMode advertiseMode) => this;

            public Builder SetTxPowerLevel(AdvertiseTx txPowerLevel) => this;

            public Builder SetConnectable(bool connectable)
            {
                settings.IsConnectable = connectable;
                return this;
            }

            public Builder SetTimeout(int timeoutMillis) => this;

            /// <summary>
            /// Every call returns the same instance, so later builder calls also change settings
            /// built earlier, whereas Android's build creates a new object each time.
            /// </summary>
            public AdvertiseSettings Build() => settings;
        }
    }

    public sealed class AdvertiseData : Java.Lang.Object
    {
        public IDictionary<int, byte[]> ManufacturerSpecificData { get; } = new Dictionary<int, byte[]>();

        public bool IncludeTxPowerLevel { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly AdvertiseData data = new AdvertiseData();

            // The phone has no Bluetooth name on the simulated air.
            public Builder SetIncludeDeviceName(bool includeDeviceName) => this;

            public Builder SetIncludeTxPowerLevel(bool includeTxPowerLevel)
            {
                data.IncludeTxPowerLevel = includeTxPowerLevel;
                return this;
            }

            public Builder AddManufacturerData(int manufacturerId, byte[] manufacturerSpecificData)
            {
                data.ManufacturerSpecificData[manufacturerId] = (byte[])manufacturerSpecificData.Clone();
                return this;
            }

            /// <summary>
            /// As with AdvertiseSettings, this returns the same instance on every call, whereas
            /// Android builds a new AdvertiseData each time.
            /// </summary>
            public AdvertiseData Build() => data;
        }
    }

    public abstract class AdvertiseCallback : Java.Lang.Object
    {
        public virtual void OnStartSuccess(AdvertiseSettings settingsInEffect)
        {
        }

        public virtual void OnStartFailure(AdvertiseFailure errorCode)
        {
        }
    }

    public sealed class BluetoothLeAdvertiser : Java.Lang.Object
    {
        readonly HashSet<AdvertiseCallback> running = new HashSet<AdvertiseCallback>();

        internal BluetoothLeAdvertiser()
        {
        }

        // Checks the legacy 31-byte limit (flags count when connectable), then puts the advertisement on the air;
        // the outcome comes to the callback on the main thread, as on Android.
        public void StartAdvertising(AdvertiseSettings settings, AdvertiseData advertiseData, AdvertiseCallback callback)
        {
            int size = (settings.IsConnectable ? 3 : 0) + (advertiseData.IncludeTxPowerLevel ? 3 : 0)
                + advertiseData.ManufacturerSpecificData.Values.Sum(d => 4 + d.Length);
            AdvertiseFailure? failure = null;
            lock (running)
            {
                if (running.Contains(callback))
                    failure = AdvertiseFailure.AlreadyStarted;
                else if (size > 31)
                    failure = AdvertiseFailure.DataTooLarge;
                else
                    running.Add(callback);
            }
            if (failure == null)
            {
                foreach (var entry in advertiseData.ManufacturerSpecificData)
                    SimulatedAir.Send(entry.Key, entry.Value);
            }
            new Handler(Looper.MainLooper).Post(() =>
            {
                if (failure == null)
                    callback.OnStartSuccess(settings);
                else
                    callback.OnStartFailure(failure.Value);
            });
        }

        public void StopAdvertising(AdvertiseCallback callback)
        {
            lock (running)
                running.Remove(callback);
        }
    }
}
