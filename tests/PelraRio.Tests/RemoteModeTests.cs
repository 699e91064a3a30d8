using GarlaVia;
using GarlaVia.Model;
using PelraRio;
using Xunit;

namespace PelraRio.Tests
{
    public class RemoteModeTests
    {
        static UIDeviceKey Tile(string tag, int channel, string configuration)
        {
            var device = new Device { Handle = "d1", Tag = tag, Address = "00:00:00:00:00:01", Configuration = configuration };
            return new UIDeviceKey(device, new Remote { DeviceHandle = "d1", DeviceChannel = channel }, null, null);
        }

        [Fact]
        public void TileModeFollowsTheChannelFunction()
        {
            // a new 1372 is bistable on both channels, a new 13S2 is a shutter
            Assert.Equal(UIRemoteMode.Bistable, Tile("1372", 2, new Device13xxData("1372").Serialize()).GetUIRemoteMode(2));
            Assert.True(Tile("13S2", 1, new Device13xxData("13S2").Serialize()).IsShutter());

            // channel 2 reads its own function, unless channel 1 holds a channel-1-only function
            var data = new Device13xxData("1372") { Ch1Function = Device13xxFunction.FnMonostable, Ch2Function = Device13xxFunction.FnTimer1Min };
            Assert.True(Tile("1372", 1, data.Serialize()).IsTapToStop(1));
            Assert.Equal(UIRemoteMode.Timer, Tile("1372", 2, data.Serialize()).GetUIRemoteMode(2));
            data.Ch1Function = Device13xxFunction.FnShutter;
            Assert.Equal(UIRemoteMode.Shutter, Tile("1372", 2, data.Serialize()).GetUIRemoteMode(2));

            // dimmers are dimmers whatever their configuration; no configuration, no remote
            Assert.Equal(UIRemoteMode.Dimmer, Tile("1571", 1, null).GetUIRemoteMode(1));
            Assert.Equal(UIRemoteMode.NoRemote, Tile("1372", 1, null).GetUIRemoteMode(1));
        }
    }
}
