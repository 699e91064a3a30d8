// Stand-in for Android.Bluetooth's manager, adapter and remote device (Mono.Android): one adapter per phone, off until the app switches it on; the phone keeps it on until the user switches it off.
using Android.Bluetooth.LE;
using Android.Content;

namespace Android.Bluetooth
{
    public enum State
    {
        Off = 10,
        TurningOn = 11,
        On = 12,
        TurningOff = 13
    }

    public class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";
        public const string ExtraPreviousState = "android.bluetooth.adapter.extra.PREVIOUS_STATE";

        readonly BluetoothLeScanner scanner = new BluetoothLeScanner();
        readonly BluetoothLeAdvertiser advertiser = new BluetoothLeAdvertiser();

        BluetoothAdapter()
        {
        }

        static readonly string OnFile = System.IO.Path.Combine(Android.App.AndroidHost.DataFolder, "bluetooth-on");

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public State State { get; private set; } = System.IO.File.Exists(OnFile) ? State.On : State.Off;

        public bool IsEnabled => State == State.On;

        // The LE scanner and advertiser are only handed out while the radio is on, as on Android.
        public BluetoothLeScanner BluetoothLeScanner => IsEnabled ? scanner : null;

        public BluetoothLeAdvertiser BluetoothLeAdvertiser => IsEnabled ? advertiser : null;

        // Switches the radio on (the app's own call, as HardwareService.SwitchBluetoothOn makes it) and tells the receivers.
        public bool Enable()
        {
            if (!IsEnabled)
            {
                // Goes straight to On with one broadcast, unlike Android, which passes through
                // TurningOn asynchronously.
                State = State.On;
                System.IO.File.WriteAllText(OnFile, "");
                Android.App.Application.Context.SendBroadcast(new Intent(ActionStateChanged)
                    .PutExtra(ExtraState, (int)State.On).PutExtra(ExtraPreviousState, (int)State.Off));
            }
            return true;
        }

        // Switches the radio off (the user's doing, from the phone's settings): running scans end and the receivers are told.
        public bool Disable()
        {
            if (IsEnabled)
            {
                State = State.Off;
                System.IO.File.Delete(OnFile);
                SimulatedAir.StopScans();
                Android.App.Application.Context.SendBroadcast(new Intent(ActionStateChanged)
                    .PutExtra(ExtraState, (int)State.Off).PutExtra(ExtraPreviousState, (int)State.On));
            }
            return true;
        }

        /// <summary>
        /// Any string is accepted and upper-cased here, unlike Android, which throws on an invalid
        /// or lower-case address.
        /// </summary>
        public BluetoothDevice GetRemoteDevice(string address) => new BluetoothDevice(address.ToUpperInvariant(), null);
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; }

        public string Name { get; }

        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            var gatt = new BluetoothGatt(this, callback);
            gatt.Connect();
            return gatt;
        }

        public override string ToString() => Address;
    }
}
