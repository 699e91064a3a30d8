// Stand-in for a YESLY Wi-Fi gateway near the phone (devices file, type "gateway"): advertises, answers the GATT setup, registers for NSD, and talks MQTT to the cloud broker, relaying commands onto the air.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Net.Nsd;
using Java.Util;
using MQTTnet;
using MQTTnet.Formatter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Android.Bluetooth
{
    [Simulates("gateway")]
    public sealed partial class SimulatedGateway : SimulatedAir.Advertiser, ISimulatedGattServer
    {
        const int Accepted = 2, Refused = 3, Joined = 8, JoinFailed = 9;
        static readonly byte[] RootKey = Enumerable.Range(0, 16).Select(x => (byte)x).ToArray();
        static readonly Guid Service = new Guid("d973f2e0-b19e-11e2-9e96-0800200c9a66");

        readonly Dictionary<Guid, List<byte>> received = new Dictionary<Guid, List<byte>>();
        readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, byte> status = new System.Collections.Concurrent.ConcurrentDictionary<Guid, byte>();
        readonly Dictionary<string, string> heard = new Dictionary<string, string>();
        IList<BluetoothGattService> services;
        BluetoothGatt writer;
        IMqttClient mqtt;
        NsdServiceInfo nsd;
        Timer listening;
        JObject plant = new JObject();
        string ssid, password;

        // The Wi-Fi networks around the gateway: SSID -> password.
        public Dictionary<string, string> Wifi { get; set; } = new Dictionary<string, string>();

        public int Version { get; set; } = 1;

        // What the gateway keeps across restarts (a file in the phone's data folder, the world of that phone).
        public sealed class Memory
        {
            public byte[] Key;
            public string Ssid, Password, CaCertificate, ClientCrt, ClientKey, PlantHandle, GatewayHandle, ServerAddress, ClientName;
            public int ClientKeyIndex, Counter = 128;
        }

        public Memory Config { get; private set; } = new Memory();

        string MemoryPath => Path.Combine(Environment.GetEnvironmentVariable("YESLY_DATA") ?? ".", "gateway-" + Address.Replace(":", "") + ".json");

        string Topic => $"{Config.PlantHandle}/{Config.GatewayHandle}/";

        bool Configured => Config.Ssid != null && Config.ServerAddress != null && Config.ClientCrt != null && Config.GatewayHandle != null;

        [OnDeserialized]
        void Loaded(StreamingContext context)
        {
            if (File.Exists(MemoryPath))
                Config = JsonConvert.DeserializeObject<Memory>(File.ReadAllText(MemoryPath));
            Boot();
        }

        void Save() => File.WriteAllText(MemoryPath, JsonConvert.SerializeObject(Config));

        void Log(string line) => Android.App.AndroidHost.Log(line);

        // Advertisement: type 4, the last three address bytes, flags (bit 0 Wi-Fi joined, bit 1 MQTT connected).
        void Advertise(bool on)
        {
            var a = Convert.FromHexString(Address.Replace(":", ""));
            var flags = (Config.Ssid != null ? 1 : 0) | (mqtt?.IsConnected == true ? 2 : 0);
            ManufacturerData = on ? new byte[] { 4, a[3], a[4], a[5], 0, 0, 0, (byte)flags, 0, 0, 0 } : null;
        }

        void Boot()
        {
            Advertise(true);
            if (!Configured)
                return;
            nsd = new NsdServiceInfo { ServiceName = Config.ClientName.Split('.')[0], ServiceType = "_mqtts._tcp", Host = Java.Net.InetAddress.GetByName("127.0.0.1"), Port = 8883 };
            NsdManager.Register(nsd);
            Task.Run(Connect);
        }

        // Reboot on command "r": off the air and the network for a while, then up again with what it was given.
        async Task Reboot()
        {
            Log("BLE gateway " + Address + " reboots");
            Advertise(false);
            if (nsd != null)
                NsdManager.Unregister(nsd);
            listening?.Dispose();
            var old = mqtt;
            mqtt = null;
            if (old != null)
                await old.DisconnectAsync();
            await Task.Delay(1500);
            Boot();
        }

        async Task Connect()
        {
            var ca = X509Certificate2.CreateFromPem(Config.CaCertificate);
            var client = new MqttClientFactory().CreateMqttClient();
            var tls = new MqttClientTlsOptionsBuilder().UseTls(true)
                .WithClientCertificates(new[] { X509CertificateLoader.LoadPkcs12(X509Certificate2.CreateFromPem(Config.ClientCrt, Config.ClientKey).Export(X509ContentType.Pkcs12), null) })
                .WithCertificateValidationHandler(e =>
                {
                    using var chain = new X509Chain();
                    chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                    chain.ChainPolicy.CustomTrustStore.Add(ca);
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    return chain.Build(new X509Certificate2(e.Certificate));
                }).Build();
            var options = new MqttClientOptionsBuilder().WithProtocolVersion(MqttProtocolVersion.V311).WithClientId(nsd.ServiceName)
                .WithTcpServer(Config.ServerAddress, 8883).WithTlsOptions(tls).WithCleanSession(true)
                .WithWillTopic(Topic + "ip").WithWillPayload(new byte[0]).WithWillRetain().Build();
            client.ApplicationMessageReceivedAsync += e => Received(e.ApplicationMessage.Topic, e.ApplicationMessage.Payload.ToArray());
            mqtt = client;
            for (var attempt = 0; mqtt == client && !client.IsConnected; attempt++)
            {
                try
                {
                    await client.ConnectAsync(options);
                }
                catch (Exception e)
                {
                    if (attempt == 0)
                        Log($"MQTT gateway {Address} cannot reach {Config.ServerAddress}:8883: {e.Message}");
                    await Task.Delay(2000);
                }
            }
            if (mqtt != client)
                return;
            await client.SubscribeAsync(Topic + "commands");
            await client.SubscribeAsync(Topic + "devices");
            await client.SubscribeAsync(Topic + "upgrade/#");
            await Publish("version", new[] { (byte)Version }, true);
            await Publish("ip", Encoding.UTF8.GetBytes("127.0.0.1"), true);
            Advertise(true);
            lock (heard)
                heard.Clear();
            listening = new Timer(_ =>
            {
                try
                {
                    Listen();
                }
                catch (Exception e)
                {
                    Log($"MQTT gateway {Address} lost the broker: {e.Message}");
                }
            }, null, 0, 1000);
        }

        Task Publish(string topic, byte[] payload, bool retain = false)
        {
            Log($"MQTT gateway publishes {topic} {(topic.EndsWith("ip") ? Encoding.UTF8.GetString(payload) : Convert.ToHexString(payload))}");
            return mqtt?.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(Topic + topic).WithPayload(payload).WithRetainFlag(retain).Build()) ?? Task.CompletedTask;
        }

        // Hears its devices on the air and publishes each new state as status/{device}/adv.
        void Listen()
        {
            foreach (var d in plant["devices"] ?? new JArray())
            {
                SimulatedAir.Advertiser device;
                lock (SimulatedAir.Devices)
                    device = SimulatedAir.Devices.FirstOrDefault(x => string.Equals(x.Address, (string)d["Address"], StringComparison.OrdinalIgnoreCase) && x.ManufacturerData != null);
                var adv = device == null ? "" : Convert.ToHexString(device.ManufacturerData);
                string last;
                lock (heard)
                {
                    if (heard.TryGetValue((string)d["Handle"], out last) && last == adv)
                        continue;
                    heard[(string)d["Handle"]] = adv;
                }
                // silent devices are reported unreachable (0), and reachable (1) again when heard
                if (adv == "" || last == "")
                    Publish($"status/{d["Handle"]}/reachability", new[] { (byte)(adv == "" ? 0 : 1) }).Wait();
                if (adv != "")
                    Publish($"status/{d["Handle"]}/adv", device.ManufacturerData).Wait();
            }
        }

        async Task Received(string topic, byte[] payload)
        {
            if (Upgrade(topic, payload))
                return;
            if (topic.EndsWith("/devices"))
            {
                plant = JObject.Parse(Encoding.UTF8.GetString(payload));
                lock (heard)
                    heard.Clear();
                return;
            }
            Log($"MQTT gateway {Address} received commands {Convert.ToHexString(payload)}");
            for (var i = 0; i < payload.Length;)
            {
                var tag = payload[i++];
                var handle = tag <= 2 ? new Guid(payload.AsSpan(i, 16)).ToString() : null;
                i += tag <= 2 ? 16 : 0;
                var length = tag <= 2 ? 13 : tag == 3 ? 4 : 11;
                var data = payload.AsSpan(i, Math.Min(length, payload.Length - i)).ToArray();
                i += length;
                if (tag == 3)
                    await Task.Delay((data[0] << 24) | (data[1] << 16) | (data[2] << 8) | data[3]);
                else if (tag <= 2)
                    Relay(tag == 1, handle, data);
            }
        }

        // Signs the device or scenario input as the app's encoders do, with the key the gateway holds for it, and puts it on the air.
        void Relay(bool isDevice, string handle, byte[] data)
        {
            var keys = (plant["keys"] ?? new JArray()).ToArray();
            var device = isDevice ? (plant["devices"] ?? new JArray()).FirstOrDefault(d => (string)d["Handle"] == handle) : null;
            var key = isDevice ? keys.FirstOrDefault(k => (string)k["DeviceHandle"] == handle && (string)k["Type"] == "AES128/SLAVE") : keys.FirstOrDefault(k => (string)k["VirtualButtonHandle"] == handle);
            if (key == null || isDevice && device == null)
            {
                Log($"MQTT gateway {Address} holds no key for {handle}");
                return;
            }
            var counter = Config.Counter += Config.Counter % 256 == 255 ? 129 : 1;
            Save();
            var iv = new byte[13];
            iv[0] = 0x05;
            iv[1] = 0x61;
            if (isDevice)
                Convert.FromHexString(((string)device["Address"]).Replace(":", "")).AsSpan(2, 4).CopyTo(iv.AsSpan(2));
            BitConverter.GetBytes(counter).CopyTo(iv, 6);
            if (!isDevice)
                iv[9] = data[7];
            var input = data.Take(9).ToArray();
            iv.AsSpan(6, 4).CopyTo(input.AsSpan(4));
            var packet = input.Skip(4).Concat(Mac(Convert.FromBase64String((string)key["Secret"]), iv, input)).ToArray();
            SimulatedAir.Send(0x0561, packet);
        }

        static byte[] Mac(byte[] key, byte[] iv, byte[] aad)
        {
            var tag = new byte[4];
            using var ccm = new AesCcm(key);
            ccm.Encrypt(iv, new byte[0], new byte[0], tag, aad);
            return tag;
        }

        // GATT: the setup service with one characteristic per setting (e2..ee).
        public IList<BluetoothGattService> Services => services ??= Build();

        static IList<BluetoothGattService> Build()
        {
            var service = new BluetoothGattService(new UUID(Service));
            for (var i = 1; i <= 14; i++)
                service.AddCharacteristic(new BluetoothGattCharacteristic(new UUID(new Guid($"d973f2{0xe0 + i:x2}-b19e-11e2-9e96-0800200c9a66")), GattProperty.Read | GattProperty.Write, GattPermission.Read | GattPermission.Write));
            return new List<BluetoothGattService> { service };
        }

        static int Index(BluetoothGattCharacteristic c) => Convert.ToInt32(c.Uuid.ToString().Substring(6, 2), 16) - 0xe0;

        // Each write comes as 2 bytes of length and the value (payload, 4 counter bytes, 4 bytes of CCM tag) in chunks; once whole and signed with the right key it is taken (2), else refused (3).
        public GattStatus Write(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, byte[] value)
        {
            var id = Guid.Parse(characteristic.Uuid.ToString());
            var index = Index(characteristic);
            if (index == 0xe && value.Length == 1 && value[0] == 'r')
            {
                Task.Run(Reboot);
                return GattStatus.Success;
            }
            // a new connection writes afresh: what an aborted one left half written is dropped
            if (gatt != writer)
            {
                received.Clear();
                writer = gatt;
            }
            if (!received.TryGetValue(id, out var buffer))
                received[id] = buffer = new List<byte>();
            buffer.AddRange(value);
            status[id] = 1;
            if (buffer.Count < 2 || buffer.Count < 2 + ((buffer[0] << 8) | buffer[1]))
                return GattStatus.Success;
            var whole = buffer.Skip(2).Take((buffer[0] << 8) | buffer[1]).ToArray();
            buffer.Clear();
            var payload = whole.SkipLast(8).ToArray();
            var iv = new byte[13];
            iv[0] = 0x05;
            iv[1] = 0x61;
            Convert.FromHexString(Address.Replace(":", "")).AsSpan(3).CopyTo(iv.AsSpan(3));
            iv[2] = 4;
            whole.AsSpan(whole.Length - 8, 4).CopyTo(iv.AsSpan(6));
            var key = index == 0xc ? RootKey : Config.Key ?? RootKey;
            var signed = whole.Length >= 8 && Mac(key, iv, whole.SkipLast(4).ToArray()).SequenceEqual(whole.TakeLast(4));
            status[id] = (byte)(signed ? Accepted : Refused);
            if (signed)
                Take(index, payload);
            return GattStatus.Success;
        }

        void Take(int index, byte[] payload)
        {
            var text = Encoding.UTF8.GetString(payload);
            switch (index)
            {
                case 0x2:
                    ssid = text;
                    break;
                case 0x3:
                    password = text;
                    Join(ssid, password);
                    break;
                case 0x4: Config.CaCertificate = text; break;
                case 0x5: Config.ClientCrt = text; break;
                case 0x6: Config.ClientKey = text; break;
                case 0x7: Config.PlantHandle = text; break;
                case 0x8: Config.GatewayHandle = text; break;
                case 0x9: Config.ServerAddress = text; break;
                case 0xa: Config.ClientName = text; break;
                case 0xb: Config.ClientKeyIndex = payload[0]; break;
                case 0xc: Config.Key = payload; break;
                case 0xe:
                    if (text == "r")
                        Task.Run(Reboot);
                    break;
            }
            Save();
        }

        // Joining a network takes a moment; the SSID characteristic then says joined (8) or failed (9).
        void Join(string name, string secret)
        {
            var ssidId = new Guid("d973f2e2-b19e-11e2-9e96-0800200c9a66");
            status[ssidId] = 1;
            Task.Delay(1000).ContinueWith(_ =>
            {
                var ok = name != null && Wifi.TryGetValue(name, out var p) && p == secret;
                if (ok)
                    (Config.Ssid, Config.Password) = (name, secret);
                Save();
                status[ssidId] = (byte)(ok ? Joined : JoinFailed);
                Log($"BLE gateway {Address} {(ok ? "joined" : "failed to join")} Wi-Fi {name}");
            });
        }

        // Reads give the status of the last write on the characteristic, or the NUL-separated SSIDs around on ed.
        public GattStatus Read(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            var id = Guid.Parse(characteristic.Uuid.ToString());
            characteristic.SetValue(Index(characteristic) == 0xd
                ? Wifi.Keys.SelectMany(s => Encoding.UTF8.GetBytes(s).Append((byte)0)).ToArray()
                : new[] { status.GetValueOrDefault(id) });
            return GattStatus.Success;
        }

        public override ISimulatedGattServer Gatt => this;
    }
}
