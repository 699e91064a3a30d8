/*
 * Defines the view of a remote row: a mode enum, and an interface that adds to the list item a
 * state, value, title, text, icon and busy flag for each of two channel slots, plus counts, model
 * references and JSON configuration.
 */
using GarlaVia;
using GarlaVia.Model;
using Newtonsoft.Json.Linq;

namespace PelraRio
{
    public enum UIRemoteMode
    {
        /// <summary>
        /// NoRemote is pinned to 0, so a default-initialized UIRemoteMode reads as NoRemote; the
        /// other modes count up from 1.
        /// </summary>
        NoRemote = 0,
        Monostable,
        Bistable,
        Timer,
        Le,
        Dimmer,
        Shutter
    }

    public interface IUIRemote : IUIListItem
    {
        // State
        string UIState1 { get; }
        string UIValue1 { get; }

        // Content
        string UITitle1 { get; }
        string UIText1 { get; }
        string UIIcon1 { get; }
        bool UIIsBusy1 { get; }

        string UIState2 { get; }
        string UIValue2 { get; }
        string UITitle2 { get; }
        string UIText2 { get; }
        string UIIcon2 { get; }
        bool UIIsBusy2 { get; }

        int UIChannelsCount { get; }
        int UIDevicesCount { get; }

        bool Update(byte[] data, bool isOffline = false);
        bool Update(bool isLongClick, bool isRightClick);

        Device Device { get; }
        Key Key { get; }
        Remote Remote { get; }
        Room Room { get; }
        int Channel { get; }

        JObject DeviceConfiguration { get; }

        object ViewModelData { get; set; }
    }
}
