/*
 * Presents a Remote as an item in a list. Its id falls back to an empty string, and its title
 * depends on the channel count. Text, action and color are always null.
 */
using System;

using GarlaVia.Model;

namespace GarlaVia {

    public class UIGatewayRemote : IUIListItem {

        public UIGatewayRemote(Remote remote) {
            Remote = remote ?? throw new ArgumentNullException(nameof(remote));
        }

        public string Id => Remote.Handle ?? "";

        public string UpdateId => Id;

        /// <summary>
        /// With two channels the names are joined, so a null second name gives "Hall / ". Any other
        /// count shows Name1, or an empty string.
        /// </summary>
        public string UITitle => Remote.ChannelsCount == 2 ? (Remote.Name1 + " / " + Remote.Name2) : (Remote.Name1 ?? "");

        public string UIText => null;

        public string UIIcon => Remote.Icon1;

        public Remote Remote { get; }

        public string UIAction => null;

        public string UIItemType => UIListItemType.Remote;

        public string UIColor => null;

        public bool UISelectedState { get; set; }

        public string RoomName { get; set; }

        public bool Matched { get; set; }

    }

}
