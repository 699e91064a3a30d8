/*
 * Presents a virtual button as an IUIRemote so that it can appear next to device remotes. Its
 * titles and icons come from the associated Remote, with fallbacks to the button's own name and a
 * fixed icon. It has no device, key or channel. Incoming device data is ignored, and a click only
 * flips UIState1 locally.
 */
using System;
using GarlaVia;
using GarlaVia.Model;
using Newtonsoft.Json.Linq;

namespace PelraRio
{
    public class UIVirtualButton : IUIRemote
    {

        /// <summary>
        /// The button and the remote are required, while room may be null, in which case the color
        /// falls back to "teal". UIState1 starts as "ON".
        /// </summary>
        public UIVirtualButton(VirtualButton virtualButton, Remote remote, Room room) {

            if (virtualButton == null) {
                throw new ArgumentNullException(nameof(virtualButton));
            }

            if (remote == null) {
                throw new ArgumentNullException(nameof(remote));
            }

            Button = virtualButton;
            Remote = remote;
            Room = room;
            UIState1 = "ON";
        }

        public object ViewModelData { get; set; }
        
        public VirtualButton Button { get; }
        public Remote Remote { get; }
        public Room Room { get; }
        
        
        /// <summary>
        /// These device-related members are fixed to null or 0 because a virtual button has no
        /// physical device behind it.
        /// </summary>
        public Device Device => null;
        public Key Key => null;
        public JObject DeviceConfiguration => null;
        public int Channel => 0;

        public string Id => Button.Handle;
        public string UpdateId => Id;
        
        public string UITitle => UITitle1;
        /// <summary>
        /// Uses the remote's Name1, falling back to the button's own Name when Name1 is null.
        /// </summary>
        public string UITitle1 => Remote?.Name1 ?? Button.Name;
        public string UITitle2 => null;
        

        public string UIText => UIText1;
        public string UIText1 => null;
        public string UIText2 => null;

        public string UIIcon => UIIcon1;
        public string UIIcon1 => Remote?.Icon1 ?? "ic_scenario";
        public string UIIcon2 => null;
        public string UIColor => Room?.Color ?? "teal";
        public string UIAction => null;
        public string UIState1 { get; set; }
        public string UIState2 { get; set; }

        public string UIValue1 { get; set; }
        public string UIValue2 { get; set; }

        public bool UIIsBusy1 { get; set; }
        public bool UIIsBusy2 { get; set; }

        public string UIItemType => UIListItemType.VirtualButton;

        public bool UISelectedState { get; set; }
        
        public int UIChannelsCount { get { return 0;} }
        public int UIDevicesCount { get { return 0;} }
        

        /// <summary>
        /// Ignores any device data and returns false.
        /// </summary>
        public bool Update(byte[] data, bool isOffline)
        {
            return false;
        }

        /// <summary>
        /// Both click flags are ignored. Every click replaces UIState1 with UIRemoteState.Invert of
        /// its current value and returns true.
        /// </summary>
        public bool Update(bool isLongClick, bool isRightClick)
        {
            UIState1 = UIRemoteState.Invert(UIState1);
            return true;
        }
        
        public override string ToString() {
            return $"[{nameof(VirtualButton)}={Button.Name}]";
        }
    }
}
