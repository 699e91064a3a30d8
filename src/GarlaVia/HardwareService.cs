/*
 * Implements the hardware interface on Android. It records whether Bluetooth exists, whether it is
 * on and whether location permission is held, and hands out BLE scanner and advertiser wrappers
 * only when all checks pass. CheckHardware fills these flags, and SwitchBluetoothOn and
 * RequireBluetoothPermission update them. The create methods only read the flags, which start
 * false, so they return null until the flags have been set. Permission requests finish
 * asynchronously: the caller invokes the returned delegate with the grant result. Methods that use
 * their context cast it to AppCompatActivity.
 */
using System;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Util;
using GarlaVia.Model;

namespace GarlaVia
{
    public class HardwareService : IHardwareService
    {
        /// <summary>
        /// Request code passed to RequestPermissions. The activity's permission-result handler can
        /// match on it to route the answer to the delegate from RequireBluetoothPermission.
        /// </summary>
        public const int PERMISSIONS_REQUEST = 1001;

        /// <summary>
        /// Wraps BleScanHelper for one activity: it binds in the constructor and re-raises results
        /// with itself as sender. Scanning starts only when Resume is called.
        /// </summary>
        private class BleScanner : IHardwareBleScanner
        {
            private AppCompatActivity activity;
            private BleScanHelper helper;

            public BleScanner(AppCompatActivity activity)
            {
                this.activity = activity;
                helper = new BleScanHelper();
                helper.Bind(activity);
                helper.ScanResultReceived += HandleScanResultReceived;
            }

            public event EventHandler<ScanResultEventArgs> ScanResultReceived;

            public void Pause()
            {
                if (helper != null)
                {
                    helper.Scan(false);
                }
            }

            public void Resume()
            {
                if (helper != null)
                {
                    helper.Scan(true);
                }
            }

            /// <summary>
            /// Unsubscribes, stops scanning and unregisters the receiver, in that order. It then
            /// nulls the helper, so Pause, Resume and a second Dispose do nothing.
            /// </summary>
            public void Dispose()
            {
                if (helper != null)
                {
                    helper.ScanResultReceived -= HandleScanResultReceived;
                    helper.Scan(false);
                    helper.Unbind();
                    helper = null;
                }
            }

            private void HandleScanResultReceived(object sender, ScanResultEventArgs e)
            {
                ScanResultReceived?.Invoke(this, e);
            }
        }

        private class BleAdvertiser : IHardwareBleAdvertiser
        {
            private BleAdvHelper helper;

            public BleAdvertiser()
            {
                helper = new BleAdvHelper();
            }

            public bool IsSending => helper.IsAdvertising;

            /// <summary>
            /// Completes at once while the advertisement keeps running and stops itself after ms. A
            /// send made while another is active is dropped, and DelayUntilReady is the way to wait
            /// for the earlier one to end.
            /// </summary>
            public Task Send(byte[] data, int ms)
            {
                helper.SendAdvertise(data, ms);
                return Task.CompletedTask;
            }

            /// <summary>
            /// Polls every 50 ms for at most 20 rounds, so it waits up to about one second and then
            /// returns even if an advertisement is still running.
            /// </summary>
            public async Task DelayUntilReady()
            {
                for (int q = 0; q < 20; q++)
                {
                    if (!helper.IsAdvertising) break;
                    await Task.Delay(50);
                }
            }

            public void Dispose()
            {
                helper = null;
            }

            /// <summary>
            /// Builds a 9-byte payload: address bytes at indexes 2 to 5, then delay, then four zero
            /// bytes. For example, address 01 02 03 04 05 06 with delay 3 gives 03 04 05 06 03 00
            /// 00 00 00. With no device or no address, the four address bytes are each 0xff.
            /// </summary>
            public Task SendAwake(Device device, byte delay, int duration = 800)
            {
                byte[] addr = device?.AddressBytes;
                var data = new byte[]
                {
                    addr != null ? addr[2] : (byte)0xff,
                    addr != null ? addr[3] : (byte)0xff,
                    addr != null ? addr[4] : (byte)0xff,
                    addr != null ? addr[5] : (byte)0xff,
                    delay, 0, 0, 0, 0
                };
                Log.Debug("GARLAVIA", "Sending awake: {0}", BitUtils.EncodeHexString(data, " "));
                return Send(data, duration);
            }
        }

