// Stand-in for the Finder relays (13.72, 13.22, 13S2) and dimmers (15.71, 15.21, 15.21 LED) on the simulated air: they advertise their state and obey authenticated commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Threading;

namespace Android.Bluetooth
{
    // {"type", "address" (05:61:TT:xx:xx:xx), "name", "firmware", "keys" (base64 AES keys the device knows), "scenarios" ([{"key", "channel1", "channel2"}]),
    // "lastCommandCounter", relays: "functions" ([ch1, ch2] function codes), "channels" ([on, on]), "runSeconds"; dimmers: "brightness" (percent, 0 = off)}
    [Simulates("1372", "1322", "13S2", "1571", "1521", "1521LED")]
    public partial class SimulatedFinderDevice : SimulatedAir.Advertiser
    {
        static readonly Dictionary<string, byte> TypeCodes = new Dictionary<string, byte>
        {
            ["1372"] = 1, ["1571"] = 2, ["1322"] = 5, ["13S2"] = 6, ["1521"] = 7, ["1521LED"] = 8
        };

        // last counter accepted per key (scenario keys: per client serial, the counter's top byte)
        readonly Dictionary<(string, int), int> counters = new Dictionary<(string, int), int>();
        readonly bool[] pressed = new bool[3];
        readonly Timer[] timers = new Timer[3];
        int counter;
        int lastBrightness = 100;

        public int Firmware { get; set; } = 1;

        public string[] Keys { get; set; } = new string[0];

        public List<Dictionary<string, object>> Scenarios { get; set; } = new List<Dictionary<string, object>>();

        public int[] Functions { get; set; } = { 162, 162 };

        public bool[] Channels { get; set; } = new bool[2];

        public int Brightness { get; set; }

        // The counter of the last command the device took (from any phone), below which commands are replays.
        public int LastCommandCounter { get; set; }

        // Seconds a timer function or a shutter's travel lasts.
        public int RunSeconds { get; set; } = 60;

        bool IsDimmer => Type.StartsWith("15");

        [OnDeserialized]
        void Deserialized(StreamingContext context)
        {
            if (Brightness > 0)
                lastBrightness = Brightness;
            Advertise();
            SimulatedAir.Advertised += (sender, advertisement) => Hear(advertisement);
        }

        // data: type, address bytes 3..5, dimmer level and threshold, channel bits (0x01, 0x10), button bits, 16-bit counter, firmware
        void Advertise()
        {
            var address = Convert.FromHexString(Address.Replace(":", ""));
            byte channels = (byte)((Channels[0] ? 0x01 : 0) | (Channels[1] ? 0x10 : 0));
            byte buttons = (byte)((pressed[1] ? 0x01 : 0) | (pressed[2] ? 0x10 : 0));
            ManufacturerData = new byte[] { TypeCodes[Type], address[3], address[4], address[5], (byte)(IsDimmer ? Brightness : 0), 0,
                channels, buttons, (byte)(counter >> 8), (byte)counter, (byte)Firmware };
        }

        // A command: counter (4 bytes), value, 4-byte AES-CCM tag over the advertisement header, counter and value.
        void Hear(SimulatedAir.Advertisement advertisement)
        {
            var data = advertisement.Data;
            if (advertisement.ManufacturerId != 0x0561 || data.Length != 9)
                return;
            var address = Convert.FromHexString(Address.Replace(":", ""));
            lock (this)
            {
                foreach (var key in Keys)
                    if (Accept(key, new byte[] { 0x05, 0x61, address[2], address[3], address[4], address[5] }, data) is bool fresh)
                    {
                        if (fresh)
                            Command(data[4]);
                        return;
                    }
                foreach (var scenario in Scenarios)
                    if (Accept((string)scenario["key"], new byte[] { 0x05, 0x61, 0, 0, 0, 0 }, data) is bool fresh)
                    {
                        if (fresh)
                            Scenario(scenario);
                        return;
                    }
            }
        }

        // null: not this key's tag; false: a counter not above the last one accepted (a replay, ignored); true: a new command
        bool? Accept(string key, byte[] hwaddr, byte[] data)
        {
            var nonce = hwaddr.Concat(data.Take(4)).Concat(new byte[3]).ToArray();
            var aad = new byte[] { 0x0C, 0xFF, 0x61, 0x05 }.Concat(data.Take(5)).ToArray();
            var tag = new byte[4];
            using (var ccm = new AesCcm(Convert.FromBase64String(key)))
                ccm.Encrypt(nonce, Array.Empty<byte>(), Array.Empty<byte>(), tag, aad);
            if (!tag.SequenceEqual(data.Skip(5)))
                return null;
            int value = BitConverter.ToInt32(data, 0), client = (value >> 24) & 0xFF;
            if ((value & 0xFFFFFF) <= (counters.TryGetValue((key, client), out var last) ? last : LastCommandCounter))
                return false;
            counters[(key, client)] = value & 0xFFFFFF;
            return true;
        }

        void Command(byte value)
        {
            if (IsDimmer)
            {
                if ((value & 0x80) != 0)
                    SetBrightness(value & 0x7F);
                else if ((value & 1) != 0)
                    SetBrightness(Brightness > 0 ? 0 : lastBrightness);
            }
            else
            {
                int channel = (value & 4) != 0 ? 2 : 1;
                Button(channel, (value & 1) != 0);
            }
            Changed();
        }

        void SetBrightness(int percent)
        {
            Brightness = Math.Min(percent, 100);
            Channels[0] = Brightness > 0;
            if (Brightness > 0)
                lastBrightness = Brightness;
        }

        // Bistable functions toggle on a press; monostable (and two-way) follow the button; timers and shutters run
        // from a press until their time is up, and a release with no press before it stops them (tap to stop).
        void Button(int channel, bool isPress)
        {
            var function = Functions[0] == 177 || (Functions[0] >= 2 && Functions[0] <= 8) ? Functions[0] : Functions[channel - 1];
            bool wasPressed = pressed[channel];
            pressed[channel] = isPress;
            switch (function)
            {
                case 161:
                case 163:
                    Channels[channel - 1] = isPress;
                    break;
                case 177:
                    if (isPress)
                    {
                        bool moving = Channels[channel - 1];
                        Channels[0] = Channels[1] = false;
                        if (!moving)
                            Run(channel);
                    }
                    else if (!wasPressed)
                        Channels[0] = Channels[1] = false;
                    break;
                case 169:
                case 170:
                case int timer when timer >= 2 && timer <= 8:
                    if (isPress)
                        Run(channel);
                    else if (!wasPressed)
                        Channels[channel - 1] = false;
                    break;
                default:
                    if (isPress)
                        Channels[channel - 1] = !Channels[channel - 1];
                    break;
            }
        }

        void Run(int channel)
        {
            Channels[channel - 1] = true;
            timers[channel]?.Dispose();
            timers[channel] = new Timer(_ =>
            {
                lock (this)
                {
                    Channels[channel - 1] = false;
                    Changed();
                }
            }, null, RunSeconds * 1000, Timeout.Infinite);
        }

        // A scenario sets each channel: relays on (non-zero) or off, dimmers to the percentage.
        void Scenario(Dictionary<string, object> scenario)
        {
            int Level(string name) => scenario.TryGetValue(name, out var v) ? Convert.ToInt32(v) : 0;
            if (IsDimmer)
                SetBrightness(Level("channel1"));
            else
            {
                Channels[0] = Level("channel1") != 0;
                Channels[1] = Level("channel2") != 0;
            }
            Changed();
        }

        void Changed()
        {
            counter = (counter + 1) & 0xFFFF;
            Advertise();
        }
    }
}
