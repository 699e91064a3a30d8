/*
 * A list item that adds a setup flag and action text.
 */
namespace GarlaVia {

    public class UIAccessory : UIListItem {

        public bool NeedsSetup { get; set; }
        public string UIActionText { get; set; }

    }

}
