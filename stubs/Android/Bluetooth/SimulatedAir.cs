// Stand-in for the radio space around the phone: simulated BLE devices (JSON file named by YESLY_DEVICES) advertising to scanners, and the app's advertisements.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Bluetooth.LE;
using Android.OS;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Android.Bluetooth
{
    // Names the device types (the devices file's "type") an Advertiser subclass simulates.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SimulatesAttribute : Attribute
    {
        public SimulatesAttribute(params string[] types) => Types = types;

        public string[] Types { get; }
    }

    public static class SimulatedAir
    {
        const int IntervalMs = 500;

        static readonly List<ScanCallback> scanners = new List<ScanCallback>();
        static Timer timer;

        // One simulated device: {"type", "address", "name", "manufacturerData" (hex, after the company id), "manufacturerId", "rssi"}.
        public class Advertiser
        {
            public string Type { get; set; }

            public string Address { get; set; }

            public string Name { get; set; }

            public int ManufacturerId { get; set; } = 0x0561;

            public byte[] ManufacturerData { get; set; }

            [JsonProperty("manufacturerData")]
            string ManufacturerDataHex
            {
                set => ManufacturerData = Convert.FromHexString(value.Replace(" ", ""));
            }

            public int Rssi { get; set; } = -60;

            // What answers a GATT connection to this device; none answers unless a device type says so.
            public virtual ISimulatedGattServer Gatt => null;
        }

        // An advertisement the app put on the air.
        public sealed class Advertisement : EventArgs
        {
            public Advertisement(int manufacturerId, byte[] data)
            {
                ManufacturerId = manufacturerId;
                Data = data;
            }

            public int ManufacturerId { get; }

            public byte[] Data { get; }

            public override string ToString() => $"BLE advertisement {ManufacturerId:X4} {Convert.ToHexString(Data)}";
        }

        // The devices around the phone; lock the list to change it while the app runs.
        public static readonly List<Advertiser> Devices = Load(Environment.GetEnvironmentVariable("YESLY_DEVICES"));

        // Raised for each advertisement the app sends (simulated devices hear it); each is also logged as one line.
        public static event EventHandler<Advertisement> Advertised;

        // Each entry becomes the Advertiser subclass whose [Simulates] names its type, else a plain advertiser.
        static List<Advertiser> Load(string path) =>
            string.IsNullOrEmpty(path) ? new List<Advertiser>() : JArray.Parse(File.ReadAllText(path)).Select(j => (Advertiser)j.ToObject(KindOf((string)j["type"]))).ToList();

        static Type KindOf(string type) => typeof(Advertiser).Assembly.GetTypes()
            .FirstOrDefault(t => t.GetCustomAttribute<SimulatesAttribute>()?.Types.Contains(type) == true) ?? typeof(Advertiser);

        internal static void Send(int manufacturerId, byte[] data)
        {
            var advertisement = new Advertisement(manufacturerId, data);
            Android.App.AndroidHost.Log(advertisement.ToString());
            Advertised?.Invoke(null, advertisement);
        }

        internal static ISimulatedGattServer FindGatt(string address)
        {
            lock (Devices)
                return Devices.FirstOrDefault(d => string.Equals(d.Address, address, StringComparison.OrdinalIgnoreCase))?.Gatt;
        }

        internal static void AddScanner(ScanCallback callback)
        {
            lock (scanners)
            {
                if (!scanners.Contains(callback))
                    scanners.Add(callback);
                timer ??= new Timer(_ => Broadcast(), null, 0, IntervalMs);
            }
        }

        internal static void RemoveScanner(ScanCallback callback)
        {
            lock (scanners)
            {
                scanners.Remove(callback);
                if (scanners.Count == 0)
                {
                    timer?.Dispose();
                    timer = null;
                }
            }
        }

        // The radio going off ends every running scan, as on Android.
        internal static void StopScans()
        {
            lock (scanners)
            {
                scanners.ToList().ForEach(RemoveScanner);
            }
        }

        // Each interval every advertising device is heard by every running scan, on the main thread as on Android.
        static void Broadcast()
        {
            Advertiser[] devices;
            lock (Devices)
                devices = Devices.Where(d => d.ManufacturerData != null).ToArray();
            var handler = new Handler(Looper.MainLooper);
            foreach (var d in devices)
            {
                var result = new ScanResult(new BluetoothDevice(d.Address.ToUpperInvariant(), d.Name),
                    new ScanRecord(d.Name, null, new Dictionary<int, byte[]> { [d.ManufacturerId] = d.ManufacturerData }), d.Rssi);
                handler.Post(() =>
                {
                    ScanCallback[] running;
                    lock (scanners)
                        running = scanners.ToArray();
                    foreach (var callback in running)
                        callback.OnScanResult(ScanCallbackType.AllMatches, result);
                });
            }
        }
    }
}
