/*
 * Keys for values passed between activities as intent parameters, plus menu content flags and
 * result codes for activities that return an answer.
 */
namespace PelraRio
{
    /// <summary>
    /// Intent parameters
    /// </summary>
    static class Constants
    {
        public const string ActivityTitle = "com.zentavik.ActivityTitle";
        public const string CommonSuccessActivityTitle = "com.zentavik.CommonSuccessActivityTitle";
        public const string CommonSuccessText = "com.zentavik.CommonSuccessText";
        public const string CommonShowToolbar = "com.zentavik.CommonShowToolbar";
        public const string MenuItem = "com.zentavik.MenuItem";
        public const string Pin = "com.zentavik.PIN";
        public const string WifiSsid = "com.zentavik.WifiSsid";
        public const string WifiList = "com.zentavik.WifiList";
        public const string Id = "com.zentavik.Id";
        public const string PlantHandle = "com.zentavik.PlantHandle";
        public const string RoomHandle = "com.zentavik.RoomHandle";
        public const string RemoteHandle = "com.zentavik.RemoteHandle";
        public const string GatewayHandle = "com.zentavik.GatewayHandle";
        public const string DeviceHandle = "com.zentavik.DeviceHandle";
        public const string DeviceAddress = "com.zentavik.DeviceAddress";
        public const string DeviceFlags = "com.zentavik.DeviceFlags";
        public const string RemoteChannel2 = "com.zentavik.RemoteChannel2";
        public const string BleAddress = "com.zentavik.BleAddress";
        /// <summary>
        /// From here, the icon, color, email, plant name and sender name keys, and later
        /// NoOwnPlants, are bare words without the com.zentavik prefix, while UserRole keeps it;
        /// lookups must use the exact constant, since a prefixed guess will not match.
        /// </summary>
        public const string PlantIcon = "plant";
        public const string RoomIcon = "room";
        public const string DeviceIcon = "device";
        public const string RoomColor = "roomColor";
        public const string Email = "email";
        public const string PlantName = "plantName";
        public const string SenderName = "senderName";
        public const string UserRole = "com.zentavik.UserRole";
        public const string NoOwnPlants = "noOwnPlants";

        // Menu content flags
        public const string IsEntirePlantFlag = "ENTIRE-PLANT-FLAG";

        // Synchronous activity calls return codes
        public const int ResultShareAccept = 100;
        /// <summary>
        /// The share codes 100 and 101 differ from each other and from Android's standard OK (-1)
        /// and canceled (0) results, so a caller can tell accept, reject and an ordinary return
        /// apart.
        /// </summary>
        public const int ResultShareReject = 101;
    }
}
