/*
 * Adapts a Room into a list item carrying its device and scenario counts. Null room fields fall
 * back to fixed defaults.
 */
using System;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio {
    public class UIRoom : IUIListItem  {

        public UIRoom(Room room, int deviceCount, int scenariosCount) {

            if (room == null) {
                throw new ArgumentNullException(nameof(room));
            }

            Room = room;
            DevicesCount = deviceCount;
            ScenariosCount = scenariosCount;

        }

        public Room Room { get; }
        public int DevicesCount { get; }
        public int ScenariosCount { get; }

        /// <summary>
        /// A room without a handle gets an empty Id, which still lets Id lookups in lists work.
        /// </summary>
        public string Id => Room.Handle ?? "";
        public string UpdateId => Id;

        public string UIItemType => UIListItemType.Room;

        public string UITitle => Room.Name;
        public string UIText => null;

        /// <summary>
        /// A room with no icon shows "room_generic", and one with no color shows "primary".
        /// </summary>
        public string UIIcon => Room?.Icon ?? "room_generic";
        public string UIColor => Room?.Color ?? "primary";

        public string UIAction => null;

        public bool UISelectedState { get; set; }
        
    }
}
