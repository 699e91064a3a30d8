using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace PelraRio.Tests
{
    public class FirmwareTests
    {
        // The seed's relay (firmware 3, the cloud holds 4) and dimmer (firmware 2, the cloud's newest) on the air.
        static readonly Dictionary<string, string> Devices = new Dictionary<string, string>
        {
            ["YESLY_DEVICES"] = Path.GetFullPath(Path.Combine(PhoneRun.SeedPath, "../../Android/devices.example.json"))
        };

        // Signing in may still be under way when the phone next looks (certificates are made on the way).
        const string SignedIn = "wait 2000\n";

        // From the home's settings: Devices, then a remote's settings (1 the dimmer, 2 the relay), then Firmware update.
        static string OpenUpdate(int remote) => $"tap toolbar_action_settings\nitem list 2\nitem list {remote}\nitem list 1\nwait 1500\n";

        [Fact]
        public async Task DeviceTakesTheNewerFirmwareOverGattAndAdvertisesItsNewVersion()
        {
            await using var cloud = await Cloud.Server.StartAsync("http://127.0.0.1:0", PhoneRun.SeedPath);
            // OpenUpdate(2) is the relay. btn_blue is tapped twice; the screen goes through
            // Download complete and Restarting before it reports Version 4.
            var output = PhoneRun.Run(PhoneRun.SignIn + SignedIn + "item list 0\n" + OpenUpdate(2) + "tap button_check\ntap btn_blue\ntap btn_blue\nwait 3000", cloud.Url, settings: Devices);
            // before Check the screen shows the version the device's scans bring
            Assert.Contains("title TextView \"\" invisible\n  version_number TextView \"Version 3\"", output);
            Assert.Contains("title TextView \"A new version is available\"\n  version_name TextView \"Newer version\"\n  version_number TextView \"4\"", output);
            Assert.Contains("title TextView \"Download complete\"", output);
            Assert.Contains("title TextView \"Restarting\"", output);
            Assert.Contains("title TextView \"The device is up to date\"\n  version_number TextView \"Version 4\"", output);
            Assert.DoesNotContain("CRASH", output);
        }

        [Fact]
        public async Task CheckFindsNothingNewerOrNoCloud()
        {
            // One data folder serves all three runs. The first only signs in and opens the home;
            // the later runs start there, which is why OpenUpdate begins at the home's toolbar.
            var data = PhoneRun.NewDataFolder();
            string output;
            await using (var cloud = await Cloud.Server.StartAsync("http://127.0.0.1:0", PhoneRun.SeedPath))
            {
                PhoneRun.Run(PhoneRun.SignIn + SignedIn + "item list 0", cloud.Url, data);

                // the dimmer already runs the newest image the cloud holds; left and returned to, the screen is free again once the dimmer is heard
                output = PhoneRun.Run(OpenUpdate(1) + "leave\nreturn\nwait 1500\ntap button_check", cloud.Url, data, Devices);
                Assert.Contains("image=update_done\n  title TextView \"The device is up to date\"\n  version_number TextView \"Version 2\"", output);
                // Only output after the check is searched, so the overlay must be gone once the
                // check is done.
                Assert.Contains("busyOverlay FrameLayout gone", output.Substring(output.IndexOf("> tap button_check")));
                Assert.DoesNotContain("btn_blue", output);
            }

            // with the cloud gone the relay's newer image is not offered (the screen cannot tell a failed check from none newer)
            output = PhoneRun.Run(OpenUpdate(2) + "tap button_check\nwait 500", "http://127.0.0.1:1", data, Devices);
            // The check leaves the screen as it was, with no update offered.
            Assert.Contains("> tap button_check\n== DeviceUpdateActivity", output);
            Assert.DoesNotContain("btn_blue", output);
            Assert.DoesNotContain("CRASH", output);
        }
    }

    public class GatewayFirmwareTests
    {
        [Fact]
        public async Task GatewayFetchesTheNewerFirmwareAppliesItAndComesBackWithItsVersion()
        {
            await using var cloud = await Cloud.Server.StartAsync("http://127.0.0.1:0", PhoneRun.SeedPath);
            // GatewayTests' set-up: a signed-in phone whose gateway (version 1) is set up
            var (data, near) = GatewayTests.SetUp(cloud);
            // The path repeats GatewayTests.ToGateways after a wait. Item list 2 is the gateway's
            // details, where button_fwupdate sits.
            var output = PhoneRun.Run("wait 1000\nitem list 0\nwait 1000\ntap toolbar_action_settings\nitem list 4\nitem vListGateways 0 button_edit\nitem list 2\ntap button_fwupdate\n"
                + "tap button_check\ntap button_check\nwait 1000\ntap buttonUpdate\nwait 3000\nback\ntap button_fwupdate\ntap button_check", cloud.Url, data, near);
            Assert.Contains("gateway_version TextView \"Version 1\"", output);
            Assert.Contains("textview_title TextView \"A new version is available\"\n  gateway_new_version_name TextView \"Newer version\"\n  gateway_version TextView \"2\"", output);
            // the gateway fetches the cloud's image and reports its progress; then it applies it: offline, and back with version 2
            Assert.Contains($"received upgrade/url {cloud.Url}/_api/v1.2/firmware/GATEWAY/2 127.0.0.1", output);
            Assert.Contains("MQTT gateway publishes upgrade/progress 64\n", output);
            Assert.Contains("title TextView \"Download complete\"", output);
            // (.*\n)+ lets any lines fall between the gateway going offline (empty ip) and its new
            // version.
            Assert.Matches("received upgrade/apply r\nMQTT gateway publishes ip \n(.*\n)+MQTT gateway publishes version 02\nMQTT gateway publishes ip 127.0.0.1", output);
            Assert.Contains("textview_title TextView \"The gateway is up to date\"\n  gateway_version TextView \"Version 2\"", output);
            // opened again, the check finds nothing newer than version 2
            var again = output.Substring(output.LastIndexOf("> tap button_fwupdate"));
            Assert.Contains("textview_title TextView \"\" invisible\n  gateway_version TextView \"Version 2\"", again);
            Assert.Contains("> tap button_check\n== GatewayUpdateActivity", again);
            Assert.Contains("textview_title TextView \"The gateway is up to date\"", again.Substring(again.IndexOf("> tap button_check")));
            Assert.DoesNotContain("CRASH", output);
        }
    }
}