        public bool IsBluetoothAvailable { get; private set; }

        public bool IsBluetoothEnabled { get; private set; }

        public bool IsBluetoothPermissionGranted { get; private set; }

        public bool IsAccessLocationPermissionGranted { get; private set; }

        public bool IsInitialized { get; private set; }

        public Task Initialize(object context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            IsInitialized = true;
            return Task.CompletedTask;
        }

        public Task CheckHardware(object context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            var activity = (AppCompatActivity)context;
            var manager = (BluetoothManager)activity.GetSystemService(Context.BluetoothService);
            // Availability needs both the service and an adapter. When Bluetooth is unavailable,
            // IsBluetoothEnabled keeps whatever value it had before.
            IsBluetoothAvailable = manager != null && manager.Adapter != null;
            if (IsBluetoothAvailable)
            {
                IsBluetoothEnabled = manager.Adapter.IsEnabled;
            }

            var locationState = ContextCompat.CheckSelfPermission(activity, Manifest.Permission.AccessFineLocation);
            // Both permission flags follow the fine-location grant alone.
            if (locationState == Permission.Granted)
            {
                IsAccessLocationPermissionGranted = true;
                IsBluetoothPermissionGranted = true;
            }
            else
            {
                IsAccessLocationPermissionGranted = false;
                IsBluetoothPermissionGranted = false;
            }

            return Task.CompletedTask;
        }

        public Task SwitchBluetoothOn(object context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            var activity = (AppCompatActivity)context;
            // Tries to enable Bluetooth only when the last recorded state was off. The flag takes
            // the value returned by Enable(), which says whether switching on has begun, not that
            // the radio is already on.
            if (!IsBluetoothEnabled)
            {
                if (IsBluetoothAvailable)
                {
                    var manager = (BluetoothManager)activity.GetSystemService(Context.BluetoothService);
                    IsBluetoothEnabled = manager.Adapter.Enable();
                }
                else
                {
                    IsBluetoothEnabled = false;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// If permission is already recorded, the callback runs at once and the returned task holds
        /// null. Otherwise the system prompt is requested, and the returned delegate, when given
        /// the grant result, updates both flags and then calls the callback.
        /// </summary>
        public Task<Action<bool>> RequireBluetoothPermission(object context, Action<bool> permissionCallback)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (permissionCallback == null)
                throw new ArgumentNullException("permissionCallback");

            var activity = (AppCompatActivity)context;
            if (IsBluetoothPermissionGranted)
            {
                permissionCallback.Invoke(true);
                return Task.FromResult<Action<bool>>(null);
            }
            ActivityCompat.RequestPermissions(activity, new[] { Manifest.Permission.AccessFineLocation }, PERMISSIONS_REQUEST);
            return Task.FromResult<Action<bool>>((isPermissionGranted) =>
            {
                IsBluetoothPermissionGranted = isPermissionGranted;
                IsAccessLocationPermissionGranted = isPermissionGranted;
                permissionCallback.Invoke(isPermissionGranted);
            });
        }

        public Task<IHardwareBleScanner> CreateBleScanner(object context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // Returns null when Bluetooth is not recorded as on or permission is not recorded as
            // granted.
            if (!IsBluetoothEnabled || !IsBluetoothPermissionGranted || !IsAccessLocationPermissionGranted)
                return Task.FromResult<IHardwareBleScanner>(null);
            return Task.FromResult<IHardwareBleScanner>(new BleScanner((AppCompatActivity)context));
        }

        public Task<IHardwareBleAdvertiser> CreateBleAdvertiser(object context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (!IsBluetoothEnabled || !IsBluetoothPermissionGranted || !IsAccessLocationPermissionGranted)
                return Task.FromResult<IHardwareBleAdvertiser>(null);
            return Task.FromResult<IHardwareBleAdvertiser>(new BleAdvertiser());
        }
    }
}
