using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PelraRio.Tests
{
    // Gateways: scan, GATT setup, settings, and control over MQTT through the cloud's broker (port 8883, one test at a time).
    public class GatewayTests
    {
        // The port is the code's own (8883): each test run takes a loopback address of its own for the cloud's broker.
        static readonly string Broker = $"127.0.{Environment.ProcessId % 250 + 1}.{Environment.ProcessId / 250 % 250 + 1}";

        static GatewayTests() => Environment.SetEnvironmentVariable("YESLY_MQTT_BASE", Broker);

        const string ToGateways = "item list 0\nwait 1000\ntap toolbar_action_settings\nitem list 4\n";

        // From the gateways list through every setup step to the main screen.
        const string Setup = ToGateways + "tap fabGateway\nwait 1500\ntap ButtonSetup\nwait 2000\ntype gateway_user_defined_name Hall gateway\ntap button_continue\n"
            + "type wifi_password_input_include secret123\ntap button_continue\nwait 9000\ntap button_continue\ntap button_continue\nwait 2000\n";

        // A phone near a gateway (Wi-Fi networks HomeNet and Neighbour around it), another system's MQTT broker on the network, and the seed's relay and dimmer.
        static Dictionary<string, string> Near()
        {
            // This is the same example file FirmwareTests uses. A copy with the gateway and broker
            // added goes to a new data folder, so the example stays unchanged.
            var devices = JArray.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(PhoneRun.SeedPath), "../Android/devices.example.json")));
            // The gateway joins a listed network only with its matching password; Neighbour with
            // "wrong" leads to the error screen.
            devices.Add(JObject.Parse(@"{""type"": ""gateway"", ""address"": ""D0:5F:00:00:00:0A"", ""name"": ""Yesly Gateway"", ""wifi"": {""HomeNet"": ""secret123"", ""Neighbour"": ""n3ighbour""}}"));
            // The other system's broker, which the app must leave alone in favour of the cloud's.
            devices.Add(JObject.Parse(@"{""type"": ""service"", ""name"": ""Mosquitto"", ""serviceType"": ""_mqtts._tcp""}"));
            var path = Path.Combine(PhoneRun.NewDataFolder(), "devices.json");
            File.WriteAllText(path, devices.ToString());
            // Setup picks no network, so the gateway gets the phone's own, HomeNet.
            return new Dictionary<string, string> { ["YESLY_DEVICES"] = path, ["YESLY_MQTT_BASE"] = Broker, ["YESLY_WIFI_SSID"] = "HomeNet" };
        }

        [Fact]
        public async Task TheGatewaysListIsEmptyUntilTheScanFindsAGatewayToSetUp()
        {
            await using var cloud = await Cloud.Server.StartAsync("http://127.0.0.1:0", PhoneRun.SeedPath);
            // Setup is cut at its first typing step, so the run ends on the name step.
            var output = PhoneRun.Run(PhoneRun.SignIn + "wait 1500\n" + Setup.Substring(0, Setup.IndexOf("type ")), cloud.Url, null, Near());
            Assert.Contains("== GatewaysListActivity", output);
            Assert.Contains("title TextView \"No gateways\"", output);
            Assert.Contains("> tap fabGateway\n== GatewayScanActivity", output);
            Assert.Contains("[0] name=\"Yesly Gateway\" button_setup=\"Set up\"", output);
            // connected, the Wi-Fi list read: the name step, whose Continue waits for a name
            Assert.Contains("gateway_user_defined_name TextInputLayout \"\"", output);
            Assert.Contains("button_continue Button \"Continue\" disabled", output);
            Assert.DoesNotContain("CRASH", output);
        }

        [Fact]
        public async Task SetupJoinsTheWifiRegistersConfiguresRebootsAndAssignsTheDevices()
        {
            await using var cloud = await Cloud.Server.StartAsync("http://127.0.0.1:0", PhoneRun.SeedPath);
            // The first Replace adds a detour through Neighbour with a wrong password before
            // choosing HomeNet. The second still finds its text after that and adds Back and
            // Continue while the configuration is sent.
            var output = PhoneRun.Run(PhoneRun.SignIn + "wait 1500\n" + Setup.Replace("type wifi_password_input_include", "tap select_from_list_button\nitem list_wifi_ssids 1\n"
                + "type wifi_password_input_include wrong\ntap button_continue\ntap button_back\ntap select_from_list_button\nitem list_wifi_ssids 0\ntype wifi_password_input_include")
                .Replace("secret123\ntap button_continue\n", "secret123\ntap button_continue\ntap button_back\ntap button_continue\n"), cloud.Url, null, Near());
            Assert.Contains("[1] textview_title=\"Neighbour\"", output);
            // a wrong password: the Wi-Fi error screen, and Back returns to the Wi-Fi step
            Assert.Contains("Text TextView \"Cannot join Neighbour\"", output);
            Assert.Contains("> tap button_back\n== GatewaySetupActivity", output);
            // Back while the configuration is sent returns to the Wi-Fi step too; Continue sends it again
            Assert.Matches("perc2 TextView \"[0-9]+%\"\n(  .*\n)*> tap button_back\n== GatewaySetupActivity\n(  .*\n)*  wifi_password_input_include ", output);
            Assert.Contains("BLE gateway D0:5F:00:00:00:0A joined Wi-Fi HomeNet", output);
            // configured (certificates, handles, server, client name): after its reboot it reaches the broker
            Assert.Contains("BLE gateway D0:5F:00:00:00:0A reboots", output);
            Assert.Contains("MQTT gateway publishes ip ", output);
            Assert.Contains("perc3 TextView \"OK\"", output);
            Assert.Contains("[3] Title=\"Ceiling\"", output);
            Assert.Contains("MQTT gateway publishes status/0bc718bd-20ea-4685-aaec-19cb8ad6df34/adv 0172000100000000000003", output);
            Assert.DoesNotContain("CRASH", output);

            var gateway = Assert.Single(cloud.State.Gateways);
            // Index 1 goes to the first gateway set up. In the last test a gateway already holds
            // it, and setup fails with no key left.
            Assert.Equal(1, gateway.ClientKeyIndex);
            var plant = cloud.State.Plants[0];
            // Setup assigns every non-gateway device of the home to the new gateway.
            Assert.All(plant.Data["devices"].Where(d => (string)d["Tag"] != "GATEWAY"), d => Assert.Equal(gateway.Handle, (string)d["GatewayHandle"]));
            Assert.Contains(plant.Data["devices"], d => (string)d["Tag"] == "GATEWAY" && (string)d["Name"] == "Hall gateway");
        }

        // A phone signed in whose gateway is set up, its data folder and settings.
        internal static (string data, Dictionary<string, string> near) SetUp(Cloud.Server cloud)
        {
            // Each call writes its own devices file and data folder, so tests share no phone
            // state.
            var near = Near();
            var data = PhoneRun.NewDataFolder();
            // The whole Setup, checked only as far as the gateway reaching the broker.
            var output = PhoneRun.Run(PhoneRun.SignIn + "wait 1500\n" + Setup, cloud.Url, data, near);
            Assert.Contains("MQTT gateway publishes ip ", output);
            return (data, near);
        }

        [Fact]
        public async Task GatewaySettingsRenameManageDevicesShowDetailsChangeWifiAndDelete()
        {
            await using var cloud = await Cloud.Server.StartAsync("http://127.0.0.1:0", PhoneRun.SeedPath);
            var (data, near) = SetUp(cloud);
            var plant = cloud.State.Plants[0];
            var gateway = Assert.Single(cloud.State.Gateways);
            var output = PhoneRun.Run("wait 1000\n" + ToGateways + "item vListGateways 0 button_edit\n"
                + "item list 0\ntype gateway_name_input Garage gateway\ntap toolbar_action_settings\n"
                + "item list 1\nitem List 2\nback\n", cloud.Url, data, near);
            // Three devices at first; after one is taken off in the manage list, two remain
            // assigned.
            Assert.Contains("header_text2 TextView \"3 devices\"", output);
            Assert.Contains("header_text1 TextView \"Garage gateway\"", output);
            Assert.Contains("header_text2 TextView \"2 devices assigned\"", output);
            Assert.Contains("header_text2 TextView \"2 devices\"", output);
            Assert.Contains(plant.Data["devices"], d => (string)d["Tag"] == "GATEWAY" && (string)d["Name"] == "Garage gateway");
            // The dimmer's GatewayHandle may be missing or JSON null; both mean unassigned.
            Assert.Contains(plant.Data["devices"], d => (string)d["Name"] == "Dimmer 15.71" && d["GatewayHandle"]?.Type is null or Newtonsoft.Json.Linq.JTokenType.Null);

            // details: the gateway is heard, so its Wi-Fi can be changed; then it is removed
            output = PhoneRun.Run("wait 1000\n" + ToGateways + "item vListGateways 0 button_edit\nitem list 2\nwait 1000\ntap button_wifi\nwait 1000\n"
                + "tap select_from_list_button\nitem list_wifi_ssids 1\ntype wifi_password_input_include n3ighbour\ntap button_continue\nwait 5000\ntap button_continue\n"
                + "back\nitem list 4\ndialog 0", cloud.Url, data, near);
            Assert.Contains("== GatewayDetailsActivity", output);
            Assert.Contains("BLE gateway D0:5F:00:00:00:0A joined Wi-Fi Neighbour", output);
            Assert.Contains("perc3 TextView \"OK\"", output);
            Assert.Contains("buttons: [0] Delete [1] Cancel", output);
            Assert.Contains("> dialog 0\n== GatewaysListActivity", output);
            Assert.DoesNotContain("CRASH", output);
            // Deleting removes the gateway's own device entry and every assignment to it.
            Assert.DoesNotContain(plant.Data["devices"], d => (string)d["Tag"] == "GATEWAY" || (string)d["GatewayHandle"] == gateway.Handle);
        }

        [Fact]
        public async Task WithTheGatewayOnlineRelayDimmerAndScenarioGoOutAsMqttCommandsAndTilesFollowItsStatus()
        {
            await using var cloud = await Cloud.Server.StartAsync("http://127.0.0.1:0", PhoneRun.SeedPath);
            var (data, near) = SetUp(cloud);
            // The first wait gives the phone time to reach the gateway through the broker before
            // any tap.
            var output = PhoneRun.Run("wait 3000\nitem layoutContent 0\nitem layoutContent 0\nwait 2500\nlongitem layoutContent 1\nseek progress_vertical 40\nwait 2500\n"
                + "back\nback\nitem layoutContent 2\nwait 2500", cloud.Url, data, near);
            // the gateway is reached through the cloud's broker (its CA certificate read from PEM text with its final newline; the other broker on the network left alone): remote
            Assert.Contains("toolbar_action_gateway ImageButton image=ic_gateway_both", output);
            // a relay tap: press, sleep, release, on/off activity mask; the gateway signs it with its key and puts it on the air
            Assert.Matches("> item layoutContent 0\nMQTT gateway D0:5F:00:00:00:0A received commands 01BD18C70BEA208546AAEC19CB8AD6DF340CFF61050000000003000000000300000064"
                + "01BD18C70BEA208546AAEC19CB8AD6DF340CFF610500000000020000000004000000000000110000000+\nBLE advertisement 0561 [0-9A-F]{8}03[0-9A-F]{8}\n", output);
            Assert.Contains("MQTT gateway publishes status/0bc718bd-20ea-4685-aaec-19cb8ad6df34/adv 01720001000001", output);
            Assert.Contains("[0] title1=\"Ceiling\" text1=\"On\"", output);
            // the dimmer's slider: 0x80 | 40 with the brightness mask; it reports 40 %
            Assert.Contains("CFF610500000000A8000000000400000000FF000000000000", output);
            Assert.Contains("status/dd080739-780a-4703-8150-cd837963dde5/adv 0271000128", output);
            Assert.Contains("[1] title1=\"Sofa light\" text1=\"40\"", output);
            // the scenario: its virtual button with the client serial; relay and dimmer both take it
            Assert.Contains("received commands 028CD9485D29A7B74DA0D6B3CA7D293E6E0CFF6105000000000000000000", output);
            Assert.Contains("status/dd080739-780a-4703-8150-cd837963dde5/adv 027100013C", output);
            Assert.DoesNotContain("CRASH", output);
        }

        [Fact]
        public async Task WithNoClientKeyLeftTheSetupShowsTheServerErrorAndBackReturnsToTheWifiStep()
        {
            await using var cloud = await Cloud.Server.StartAsync("http://127.0.0.1:0", PhoneRun.SeedPath);
            // This gateway holds ClientKeyIndex 1 in the same home before setup starts; its
            // address differs from the gateway being set up.
            cloud.State.Gateways.Add(new Cloud.Gateway { PlantHandle = cloud.State.Plants[0].Handle, Address = "05:61:04:00:00:0B", ClientKeyIndex = 1 });
            // Setup stops before its long wait, so the run ends on the error shown after the
            // configuration step.
            var output = PhoneRun.Run(PhoneRun.SignIn + "wait 1500\n" + Setup.Substring(0, Setup.IndexOf("wait 9000")) + "wait 1000\ntap button_back", cloud.Url, null, Near());
            Assert.Contains("BLE gateway D0:5F:00:00:00:0A joined Wi-Fi HomeNet", output);
            Assert.Contains("Text TextView \"Cloud not reachable\"", output);
            Assert.Contains("> tap button_back\n== GatewaySetupActivity", output);
            // The gateway is never told to reboot.
            Assert.DoesNotContain("reboots", output);
            // Only the pre-added gateway remains: the failed setup registers nothing.
            Assert.Single(cloud.State.Gateways);
        }
    }
}
