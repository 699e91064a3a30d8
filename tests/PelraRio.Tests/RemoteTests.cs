/*
 * Drives scripted phone runs against a local cloud started from the example seed and a simulated
 * set of BLE devices, then checks the printed screens and the advertisements the app sends.
 * StartCloud edits a copy of the seed before the server reads it. Run edits a copy of the device
 * list and passes its path to the phone through an environment variable. Screen cuts one screen
 * out of the run's output so each assertion looks only at what followed one command. TwoChannels
 * and Shutter are seed edits that reshape the relay and its remotes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PelraRio.Tests
{
    // Issue 6: the remotes grid, device control over BLE against the simulated relay and dimmer, room and remote settings.
    public class RemoteTests
    {
        // Signed in, on the home's grid; the app advertises once its awake round (6 s after resume) has gone out.
        const string Home = PhoneRun.SignIn + "item list 0\n";
        /// <summary>
        /// 6.5 s is longer than the 6 s awake delay, so the first advertisement asserted later is
        /// not sent before the app is ready.
        /// </summary>
        const string Awake = "wait 6500\n";
        /// <summary>
        /// Opens the first tile of the home grid, which in these seeds is the living room.
        /// </summary>
        const string LivingRoom = "item layoutContent 0\n";

        /// <summary>
        /// Resolved relative to the seed's folder, so the device list travels with the seed
        /// wherever the tests run.
        /// </summary>
        static string DevicesPath => Path.Combine(Path.GetDirectoryName(PhoneRun.SeedPath), "../Android/devices.example.json");

        /// <summary>
        /// Each call writes to a folder from PhoneRun.NewDataFolder(), so the seed and device files
        /// of one test never share a path.
        /// </summary>
        static string Temp(JToken json)
        {
            var path = Path.Combine(PhoneRun.NewDataFolder(), "file.json");
            File.WriteAllText(path, json.ToString());
            return path;
        }

        /// <summary>
        /// The optional change edits the parsed seed before it is written, so the server only ever
        /// loads the edited copy. Port 0 lets the OS pick a free port, and callers reach the server
        /// through cloud.Url.
        /// </summary>
        static Task<Cloud.Server> StartCloud(Action<JObject> change = null)
        {
            var seed = JObject.Parse(File.ReadAllText(PhoneRun.SeedPath));
            change?.Invoke(seed);
            return Cloud.Server.StartAsync("http://127.0.0.1:0", Temp(seed));
        }

        /// <summary>
        /// The devices callback edits a fresh copy of the device list on every call. Passing the
        /// same data folder to two calls lets the second phone run keep what the first one stored,
        /// which the counter test relies on.
        /// </summary>
        static string Run(Cloud.Server cloud, string script, Action<JArray> devices = null, string data = null)
        {
            var list = JArray.Parse(File.ReadAllText(DevicesPath));
            devices?.Invoke(list);
            return PhoneRun.Run(script, cloud.Url, data, new Dictionary<string, string> { ["YESLY_DEVICES"] = Temp(list) });
        }

        // The screen printed after a command's last (or n-th) run.
        static string Screen(string output, string command, int n = -1)
        {
            var parts = output.Split("> " + command + "\n");
            // Each marker "> command\n" is command.Length + 3 characters long. With n < 0 the
            // start is just past the last marker. Otherwise the first n + 1 parts are summed, each
            // with its marker, to land after the zero-based n-th marker. For "> x\nS1\n> x\nS2\n"
            // and n = 0, the parts are "", "S1\n" and "S2\n", so start = 0 + 4 = 4.
            var start = parts.Length < 2 ? -1 : n < 0 ? output.Length - parts[^1].Length : parts.Take(n + 1).Sum(p => p.Length + command.Length + 3);
            Assert.True(start >= 0, "no command " + command);
            // The screen ends where the next command's prompt begins. If no prompt follows, it
            // runs to the end of the output.
            var end = output.IndexOf("\n> ", start + 2, StringComparison.Ordinal);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        /// <summary>
        /// First throws when no remote of the first plant has that Name1, so a renamed seed fails
        /// here rather than in a later assertion.
        /// </summary>
        static JObject Remote(JObject seed, string name) => seed.SelectTokens("$.plants[0].homeSettings.remotes[*]").Cast<JObject>().First(r => (string)r["Name1"] == name);

        static JObject Relay(JObject seed) => (JObject)seed.SelectToken("$.plants[0].data.devices[0]");

        /// <summary>
        /// Replaces the relay's Configuration string wholesale, so every channel field must be
        /// given, not only the one a test cares about.
        /// </summary>
        static void Relay(JObject seed, string configuration) => Relay(seed)["Configuration"] = configuration;

        // The relay's channel 1 on a 1-minute timer (a channel-1 function): one two-channel remote "Ceiling" / "Worktop" in the living room.
        static void TwoChannels(JObject seed)
        {
            // Starts from the shutter layout so the two-channel remote and the removed "Worktop"
            // remote come along. Only the relay's configuration and the second button are then
            // changed.
            Shutter(seed);
            Relay(seed)["Configuration"] = "{\"Ch1Name\":\"Ceiling\",\"Ch1Function\":2,\"Ch1T1\":1,\"Ch1T2\":1,\"Ch1R\":0,\"Ch2Name\":\"Worktop\",\"Ch2Function\":162,\"Ch2T1\":1,\"Ch2T2\":1,\"Ch2R\":0}";
            // The channel count of 2 set by Shutter stays, but one button makes the tile a single
            // two-part button.
            Remote(seed, "Ceiling")["ButtonsCount"] = 1;
            Remote(seed, "Ceiling")["Name2"] = "Worktop";
        }

        // The relay as a shutter (channel 1 up, channel 2 down): one two-channel remote "Ceiling" / "Blind down" in the living room.
        static void Shutter(JObject seed)
        {
            Relay(seed)["Configuration"] = "{\"Ch1Name\":\"Blind\",\"Ch1Function\":177,\"Ch1T1\":1,\"Ch1T2\":1,\"Ch1R\":0,\"Ch2Name\":\"\",\"Ch2Function\":177,\"Ch2T1\":1,\"Ch2T2\":1,\"Ch2R\":0}";
            var ceiling = Remote(seed, "Ceiling");
            // Two channels and two buttons make "Ceiling" one tile with an up half and a down
            // half.
            ceiling["ChannelsCount"] = ceiling["ButtonsCount"] = 2;
            ceiling["Name2"] = "Blind down";
            ceiling["Icon2"] = "device_spotlight";
            // The separate "Worktop" remote goes away, together with the room link that refers to
            // that handle.
            Remote(seed, "Worktop").Remove();
            // Single throws unless exactly one room link carries that handle, so seed drift shows
            // up here.
            seed.SelectTokens("$.plants[0].homeSettings.roomRemotes[?(@.RemoteHandle == '3bcab564-701f-40a1-903e-465d939798cf')]").Single().Remove();
        }

        [Fact]
        public async Task RemotesGridShowsRoomsLooseRemotesAndScenariosWithEachDeviceStateOrOutOfRange()
        {
            // The first room link is dropped from the seed, which leaves "Ceiling" outside any
            // room, so it shows as a loose tile on the grid.
            await using var cloud = await StartCloud(s => s.SelectToken("$.plants[0].homeSettings.roomRemotes").First.Remove());
            // only the dimmer is on the air: the relay is silent
            var output = Run(cloud, Home + "wait 1500\n" + LivingRoom + "wait 1000\nback", d => d[0].Remove());
            // The wait after the grid opens gives the scan time to hear the dimmer before the
            // tiles are read.
            var home = Screen(output, "wait 1500");
            Assert.Contains("[0] title1=\"Living room\" text1=\"1 devices, 0 scenarios\"", home);
            Assert.Contains("[1] title1=\"Kitchen\" text1=\"1 devices, 0 scenarios\"", home);
            // The relay was removed from the simulated devices, so its remote is never heard and
            // reads "Out of range".
            Assert.Contains("[2] title1=\"Ceiling\" text1=\"Out of range\"", home);
            Assert.Contains("[3] title1=\"Evening\" text1=\"Tap to enter\"", home);
            var room = Screen(output, "wait 1000");
            Assert.Contains("header_text1 TextView \"Living room\"", room);
            Assert.Contains("[0] title1=\"Sofa light\" text1=\"0\"", room);
            // Back returns to the grid, whose first tile is again the living room.
            Assert.Contains("[0] title1=\"Living room\"", Screen(output, "back"));
            Assert.DoesNotContain("CRASH", output);
        }

        [Fact]
        public async Task TappingARelayChannelSendsTheNextCounterAndTheTileFollowsTheRelay()
        {
            await using var cloud = await StartCloud();
            // The same data folder is given to both runs below, so the counter state the first run
            // leaves is read by the second.
            var data = PhoneRun.NewDataFolder();
            var output = Run(cloud, Home + Awake + LivingRoom + "item layoutContent 0\nwait 1500", data: data);
            // press then release of channel 1 (value 3, 2), counters 0x81, 0x82 with the slave key's tag
            Assert.Matches("BLE advertisement 0561 8100000003[0-9A-F]{8}\nBLE advertisement 0561 8200000002[0-9A-F]{8}\n", output);
            // The last "wait 1500" screen is checked because the tile only shows "On" after the
            // relay's new state is heard.
            Assert.Contains("[0] title1=\"Ceiling\" text1=\"On\"", Screen(output, "wait 1500"));

            // the next run of the same phone goes on from the counter KeyStore kept; the relay switches back
            output = Run(cloud, Awake + LivingRoom + "item layoutContent 0\nwait 1500", d => d[0]["channels"] = new JArray(true, false), data);
            // The first run used counters 0x81 and 0x82, so this press carries 0x83. A counter
            // starting over at 0x81 would mean the stored state was lost between runs.
            Assert.Contains("BLE advertisement 0561 8300000003", output);
            Assert.Contains("[0] title1=\"Ceiling\" text1=\"Off\"", Screen(output, "wait 1500"));
        }

        [Fact]
        public async Task TwoChannelAndShutterTilesDriveTheRelay()
        {
            // a channel-1 timer: either half of the two-channel tile presses channel 1
            await using var cloud = await StartCloud(TwoChannels);
            // bg2 taps the second half of the tile. Setting the simulated relay's functions to
            // match the seed keeps the device and the configuration in agreement.
            var output = Run(cloud, Home + Awake + LivingRoom + "item layoutContent 0 bg2\nwait 1500", d => d[0]["functions"] = new JArray(2, 162));
            Assert.Matches("BLE advertisement 0561 8100000003[0-9A-F]{8}\nBLE advertisement 0561 8200000002", output);
            // Only channel 1 switched, so the second half keeps reading "Off".
            Assert.Contains("[0] title1=\"Ceiling\" title2=\"Worktop\" text1=\"On\" text2=\"Off\"", Screen(output, "wait 1500"));

            await using var shutterCloud = await StartCloud(Shutter);
            // The up half is tapped twice. The first tap starts the shutter and the second arrives
            // while it is still moving.
            output = Run(shutterCloud, Home + Awake + LivingRoom + "item layoutContent 0 bg1\nwait 1500\nitem layoutContent 0 bg1\nwait 1500",
                d => d[0]["functions"] = new JArray(177, 177));
            Assert.Matches("BLE advertisement 0561 8100000003[0-9A-F]{8}\nBLE advertisement 0561 8200000002", output);
            // n = 0 takes the screen after the first wait, while the shutter is still moving up.
            Assert.Contains("[0] title1=\"Ceiling\" text=\"Opening\"", Screen(output, "wait 1500", 0));
            // a press on the running direction stops the shutter
            Assert.Matches("BLE advertisement 0561 8300000003[0-9A-F]{8}\nBLE advertisement 0561 8400000002", output);
            // The last screen is read after the second tap's pair of advertisements, 0x83 and
            // 0x84.
            Assert.Contains("[0] title1=\"Ceiling\" text1=\"Busy\" text2=\"Off\"\n", Screen(output, "wait 1500"));
        }

        [Fact]
        public async Task BluetoothSwitchedOffAndOnAgainScansAgainAndLeavingWithItOffGoesOn()
        {
            await using var cloud = await StartCloud();
            // Turning the radio off and on before entering the room checks that scanning restarts.
            // Turning it off again before leaving checks that leaving does not fail on a scan that
            // is already stopped.
            var output = Run(cloud, Home + Awake + "bluetooth off\nbluetooth on\n" + LivingRoom + "item layoutContent 0\nwait 1500\nbluetooth off\nleave\nreturn");
            // the relay's new state is heard: the scan has started again
            Assert.Contains("[0] title1=\"Ceiling\" text1=\"On\"", Screen(output, "wait 1500"));
            // leaving with the radio off stops no scan; back in the app, it asks for Bluetooth
            Assert.Contains("== AuthorizationActivity", Screen(output, "return"));
            // A crash would not fail any screen assertion by itself, so it is checked separately.
            Assert.DoesNotContain("CRASH", output);
        }

        [Fact]
        public async Task DimmerTapSwitchesItAndTheSliderSendsTheBrightness()
        {
            await using var cloud = await StartCloud();
            // A long press opens the dimmer's slider, and seek sets it to 40 %. Back then returns
            // to the room to check that the tile keeps the new level.
            var output = Run(cloud, Home + Awake + LivingRoom + "item layoutContent 1\nwait 1500\nlongitem layoutContent 1\nseek progress_vertical 40\nwait 1000\nback\nwait 1000");
            Assert.Matches("BLE advertisement 0561 8100000003[0-9A-F]{8}\nBLE advertisement 0561 8200000002", output);
            Assert.Contains("[1] title1=\"Sofa light\" text1=\"100\"", Screen(output, "wait 1500"));
            // After the tap's 0x81 and 0x82, the slider sends counter 0x83. 40 is 0x28, so 0x80 |
            // 0x28 gives the A8 value byte.
            var slider = Screen(output, "seek progress_vertical 40");
            // brightness goes out as 0x80 | percent
            Assert.Matches("BLE advertisement 0561 83000000A8[0-9A-F]{8}\n", slider);
            Assert.Contains("header_text2 TextView \"40 %\"", slider);
            Assert.Contains("[1] title1=\"Sofa light\" text1=\"40\"", Screen(output, "wait 1000"));
        }

        [Fact]
        public async Task ScenarioTileRunsTheScenarioOnItsDevices()
        {
            await using var cloud = await StartCloud();
            // The third grid item is tapped before any room is opened. The room's tiles are then
            // read to see what the run changed on the devices.
            var output = Run(cloud, Home + Awake + "item layoutContent 2\nwait 1000\n" + LivingRoom + "wait 1000");
            // the virtual button's counter with the client serial in the top byte, value 0
            Assert.Matches("> item layoutContent 2\nBLE advertisement 0561 8100000000[0-9A-F]{8}\n", output);
            // The last "wait 1000" comes after entering the room, so both device tiles are shown
            // with their new state.
            var room = Screen(output, "wait 1000");
            Assert.Contains("[0] title1=\"Ceiling\" text1=\"On\"", room);
            Assert.Contains("[1] title1=\"Sofa light\" text1=\"60\"", room);
        }

        [Fact]
        public async Task RoomDetailsAddsARemoteToTheRoomAndRemovesOne()
        {
            await using var cloud = await StartCloud();
            // "item list 0" is run three times. The third run (n = 2) re-opens the add-remote list
            // after "Worktop" was added, so no device is left to offer.
            var output = Run(cloud, Home + "tap toolbar_action_settings\nitem list 1\nitem list 0\nitem list 1\ntap fabButton\nitem list 0\nback\nitem list 0\nitem list 3\ndialog 0");
            Assert.Contains("== AddRemoteActivity", output);
            Assert.Contains("[0] title=\"Worktop\"", Screen(output, "tap fabButton"));
            Assert.Contains("All devices are already in a room.", Screen(output, "item list 0", 2));
            var details = Screen(output, "back");
            Assert.Contains("== RoomDetailsActivity", details);
            Assert.Contains("list_item_title=\"Worktop\"", details);
            // The fourth entry of the room details list is the one whose removal is confirmed by
            // "dialog 0".
            Assert.Contains("Remove this device from Living room?", Screen(output, "item list 3"));
            var removed = Screen(output, "dialog 0");
            // After the removal only the two remaining remotes are listed, in that order.
            Assert.Contains("[0] list_item_title=\"Worktop\"\n    [1] list_item_title=\"Sofa light\"\n", removed);
            Assert.DoesNotContain("Ceiling", removed);
            // the home's settings in the cloud: the living room now holds the worktop and the sofa light
            var living = cloud.State.Plants[0].Users[0].HomeSettings.SelectTokens("$..RemoteHandle").Where(t => (string)t.Parent.Parent["RoomHandle"] == "a1481f22-a759-4c26-8cca-3ab1073d5d4a").Select(t => (string)t).OrderBy(h => h);
            Assert.Equal(new[] { "3bcab564-701f-40a1-903e-465d939798cf", "b6f96c3b-11a7-455e-b8b5-49c9101af10b" }, living);
        }

        [Fact]
        public async Task RemoteCustomizationRenamesAndReiconsBothChannels()
        {
            await using var cloud = await StartCloud(TwoChannels);
            // Channel 2 is renamed through its own edit button and confirmed from the toolbar. The
            // first icon in the picker is then chosen for channel 1.
            var output = Run(cloud, Home + "tap toolbar_action_settings\nitem list 2\nitem list 2\nitem list 0\ntap edit_name_2_button\ntype remoteName Spots\ntap toolbar_action_settings\ntap edit_icon_1_button\nitem imageRecyclerView 0");
            // n = 0 reads the settings list before any edit, where a two-channel remote shows both
            // names joined by " / ".
            Assert.Contains("[2] title=\"Ceiling / Worktop\"", Screen(output, "item list 2", 0));
            Assert.Contains("toolbar_text TextView \"Name of channel 2\"", Screen(output, "tap edit_name_2_button"));
            var edit = Screen(output, "item imageRecyclerView 0");
            Assert.Contains("== RemoteEditActivity", edit);
            Assert.Contains("action_value TextView \"Spots\"", edit);
            Assert.Contains("icon ImageView image=device_light_bulb_small", edit);
            // The remote is found by its unchanged Name1, and Parent.Parent climbs from the value
            // to its object.
            var remote = cloud.State.Plants[0].Users[0].HomeSettings.SelectTokens("$..Name1").First(t => (string)t == "Ceiling").Parent.Parent;
            Assert.Equal("Spots", (string)remote["Name2"]);
            // The stored icon has no "_small" suffix, while the edit screen shows the small
            // variant of the same image.
            Assert.Equal("device_light_bulb", (string)remote["Icon1"]);
        }

        [Fact]
        public async Task GatewayIconOpensTheStatusDetails()
        {
            await using var cloud = await StartCloud();
            var output = Run(cloud, Home + "tap toolbar_action_gateway\nmenu home");
            // The new activity's toolbar title is checked, and the home menu returns to
            // MainActivity.
            Assert.Contains("== StatusDetailsActivity\n  toolbar Toolbar \"\"\n  toolbar_text TextView \"Status\"", Screen(output, "tap toolbar_action_gateway"));
            Assert.Contains("== MainActivity", Screen(output, "menu home"));
        }

        [Fact]
        public async Task TapToStopFunctionsHoldOnALongPressAndStopOnTheNextTap()
        {
            // channel 1 monostable: a long press sends the press alone and the relay holds; a tap then presses and releases it
            await using var cloud = await StartCloud(s => Relay(s, "{\"Ch1Name\":\"Ceiling\",\"Ch1Function\":161,\"Ch1T1\":1,\"Ch1T2\":1,\"Ch1R\":0,\"Ch2Name\":\"Worktop\",\"Ch2Function\":162,\"Ch2T1\":1,\"Ch2T2\":1,\"Ch2R\":0}"));
            // The long-pressed tile is followed by a 4 s wait after the tap, long enough for the
            // relay to settle to "Off".
            var output = Run(cloud, Home + Awake + LivingRoom + "longitem layoutContent 0\nwait 1500\nitem layoutContent 0\nwait 4000", d => d[0]["functions"] = new JArray(161, 162));
            // The "==" right after one advertisement shows that the screen was printed with no
            // release sent.
            Assert.Matches("> longitem layoutContent 0\nBLE advertisement 0561 8100000003[0-9A-F]{8}\n==", output);
            Assert.Contains("[0] title1=\"Ceiling\" text1=\"Tap to stop\"", Screen(output, "wait 1500"));
            // The stopping tap sends a full press and release, continuing the counters at 0x82 and
            // 0x83.
            Assert.Matches("> item layoutContent 0\nBLE advertisement 0561 8200000003[0-9A-F]{8}\nBLE advertisement 0561 8300000002[0-9A-F]{8}\n==", output);
            Assert.Contains("[0] title1=\"Ceiling\" text1=\"Off\"", Screen(output, "wait 4000"));
        }
    }
}
