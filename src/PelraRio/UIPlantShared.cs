/*
 * Shows a plant share as a list item, identified by the share's handle and titled with the local
 * plant's name when one is given.
 */
using GarlaVia;
using GarlaVia.Model;
using System;

namespace PelraRio
{
    public class UIPlantShared : IUIListItem
    {

        /// <summary>
        /// Only the share is required; with a null plant, UITitle falls back to the plant name
        /// stored on the share.
        /// </summary>
        public UIPlantShared(PlantShared plantShared, Plant plant)
        {
            if (plantShared == null)
                throw new ArgumentNullException("plantShared");
            PlantShared = plantShared;
            Plant = plant;
        }

        public PlantShared PlantShared { get; }

        public Plant Plant

        { get; }
        #region IUIListItem

        public string Id => PlantShared.Handle ?? "";
        public string UpdateId => Id;

        public string UITitle => Plant?.Name ?? PlantShared.PlantName;

        public string UIText => null;

        public string UIIcon => null;

        public string UIAction => null;

        public string UIItemType => UIListItemType.PlantShared;

        public string UIColor => null;

        public bool UISelectedState { get; set; }

        #endregion
    }
}
