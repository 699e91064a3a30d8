namespace GarlaVia
{
    /// <summary>Contains additional information for a specific menu item.</summary>
    public class MenuItemData
    {
        /// <summary>Whether or not to hide this menu item when the user is authenticated.</summary>
        /// <value>True or false.</value>
        public bool HideIfAuthenticated { get; set; }

        /// <summary>Whether or not to show this menu item only when the user is authenticated.</summary>
        /// <value>True or false.</value>
        public bool ShowIfAuthenticated { get; set; }
    }
}
