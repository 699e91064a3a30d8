/*
 * Builds the icon choices for one kind of entity, picked by a type string of "plant", "room" or
 * "device". Each icon name becomes an inactive UIIconItem. Selection works the same way as the
 * color picker: SetActive keeps at most one item active, and GetActiveIcon reads it back. Both use
 * SingleOrDefault, which throws if more than one item is active, so every change of selection must
 * go through SetActive.
 */
using System.Collections.Generic;
using System.Linq;
using GarlaVia;
using PelraRio.ViewModel;

namespace PelraRio  {

    public class IconViewModel : UIModelBase {

        private static string[] DeviceIcons  = new [] { "device_light_bulb", "device_fan", "device_spotlight", "device_chandelier", "device_floor_lamp", "device_roller_shutter", "device_scenario" };
        private static string[] PlantIcons   = new [] { "plant_home", "plant_summer_house", "plant_apartment" };
        private static string[] RoomIcons    = new [] { "room_generic", "room_arcade", "room_basement", "room_bathroom", "room_bedroom", "room_garage", "room_garden", "room_gym", "room_kids_room", "room_kitchen", "room_living_room", "room_office", "room_terrace" };
        
        public List<UIIconItem> Items  { get; }

        public IconViewModel(string type) {
            this.Items = new List<UIIconItem>();
            string[] iconList;
            switch (type) {
                case "plant":
                    iconList = IconViewModel.PlantIcons;
                    break;
                case "room":
                    iconList = IconViewModel.RoomIcons;
                    break;
                case "device":
                    iconList = IconViewModel.DeviceIcons;
                    break;
                // Any unrecognised type, including null, falls back to the device icons. For
                // example, "scene" yields the seven device entries.
                default:
                    iconList = IconViewModel.DeviceIcons;
                    break;
            }
            
            foreach (string icon in iconList) {
                this.Items.Add(new UIIconItem(icon, false));
            }
        }

        /// <summary>
        /// The previous active icon is cleared before the new one is set. That order keeps at most
        /// one item active even when the same icon is chosen again. An item whose Icon is null or
        /// not in the list leaves no icon active, yet listeners are still notified.
        /// </summary>
        public void SetActive(UIIconItem item) {
            
            var _active = this.Items.SingleOrDefault(_ => _.IsActive);
            // Deactivate old active
            
            if (_active != null) {
                _active.IsActive= false;
            }

            if (item.Icon != null) {
                var _next = this.Items.SingleOrDefault(_ => _.Icon == item.Icon);
                if (_next != null) {
                    _next.IsActive = true;
                }
            }
            
            OnModelChanged();
            
        }

        /// <summary>
        /// Returns null when no icon has been selected yet, which is the state right after
        /// construction.
        /// </summary>
        public UIIconItem GetActiveIcon() {
            return this.Items.SingleOrDefault(_ => _.IsActive);
        }

    }

}
