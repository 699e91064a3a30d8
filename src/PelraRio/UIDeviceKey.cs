/*
 * Presents one channel of a device, with its remote, key and room, as a list item and remote
 * control. Titles fall back from the remote's names to the channel names in the device's
 * configuration JSON, then to the device name or tag. Three Update overloads copy state from
 * another instance, apply a status byte array or offline flag, or apply the expected result of a
 * user click. The byte-array and click overloads return whether any shown state changed.
 */
using GarlaVia;
using System;
using Newtonsoft.Json.Linq;
using GarlaVia.Model;

namespace PelraRio
{
    public class UIDeviceKey : IUIRemote, IUIListItem
    {
        /// <summary>
        /// Set by Update1571 to the level a short tap aims for: 0 when channel 1 is on, 100
        /// otherwise.
        /// </summary>
        int device1571TargetValue;

        public UIDeviceKey(Device device, Remote remote, Key key, Room room)
        {
            // Device and remote are required; key and room may be null, which ToString and UIColor
            // allow for.
            Device = device ?? throw new ArgumentNullException(nameof(device));
            Remote = remote ?? throw new ArgumentNullException(nameof(remote));
            Key = key;
            Room = room;

            if (device.Configuration != null)
            {
                // Parsed once here; DeviceConfiguration stays null when the device has no
                // configuration string.
                DeviceConfiguration = JObject.Parse(device.Configuration);
            }

            // Both channels stay Unreachable until the first status update arrives.
            UIState1 = UIRemoteState.Unreachable;
            UIState2 = UIRemoteState.Unreachable;
        }

        public Device Device { get; }
        public Remote Remote { get; }
        public Key Key { get; }
        public Room Room { get; }
        public JObject DeviceConfiguration { get; }

        public object ViewModelData { get; set; }

        public int Channel
        {
            get { return Remote.DeviceChannel; }
        }

        public string Id
        {
            // For example, address "D1" with channel 2 gives "D1:2".
            get { return $"{Device.Address}:{Channel}"; }
        }

        public string UpdateId
        {
            get { return Device.Address; }
        }

        public string UITitle
        {
            get { return UITitle1; }
        }

        public string UITitle1
        {
            get
            {
                string result = null;

                // A shutter on channel 1 keeps the device name when the remote has no name or only
                // repeats the configured Ch1Name.
                if (this.IsShutter(1))
                {
                    if (Remote.Name1 == null || Remote.Name1 == (string)DeviceConfiguration["Ch1Name"])
                    {
                        return Device.Name ?? Device.Tag;
                    }
                }

                if (!string.IsNullOrWhiteSpace(Remote.Name1))
                {
                    return Remote.Name1;
                }

                // Only channels 1 and 2 pick a configured name; any other channel leaves result
                // null and falls back to the device name, then its tag.
                if (DeviceConfiguration != null)
                {
                    if (Channel == 1)
                        result = (string)DeviceConfiguration["Ch1Name"];
                    if (Channel == 2)
                        result = (string)DeviceConfiguration["Ch2Name"];
                }

                if (string.IsNullOrWhiteSpace(result))
                {
                    result = Device.Name ?? Device.Tag;
                }

                return result;
            }
        }

        public string UITitle2
        {
            get
            {
                string result = null;

                if (!string.IsNullOrWhiteSpace(Remote.Name2))
                {
                    return Remote.Name2;
                }

                if (DeviceConfiguration != null)
                {
                    // Unlike UITitle1, this always reads Ch2Name, whatever Channel is.
                    result = (string)DeviceConfiguration["Ch2Name"];
                }

                if (string.IsNullOrWhiteSpace(result))
                {
                    result = Device.Name ?? Device.Tag;
                }

                return result;
            }
        }

        public string UIText
        {
            get { return UIText1; }
        }

        public string UIText1
        {
            get { return null; }
        }

        public string UIText2
        {
            get { return null; }
        }

        public string UIIcon
        {
            get { return UIIcon1; }
        }

        public string UIIcon1
        {
            // Falls back to the light bulb icon when the remote has none.
            get { return Remote.Icon1 ?? "device_light_bulb"; }
        }

        public string UIIcon2
        {
            get { return Remote.Icon2 ?? "device_light_bulb"; }
        }

