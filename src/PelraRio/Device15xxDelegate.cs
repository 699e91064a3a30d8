/*
 * Builds BLE and MQTT payloads for the 15xx dimmer family. Button presses pass the channel through
 * unchanged, and brightness values are clamped to 0..100 before encoding. The device configuration
 * is accepted to fit the shared interface but is not read here.
 */
using System;
using System.Threading.Tasks;
using GarlaVia.Model;
using Newtonsoft.Json.Linq;
using System.Linq;
using GarlaVia;

namespace PelraRio
{
    public class Device15xxDelegate : IDeviceDelegate
    {
        public Device15xxDelegate(string deviceTag)
        {
            Tag = deviceTag;
        }

        public string Tag { get; private set; }
        public bool IsDimmer => true;
        /// <summary>
        /// Dimmers in this family never report tap-to-stop, whatever the remote is set to.
        /// </summary>
        public bool IsTapToStop(IUIRemote remote, int index)
        {
            return false;
        }

        public async Task<byte[]> CreateButtonPressAdv(Device device, JObject deviceConfiguration, Key key, int channel, bool isButtonPressed)
        {
            Device15xxEncoder encoder = (Device15xxEncoder)BleDeviceEncoder.CreateWithKey(device, key);
            return await encoder.EncodeButton(channel, isButtonPressed);
        }


        public async Task<byte[]> CreateSetBrightnessAdv(Device device, JObject deviceConfiguration, Key key, int channel, int value)
        {
            // Max lifts negatives to 0 and Min caps at 100, so -5 becomes 0, 150 becomes 100 and
            // 42 stays 42.
            value = Math.Min(Math.Max(value, 0), 100);
            Device15xxEncoder encoder = (Device15xxEncoder)BleDeviceEncoder.CreateWithKey(device, key);
            return await encoder.EncodeBrightness(channel, value);
        }

        public byte[] CreateMqttButtonPress(Device device, JObject deviceConfiguration, Key key, int channel, bool isButtonPressed)
        {
            return Device15xxEncoder.CreateButtonAdv(channel, isButtonPressed);
        }

        public byte[] CreateMqttSetBrightness(Device device, JObject deviceConfiguration, Key key, int channel, int brightness)
        {
            // The same 0..100 clamp as the BLE path, so both transports encode the same level for
            // a given input.
            brightness = Math.Min(Math.Max(brightness, 0), 100);
            return Device15xxEncoder.CreateSetBrightnessAdv(channel, brightness);
        }

    }
}
