using System;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.OS;
using Java.Util;
using System.Linq;
using Android.Content;
using Android.Provider;
using Android.App;
using Android.Widget;
using GarlaVia.Model;

namespace GarlaVia
{
    // contract to scan for BLE devices using an underlying technology (typically from the device manufacturer)
    public interface IHardwareBleScanner : IDisposable
    {
        // fires when a ble device has been scanned
        event EventHandler<ScanResultEventArgs> ScanResultReceived;

        // tell the underlying technology to pause and resume scanning
        void Pause();
        /// <summary>
        /// Scanning is paused between Pause and Resume, so ScanResultReceived handlers should not
        /// expect an unbroken stream of results.
        /// </summary>
        void Resume();
    }

    // contract to control sending ble advertisements over the air through the underlying SDK impl
    public interface IHardwareBleAdvertiser : IDisposable
    {
        // indicates whether sending is in process
        bool IsSending { get; }

        // sends the data (bytes) for the given duration (ms) over the air awaited async
        Task Send(byte[] data, int ms = 500);

        // awaits until the sending has ceased
        Task DelayUntilReady();

        // sends the awake advertising specific to 14xx
        Task SendAwake(Device device, byte delay, int duration = 800);
    }
}