        public string UIColor
        {
            // Uses blue when there is no room or the room has no color.
            get { return Room?.Color ?? "blue"; }
        }

        public string UIAction { get { return null; } }

        public string UIState1 { get; set; }
        public string UIState2 { get; set; }

        public string UIValue1 { get; set; }
        public string UIValue2 { get; set; }

        public bool UIIsBusy1 { get; set; }
        public bool UIIsBusy2 { get; set; }

        public string UIItemType
        {
            get { return "REMOTE"; }
        }
        public bool UISelectedState { get; set; }

        public int UIChannelsCount
        {
            get { return Remote.ChannelsCount; }
        }

        public int UIDevicesCount
        {
            // Two channels with two buttons count as one device; for example 2 channels and 1
            // button give 2, and 1 channel gives 1.
            get { return Remote.ChannelsCount == 2 && Remote.ButtonsCount == 2 ? 1 : Remote.ChannelsCount; }
        }

        /// <summary>
        /// Copies only the shown state of both channels; device, remote, key and room stay
        /// unchanged.
        /// </summary>
        public void Update(UIDeviceKey other)
        {
            UIState1 = other.UIState1;
            UIValue1 = other.UIValue1;
            UIIsBusy1 = other.UIIsBusy1;

            UIState2 = other.UIState2;
            UIValue2 = other.UIValue2;
            UIIsBusy2 = other.UIIsBusy2;
        }

        public bool Update(byte[] data, bool isOffline)
        {
            // Offline marks channel 1, and channel 2 only on two-channel remotes, as unreachable
            // and not busy, and always reports a change.
            if (isOffline)
            {
                UIIsBusy1 = false;
                UIState1 = UIRemoteState.Unreachable;

                if (UIChannelsCount == 2)
                {
                    UIIsBusy2 = false;
                    UIState2 = UIRemoteState.Unreachable;
                }

                return true;
            }

            // Without data, unreachable channels become Unknown, but the method still returns
            // false.
            if (data == null)
            {
                if (UIState1 == UIRemoteState.Unreachable)
                {
                    UIState1 = UIRemoteState.Unknown;
                }

                if (UIState2 == UIRemoteState.Unreachable)
                {
                    UIState2 = UIRemoteState.Unknown;
                }

                return false;
            }

            // Snapshot of channel 1 used to detect whether anything visible changed.
            string prevState = UIState1;
            bool prevBusy = UIIsBusy1;
            string prevValue = UIValue1;

            var uiRemoteMode = this.GetUIRemoteMode(Channel);
            var isActive = GarlaVia.BleDeviceSupport.GetDeviceChannelStatus(Device.Tag, data, Channel) == DeviceStatus.On;

            switch (Device.Tag)
            {
                case DeviceInfo.Finder1372:
                case DeviceInfo.Finder1322:
                case DeviceInfo.Finder13S2:

                    // The busy flag is kept in Le mode, and in Monostable, Timer or Shutter mode
                    // while the channel is on; in every other case it is cleared.
                    if (uiRemoteMode == UIRemoteMode.Le)
                    {
                        break;
                    }

                    if (isActive)
                    {
                        if (uiRemoteMode == UIRemoteMode.Monostable || uiRemoteMode == UIRemoteMode.Timer || uiRemoteMode == UIRemoteMode.Shutter)
                        {
                            break;
                        }
                    }

                    UIIsBusy1 = false;
                    break;

                case DeviceInfo.Finder1571:
                case DeviceInfo.Finder1521:
                case DeviceInfo.Finder1521Led:
                    // Byte 4 holds the dimmer level; for example 60 gives UIValue1 "60". Data
                    // shorter than five bytes throws IndexOutOfRangeException.
                    int dimmerValue = data[4];
                    UIValue1 = dimmerValue.ToString();
                    UIIsBusy1 = false;
                    break;

                default:
                    break;
            }

            UIState1 = isActive ? UIRemoteState.On : UIRemoteState.Off;
            // For example, an OFF channel that now reports on becomes ON, and the result is true.
            bool result = (UIState1 != prevState || UIValue1 != prevValue || UIIsBusy1 != prevBusy);

            if (UIChannelsCount == 2)
            {
                prevState = UIState2;
                prevBusy = UIIsBusy2;
                prevValue = UIValue2;

                uiRemoteMode = this.GetUIRemoteMode(2);
                // Channel 2 is always read at index 2; dimmer types have no case here, so UIValue2
                // and UIIsBusy2 are never set from data.
                isActive = GarlaVia.BleDeviceSupport.GetDeviceChannelStatus(Device.Tag, data, 2) == DeviceStatus.On;

                switch (Device.Tag)
                {
                    case DeviceInfo.Finder1372:
                    case DeviceInfo.Finder1322:
                    case DeviceInfo.Finder13S2:
                       
                        if (uiRemoteMode == UIRemoteMode.Le)
                        {
                            break;
                        }

                        if (isActive)
                        {
                            if (uiRemoteMode == UIRemoteMode.Monostable || uiRemoteMode == UIRemoteMode.Timer || uiRemoteMode == UIRemoteMode.Shutter)
                            {
                                break;
                            }
                        }

                        UIIsBusy2 = false;
                        break;
                }

                UIState2 = isActive ? UIRemoteState.On : UIRemoteState.Off;
                result |= (UIState2 != prevState || UIValue2 != prevValue || UIIsBusy2 != prevBusy);
            }

            return result;
        }

