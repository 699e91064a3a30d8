/*
 * String tags for the view type of dynamic list items, the kind of string carried in
 * IUIListItem.UIItemType.
 */
namespace GarlaVia
{
    /// <summary>
    /// Dynamic list content item view types
    /// </summary>
    public static class UIListItemType
    {
        /// <summary>
        /// The L10N prefix marks the localizable entries, with separate tags for a header with add,
        /// an item with delete and an item without accessory.
        /// </summary>
        public const string LocalizableHeader = "L10N-HEADER";
        public const string LocalizableHeaderAdd = "L10N-HEADER-ADD";
        public const string LocalizableItem = "L10N-ITEM";
        public const string LocalizableItemDelete = "L10N-ITEM-DELETE";
        public const string LocalizableItemNoAccessory = "L10N-ITEM-NOACCESSORY";
        public const string Spacer = "SPACER";
        public const string Version = "VERSION";
        public const string Logout = "LOGOUT";
        public const string Empty = "EMPTY";
        public const string Plant = "PLANT";
        public const string PlantShared = "PLANT-SHARED";
        public const string Device = "DEVICE";
        public const string DeviceButton = "DEVICE-BUTTON";
        public const string VirtualButton = "VIRTUAL-BUTTON";
        public const string FinderButton = "FINDER-BUTTON";
        /// <summary>
        /// Scenario has an unconfigured variant, as Room has an unassigned-devices variant below.
        /// </summary>
        public const string Scenario = "SCENARIO";
        public const string ScenarioUnconfigured = "SCENARIO-UNCONFIGURED";
        public const string Room = "ROOM";
        public const string RoomUnassignedDevices = "ROOM-UNASSIGNED-DEVICES";
        public const string Remote = "REMOTE";
        public const string Gateway = "GATEWAY";
        public const string GoogleHome = "GOOGLE-HOME";
        public const string AmazonAlexa = "AMAZON-ALEXA";
        /// <summary>
        /// Names and values differ here: GatewayAssignedDevicesHeader holds a MATCHED tag and
        /// GatewayUnassignedDevicesHeader an UNMATCHED one, so compare against these constants, not
        /// against text guessed from the property names.
        /// </summary>
        public const string GatewayAssignedDevicesHeader = "GATEWAY-MATCHED-DEVICES";
        public const string GatewayUnassignedDevicesHeader = "GATEWAY-UNMATCHED-DEVICES";
        public const string OtherGatewayDevicesHeader = "OTHER-GATEWAY-DEVICES";
    }
}
