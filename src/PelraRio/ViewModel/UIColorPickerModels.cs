/*
 * Two mutable models, each pairing a string (a color or an icon) with an IsActive flag. Both
 * properties are set through the constructor and can be changed later.
 */
using GarlaVia;

namespace PelraRio.ViewModel
{
    public class UIColorItem
    {
        public string Color { get; set; }
        public bool IsActive { get; set; }

        public UIColorItem(string color, bool isActive)
        {
            Color = color;
            IsActive = isActive;
        }
    }

    public class UIIconItem
    {
        public string Icon { get; set; }
        public bool IsActive { get; set; }

        public UIIconItem(string icon, bool isActive)
        {
            Icon = icon;
            IsActive = isActive;
        }
    }
}