        public bool Update(bool isLongClick, bool isRightClick = false)
        {
            switch (Device.Tag)
            {
                case DeviceInfo.Finder1372:
                case DeviceInfo.Finder1322:
                case DeviceInfo.Finder13S2:

                    // A right click targets channel 2 only on a two-channel remote; otherwise it
                    // targets channel 1.
                    return Update1372(isLongClick, isRightClick && UIChannelsCount == 2 ? 2 : 1);

                case DeviceInfo.Finder1571:
                case DeviceInfo.Finder1521:
                case DeviceInfo.Finder1521Led:
                    return Update1571(isLongClick);

                default:
                    break;
            }

            return false;
        }

        private bool Update1372(bool isLongClick, int index)
        {
            string prevState = (index == 1 ? UIState1 : UIState2);
            bool prevBusy = (index == 1 ? UIIsBusy1 : UIIsBusy2);

            // Nothing changes when there is no configuration or the channel is Unknown or
            // Unreachable, so the result is false.
            if (DeviceConfiguration != null && !this.IsOutOfRange(index))
            {
                switch (this.GetUIRemoteMode(index))
                {
                    // These modes show On at once and stay busy only after a long press; Bistable
                    // only marks busy and waits for the device to report the new state.
                    case UIRemoteMode.Monostable:
                    case UIRemoteMode.Le:
                    case UIRemoteMode.Shutter:
                        if (index == 1)
                        {
                            UIIsBusy1 = isLongClick;
                            UIState1 = UIRemoteState.On;
                        }
                        else
                        {
                            UIIsBusy2 = isLongClick;
                            UIState2 = UIRemoteState.On;
                        }
                        break;

                    case UIRemoteMode.Bistable:
                        if (index == 1)
                        {
                            UIIsBusy1 = true;
                        }
                        else
                        {
                            UIIsBusy2 = true;
                        }
                        break;

                    case UIRemoteMode.Timer:
                        if (index == 1)
                        {
                            UIIsBusy1 = isLongClick;
                            UIState1 = UIRemoteState.On;
                        }
                        else
                        {
                            UIIsBusy2 = isLongClick;
                            UIState2 = UIRemoteState.On;
                        }
                        break;
                }
            }

            // True when the clicked channel's state or busy flag differs from before the click.
            return ((index == 1 ? UIState1 : UIState2) != prevState) || ((index == 1 ? UIIsBusy1 : UIIsBusy2) != prevBusy);
        }

        private bool Update1571(bool isLongClick)
        {
            // A short tap marks channel 1 busy and always returns true, even if it was already
            // busy; a long press changes nothing.
            if (!isLongClick)
            {
                UIIsBusy1 = true;

                if (this.IsOn(1))
                {
                    device1571TargetValue = 0;
                }
                else
                {
                    device1571TargetValue = 100;
                }

                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return $"[Device={Device.Address} Type={Device.Tag} Key=C{Key?.Channel},P{Key?.Channel},{Key?.Handle}]";
        }
    }
}
