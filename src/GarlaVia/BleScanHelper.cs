/*
 * Runs an unfiltered, low-latency BLE scan for an activity and turns each recognised advertisement
 * into a Device, delivered through ScanResultReceived on the UI thread. Bind must run first: it
 * gets the adapter, registers a receiver for Bluetooth state changes and creates the scan
 * callback. LollipopScanCallback identifies a device from finder manufacturer data when the record
 * lists no service UUIDs, and from its first service UUID otherwise. It drops results that yield
 * no tag. The receiver restarts scanning each time the radio reports it is on, and Unbind
 * unregisters that receiver.
 */
using System;
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.OS;
using Android.Util;
using GarlaVia.Model;

namespace GarlaVia
{
    public class BleScanHelper
    {
        private Activity activity;
        private BluetoothManager btManager;
        private BluetoothAdapter btAdapter;
        private BluetoothStateChangeReceiver receiver;
        private LollipopScanCallback scanCallback;

        public bool Scanning { get; private set; }

        /// <summary>
        /// Returns false when the Bluetooth service or adapter cannot be obtained. In that case
        /// neither the receiver nor the scan callback is created.
        /// </summary>
        public bool Bind(Activity activity)
        {
            this.activity = activity;
            try
            {
                btManager = (BluetoothManager)activity.GetSystemService(Context.BluetoothService);
                btAdapter = btManager.Adapter;
            }
            catch
            {
                return false;
            }
            receiver = new BluetoothStateChangeReceiver(this);
            activity.RegisterReceiver(receiver, new IntentFilter(BluetoothAdapter.ActionStateChanged));
            scanCallback = new LollipopScanCallback(this);
            return true;
        }

        public void Unbind()
        {
            activity.UnregisterReceiver(receiver);
            // After this, scan results are dropped, because the callback reaches the UI thread
            // only through activity?.
            activity = null;
        }

        /// <summary>
        /// Returns the new Scanning state. Returns false without changing anything when there is no
        /// adapter or no LE scanner.
        /// </summary>
        public bool Scan(bool enable)
        {
            if (btAdapter == null || btAdapter.BluetoothLeScanner == null)
            {
                return false;
            }
            // StartScan and StopScan are issued only when the state really changes. For example, a
            // second Scan(true) starts nothing and just returns true, while the flag is still set
            // to enable either way.
            if (enable && !Scanning)
            {
                var settings = new ScanSettings.Builder()
                    .SetScanMode(Android.Bluetooth.LE.ScanMode.LowLatency)
                    .Build();
                // A null filter list reports every advertiser; the callback decides which ones
                // matter.
                btAdapter.BluetoothLeScanner.StartScan(null, settings, scanCallback);
            }
            if (Scanning && !enable)
            {
                btAdapter.BluetoothLeScanner.StopScan(scanCallback);
            }
            Scanning = enable;
            return Scanning;
        }

        public event EventHandler<ScanResultEventArgs> ScanResultReceived;

        /// <summary>
        /// Firmware version and flags are decoded from data by tag. For devices identified by a
        /// service UUID, data arrives as null.
        /// </summary>
        protected virtual void OnScanResult(ScanResult result, string tag, string hwaddr, bool isRepeater, byte[] data)
        {
            var device = new Device
            {
                Tag = tag,
                Name = result.ScanRecord.DeviceName?.Trim(),
                Address = hwaddr,
                Data = data,
                FirmwareVersion = BleDeviceSupport.GetDeviceFirmwareVersion(tag, data),
                Flags = BleDeviceSupport.GetFlags(tag, data)
            };

            ScanResultReceived?.Invoke(this, new ScanResultEventArgs(result, device, isRepeater, result.Rssi));
        }

        private class LollipopScanCallback : ScanCallback
        {
            private readonly BleScanHelper helper;

            public LollipopScanCallback(BleScanHelper helper)
            {
                this.helper = helper;
            }

            public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
            {
                string hwaddr = null;
                string tag = null;
                byte[] data = null;
                bool isRepeater = false;
                // A record with no service UUIDs counts as a finder advertisement only if it
                // carries manufacturer data under the finder id. Any other record is identified by
                // its first UUID alone.
                if (result.ScanRecord.ServiceUuids == null || result.ScanRecord.ServiceUuids.Count == 0)
                {
                    data = result.ScanRecord.GetManufacturerSpecificData(BleDeviceSupport.FinderBluetoothManufacturerId);
                    if (data != null)
                    {
                        tag = BleDeviceSupport.GetDeviceTag(
                            BleDeviceSupport.FinderBluetoothManufacturerId,
                            data,
                            out isRepeater);
                        // An address decoded from the payload takes priority; the address the
                        // radio reports is used only when none is decoded.
                        hwaddr = BleDeviceSupport.GetDeviceAddress(tag, data) ?? result.Device.Address;
                    }
                }
                else
                {
                    // The platform UUID is converted through its string form to get a .NET Guid
                    // for the tag lookup.
                    tag = BleDeviceSupport.GetDeviceTag(Guid.Parse(result.ScanRecord.ServiceUuids[0].Uuid.ToString()));
                    hwaddr = result.Device.Address;
                }
                // A result with a null tag is discarded. Others are raised on the UI thread, and
                // only while an activity is still bound.
                if (tag != null) helper.activity?.RunOnUiThread(() => helper.OnScanResult(result, tag, hwaddr, isRepeater, data));
            }
        }

        private class BluetoothStateChangeReceiver : BroadcastReceiver
        {
            private readonly BleScanHelper helper;

            public BluetoothStateChangeReceiver(BleScanHelper helper)
            {
                this.helper = helper;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == BluetoothAdapter.ActionStateChanged)
                {
                    var state = intent.GetIntExtra(BluetoothAdapter.ExtraState, int.MinValue);
                    // Clearing Scanning first makes Scan(true) really issue StartScan instead of
                    // treating the scan as already running.
                    if (state == (int)State.On)
                    {
                        // the radio going off ended the scan
                        helper.Scanning = false;
                        helper.Scan(true);
                    }
                }
            }
        }
    }
}
