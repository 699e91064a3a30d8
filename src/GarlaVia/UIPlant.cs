/*
 * Wraps a stored plant, its optional settings and precomputed counts as one entry of a UI list.
 * Title and icon come from the settings when present, and otherwise from the plant's own name and
 * a default icon. Update reloads only the plant from the database by its handle.
 */
using System;
using System.Threading.Tasks;
using GarlaVia;
using GarlaVia.Model;

namespace GarlaVia
{
    public class UIPlant : IUIListItem
    {
        /// <summary>
        /// The plant is required; the settings may be null, and the counts are stored as given.
        /// </summary>
        public UIPlant(Plant plant, PlantSettings plantSettings, int roomCount, int deviceCount, int scenariosCount)
        {
            if (plant == null)
                throw new ArgumentNullException(nameof(plant));

            Plant = plant;
            PlantSettings = plantSettings;
            RoomCount = roomCount;
            DeviceCount = deviceCount;
            ScenariosCount = scenariosCount;
            UISelectedState = false;
        }

        public Plant Plant { get; private set; }

        public int RoomCount { get; private set; }

        public int DeviceCount { get; private set; }

        public int ScenariosCount { get; private set; }

        public PlantSettings PlantSettings { get; private set; }

        // IUIListItem

        public string Id => Plant.Handle ?? "";

        /// <summary>
        /// Same as Id, so a null handle gives an empty string for both.
        /// </summary>
        public string UpdateId => Id;

        /// <summary>
        /// The name from the settings wins over the plant's own name.
        /// </summary>
        public string UITitle => PlantSettings?.Name ?? Plant.Name;

        public string UIText => null;

        /// <summary>
        /// Falls back to the "plant_home" icon when there are no settings or no icon.
        /// </summary>
        public string UIIcon => PlantSettings?.Icon ?? "plant_home";

        public string UIAction => null;

        public string UIItemType => UIListItemType.Plant;

        public string UIColor => null;

        public bool UISelectedState { get; set; }

        /// <summary>
        /// Replaces only Plant; settings and counts keep the values from the constructor.
        /// </summary>
        public async Task Update(CommonDatabase database)
        {
            Plant = await database.LoadPlant(Id);
        }
    }
}
