/*
 * Adapts a Plant and its optional settings into a list item. The settings override the plant's
 * name and supply the icon, and the room, device and scenario counts are stored for display.
 */
using System;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio {

    public class UIPlant : IUIListItem  {

        /// <summary>
        /// Only plant is checked for null. Settings may be null, and then the title and icon fall
        /// back.
        /// </summary>
        public UIPlant(Plant plant, PlantSettings plantSettings, int roomCount, int deviceCount, int scenariosCount) {

            if (plant == null) {
                throw new ArgumentNullException(nameof(plant));
            }

            Plant = plant;
            PlantSettings = plantSettings;
            RoomCount = roomCount;
            DeviceCount = deviceCount;
            ScenariosCount = scenariosCount;
            this.UISelectedState = false;
            
        }

        public Plant Plant { get; }
        public int RoomCount { get; private set; }
        public int DeviceCount { get; private set; }
        public int ScenariosCount { get; private set; }
        
        public PlantSettings PlantSettings { get; private set; }

        public string Id => Plant.Handle;
        public string UpdateId => Id;

        /// <summary>
        /// Prefers the settings' name, falling back to Plant.Name when there are no settings or
        /// their name is null.
        /// </summary>
        public string UITitle => PlantSettings?.Name ?? Plant.Name;
        public string UIText => null;

        /// <summary>
        /// Uses "plant_home" when neither the settings nor their icon are available.
        /// </summary>
        public string UIIcon => PlantSettings?.Icon ?? "plant_home";
        public string UIAction => null;

        public string UIItemType => UIListItemType.Plant;
        public string UIColor => "primary";

        public bool UISelectedState { get; set; }

    }

}
