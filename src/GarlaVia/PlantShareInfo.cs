/*
 * Carries the data for sharing a plant with a recipient, including the recipient's details, PIN
 * options and the device and virtual button handles involved. Origin is required, and
 * CreateForToolbox fills in the plant handle and name with the Toolbox origin.
 */
using System;

using GarlaVia.Model;

namespace GarlaVia {

    public class PlantShareInfo {

        public static PlantShareInfo CreateForToolbox(Plant plant) {
            return new PlantShareInfo(PlantUpdateInfo.OriginToolbox) {
                PlantHandle = plant.Handle,
                PlantName = plant.Name
            };
        }

        public PlantShareInfo(string origin) {
            // A null origin throws at once, so every instance has one.
            Origin = origin ?? throw new ArgumentNullException(nameof(origin));
        }

        public string Origin { get; set; }

        public string PlantName { get; set; }

        public string PlantHandle { get; set; }

        public bool HasPin { get; set; }

        public string RecipientEmail { get; set; }

        public string RecipientGivenName { get; set; }

        public string RecipientLastName { get; set; }

        public string Pin { get; set; }

        public bool ShowInHome { get; set; }


        public string[] DevicesHandles { get; set; }

        public string[] VirtualButtonsHandles { get; set; }

    }

}
