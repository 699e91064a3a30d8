/*
 * Builds button-press payloads for the 13xx device family, either through a BLE encoder made from
 * the device and key or as a keyless MQTT payload, and rejects brightness requests with
 * NotSupportedException. Both button paths read Ch1Function from the optional configuration. When
 * Device13xxFunction classes that value as a force-channel-1 function, the press goes out on
 * channel 1 whatever channel the caller passed.
 */
using GarlaVia;
using GarlaVia.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace PelraRio
{
    public class Device13xxDelegate : IDeviceDelegate
    {
        public Device13xxDelegate(string deviceTag)
        {
            Tag = deviceTag;
        }

        public string Tag { get; private set;}
        public bool IsDimmer => false;
        /// <summary>
        /// Tap-to-stop comes from the remote's own setting at the given index, not from the device
        /// family.
        /// </summary>
        public bool IsTapToStop(IUIRemote remote, int index)
        {
            return remote.IsTapToStop(index);
        }

        public async Task<byte[]> CreateButtonPressAdv(Device device, JObject deviceConfiguration, Key key, int channel, bool isButtonPressed)
        { 
            // With no configuration the caller's channel is used as is; with a forcing
            // Ch1Function, a requested channel 2 becomes 1.
            if(deviceConfiguration != null)
            {
                int ch1Function = (int)deviceConfiguration["Ch1Function"];
                if (Device13xxFunction.IsForceChannel1ButtonFunction(ch1Function))
                {
                    channel = 1;
                }
            }

            // The cast requires BleDeviceEncoder to return a Device13xxEncoder for this device;
            // any other encoder type throws InvalidCastException.
            Device13xxEncoder encoder = (Device13xxEncoder)BleDeviceEncoder.CreateWithKey(device, key);
            return await encoder.EncodeButton(channel, isButtonPressed);
        }

        public Task<byte[]> CreateSetBrightnessAdv(Device device, JObject deviceConfiguration, Key key, int channel, int value)
        {
            throw new NotSupportedException("Not supported by " + device.Tag);
        }

        public byte[] CreateMqttButtonPress(Device device, JObject deviceConfiguration, Key key, int channel, bool isButtonPressed)
        {
            if (deviceConfiguration!=null)
            {
                int ch1Function = (int)deviceConfiguration["Ch1Function"];
                if (Device13xxFunction.IsForceChannel1ButtonFunction(ch1Function))
                {
                    channel = 1;
                }
            }

            return Device13xxEncoder.CreateButtonAdv(channel, isButtonPressed);
        }

        public byte[] CreateMqttSetBrightness(Device device, JObject deviceConfiguration, Key key, int channel, int brightness)
        {
            throw new NotSupportedException("Not supported by " + device.Tag);
        }
    }
}
