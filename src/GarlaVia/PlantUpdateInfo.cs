/*
 * Describes a plant update that is tagged with its origin, either YESLY or TOOLBOX. Each factory
 * takes the handle and name from a Plant and adds fields that belong to that origin. ShowInHome
 * and IsOwner are nullable, and null stands for "not given".
 */
using System;

using GarlaVia.Model;

namespace GarlaVia {

    public class PlantUpdateInfo {

        public const string OriginYesly = "YESLY";
        public const string OriginToolbox = "TOOLBOX";

        /// <summary>
        /// Sets a status only, which is null when none is passed.
        /// </summary>
        public static PlantUpdateInfo CreateForYesly(Plant plant, string plantStatus = null) {
            return new PlantUpdateInfo(OriginYesly) {
                PlantHandle = plant.Handle,
                PlantName = plant.Name,
                PlantStatus = plantStatus
            };
        }

        /// <summary>
        /// Leaves both flags null unless they are passed.
        /// </summary>
        public static PlantUpdateInfo CreateForToolbox(Plant plant, bool? isOwner = null, bool? showInHome = null) {
            return new PlantUpdateInfo(OriginToolbox) {
                PlantHandle = plant.Handle,
                PlantName = plant.Name,
                ShowInHome = showInHome,
                IsOwner = isOwner
            };
        }

        public PlantUpdateInfo(string origin) {
            Origin = origin ?? throw new ArgumentNullException(nameof(origin));
        }

        public string Origin { get; set; }

        public string PlantName { get; set; }

        public string PlantHandle { get; set; }

        public string PlantStatus { get; set; }

        public bool? ShowInHome { get; set; }

        public bool? IsOwner { get; set; }

    }

}
