/*
 * Presents a PlantUser to the UI with computed labels. It converts the user's access policy to and
 * from picker positions 0 to 3, which stand for no-access, forever, one-day and custom, and each
 * setter writes straight to the wrapped user.
 */
using System;

namespace GarlaVia {

    public class UIPlantUser {

        public UIPlantUser(PlantUser user) {
            PlantUser = user;
        }

        public PlantUser PlantUser { get; private set; }

        /// <summary>
        /// A null name part concatenates as empty, so "Ann" with no last name gives "Ann ".
        /// </summary>
        public string Fullname => PlantUser.FirstName + " " + PlantUser.LastName;

        public string Email => PlantUser.Email;

        public string Status => PlantUser.Status;

        public DateTime? AccessFrom => PlantUser.AccessFrom;

        public DateTime? AccessTo => PlantUser.AccessTo;

        public string GetAccessPolicy() {
            // A null policy is shown as "no-access".
            return PlantUser.AccessPolicy ?? "no-access";
        }

        /// <summary>
        /// A null or unknown policy maps to position 0, the same as "no-access".
        /// </summary>
        public int GetPolicyForPicker() {
            switch (PlantUser.AccessPolicy) {

            case "no-access":
                return 0;

            case "forever":
                return 1;

            case "one-day":
                return 2;

            case "custom":
                return 3;

            default:
                return 0;

            }
        }

        /// <summary>
        /// Positions 0 and 1 clear the window. Position 2 runs from the current UTC time to
        /// 23:59:59 of the local day. Position 3 runs from local midnight today to 23:59:59
        /// tomorrow. Any other value resets to no-access.
        /// </summary>
        public void SetPolicyFromPicker(int policy) {
            switch (policy) {
            case 0:
                PlantUser.AccessPolicy = "no-access";
                PlantUser.AccessFrom = null;
                PlantUser.AccessTo = null;
                break;
            case 1:
                PlantUser.AccessPolicy = "forever";
                PlantUser.AccessFrom = null;
                PlantUser.AccessTo = null;
                break;
            case 2:
                PlantUser.AccessPolicy = "one-day";
                PlantUser.AccessFrom = DateTime.UtcNow;
                PlantUser.AccessTo = DateTime.Today.AddDays(1).AddSeconds(-1);
                break;
            case 3:
                PlantUser.AccessFrom = DateTime.Today;
                PlantUser.AccessTo = DateTime.Today.AddDays(2).AddSeconds(-1);
                PlantUser.AccessPolicy = "custom";
                break;
            default:
                PlantUser.AccessPolicy = "no-access";
                PlantUser.AccessFrom = null;
                PlantUser.AccessTo = null;
                break;
            }
        }

        public void SetAccessFrom(DateTime? date) {
            PlantUser.AccessFrom = date;
        }

        public void SetAccessTo(DateTime? date) {
            PlantUser.AccessTo = date;
        }

    }

}
