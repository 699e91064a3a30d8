/*
 * Broadcasts one short, non-connectable BLE advertisement at a time, with a payload carried as
 * manufacturer data under the finder manufacturer id, and stops it after a given number of
 * milliseconds. SendAdvertise sets IsAdvertising and starts the advertiser with a new Callback for
 * each call. That callback waits the given time after a successful start, or acts at once on
 * failure, and then calls StopAdvertising, which clears the flag. The flag is the only guard
 * against overlap, so a send made while it is set does nothing.
 */
using System;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Util;
using GarlaVia.Model;

namespace GarlaVia
{
    public class BleAdvHelper
    {
        /// <summary>
        /// Built once and reused for every send. A timeout of 0 means the platform never ends the
        /// advertisement by itself, so the delay in Callback is what stops it.
        /// </summary>
        private readonly AdvertiseSettings bleAdvertiseSettings;

        public bool IsAdvertising { get; set; }

        public BleAdvHelper()
        {
            bleAdvertiseSettings = new AdvertiseSettings.Builder()
                .SetAdvertiseMode(AdvertiseMode.LowLatency)
                .SetTxPowerLevel(AdvertiseTx.PowerHigh)
                .SetConnectable(false)
                .SetTimeout(0)
                .Build();
        }

        private class Callback : AdvertiseCallback
        {
            private readonly BleAdvHelper parent;
            private readonly int ms;

            public Callback(BleAdvHelper parent, int ms)
            {
                this.parent = parent;
                this.ms = ms;
            }

            /// <summary>
            /// The method is async void because the platform callback cannot return a task. The
            /// delay counts from the confirmed start, not from the request.
            /// </summary>
            public override async void OnStartSuccess(AdvertiseSettings settingsInEffect)
            {
                base.OnStartSuccess(settingsInEffect);
                await Task.Delay(ms);
                // Passes itself so that the advertiser stops exactly the advertisement this
                // callback started.
                parent.StopAdvertising(this);
            }

            public override void OnStartFailure(AdvertiseFailure errorCode)
            {
                base.OnStartFailure(errorCode);
                parent.StopAdvertising(this);
            }
        }

        public void SendAdvertise(byte[] payload, int ms)
        {
            var advertiser = BluetoothAdapter.DefaultAdapter?.BluetoothLeAdvertiser;
            // A call with no adapter, or made while another advertisement runs, is dropped
            // silently.
            if (advertiser != null && !IsAdvertising)
            {
                IsAdvertising = true;
                var scanData = new AdvertiseData.Builder()
                    .SetIncludeDeviceName(false)
                    .SetIncludeTxPowerLevel(false)
                    .AddManufacturerData(BleDeviceSupport.FinderBluetoothManufacturerId, payload).Build();
                try
                {
                    advertiser.StartAdvertising(bleAdvertiseSettings, scanData, new Callback(this, ms));
                }
                catch (Exception)
                {
                    // If the start throws, no callback will fire, so the flag is reset here;
                    // otherwise every later send would be refused.
                    IsAdvertising = false;
                }
            }
        }

        private void StopAdvertising(Callback callback)
        {
            var advertiser = BluetoothAdapter.DefaultAdapter?.BluetoothLeAdvertiser;
            advertiser?.StopAdvertising(callback);
            IsAdvertising = false;
        }
    }
}
