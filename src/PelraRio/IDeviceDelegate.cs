/*
 * Per-device-type builder of command payloads: BLE advertisement bytes asynchronously and MQTT
 * message bytes synchronously, for a button press or a brightness level on a channel, built from
 * the device, its JSON configuration and a key.
 */
using GarlaVia.Model;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace PelraRio
{
    public interface IDeviceDelegate
    {
        string Tag { get; }
        bool IsDimmer { get; }

        bool IsTapToStop(IUIRemote remote, int index);

        Task<byte[]> CreateButtonPressAdv(Device device, JObject deviceConfiguration, Key key, int channel, bool isButtonPressed);
        Task<byte[]> CreateSetBrightnessAdv(Device device, JObject deviceConfiguration, Key key, int channel, int brightness);

        byte[] CreateMqttButtonPress(Device device, JObject deviceConfiguration, Key key, int channel, bool isButtonPressed);
        byte[] CreateMqttSetBrightness(Device device, JObject deviceConfiguration, Key key, int channel, int brightness);
    }
}
