/*
 * Defines the model tags as string constants that the encoders and advertisement readers switch
 * on. It also defines a per-model descriptor whose family properties group those tags, and a
 * series descriptor. Both classes implement IUIListItem, so a list shows models as items and
 * series as headers, keyed by tag or by series.
 */
using System.Collections.Generic;

namespace GarlaVia
{
    public class DeviceInfo : IUIListItem
    {
        public const string Finder1251      = "1251";
        public const string Finder1261      = "1261";
        public const string Finder1262      = "1262";
        public const string Finder12A1      = "12A1";
        public const string Finder12A2      = "12A2";
        public const string Finder1281      = "1281";
        public const string Finder1C81      = "1C81";
        public const string Finder8402      = "8402";
        public const string Finder1851      = "1851";
        public const string Finder1372      = "1372";
        public const string Finder1322      = "1322";
        public const string Finder13S2      = "13S2";
        public const string Finder1571      = "1571";
        public const string Finder1521      = "1521";
        public const string Finder1521Led   = "1521LED";
        public const string Finder1YP2      = "1YP2";
        public const string FinderGateway   = "GATEWAY";
        public const string FinderYESLY     = "YESLY";
        public const string ButtonFinder    = "FINDER";
        public const string ButtonEnocean   = "ENOCEAN";
        public const string Finder1851Demo  = "1851_demo";

        public const string HardwareNfc     = "NFC";
        public const string HardwareBle     = "BLE";

        /// <summary>
        /// Every family property compares against this value, so it must hold one of the constants
        /// above to match.
        /// </summary>
        public string Tag { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Series { get; set; }
        public string Hardware { get; set; }
        public bool IsHardwareAvailable { get; set; }
        public bool IsDemo { get; set; }
        public int ResourceId { get; set; }

        public bool Is1251Family => Tag == Finder1251;
        public bool Is1281Family => Tag == Finder1281;
        public bool Is12AxFamily => Tag == Finder12A1 || Tag == Finder12A2;
        public bool Is126xFamily => Tag == Finder1261 || Tag == Finder1262;
        public bool Is8402Family => Tag == Finder8402;
        public bool Is1851Family => Tag == Finder1851;
        public bool IsClimaFamily => Tag == Finder1C81;

        public bool Is13xxFamily => Is13xxFamilyTag(Tag);
        public bool Is15xxFamily => Is15xxFamilyTag(Tag);
        public bool Is1YxxFamily => Tag == Finder1YP2;

        /// <summary>
        /// The YESLY family covers the YESLY tag, the gateway and every 13xx, 15xx and 1YP2 tag.
        /// </summary>
        public bool IsYeslyFamily => Tag == FinderYESLY || IsYeslyDevice || IsYeslyGateway;
        public bool IsYeslyGateway => Tag == FinderGateway;
        public bool IsYeslyDevice => Is13xxFamily || Is15xxFamily || Is1YxxFamily;

        public static bool Is13xxFamilyTag(string tag)
        {
            return
                tag == Finder1372 ||
                tag == Finder1322 ||
                tag == Finder13S2;
        }

        public static bool Is15xxFamilyTag(string tag)
        {
            return
                tag == Finder1571 ||
                tag == Finder1521 ||
                tag == Finder1521Led;
        }

        public static bool IsFinderGatewayTag(string tag)
        {
            return tag == FinderGateway;
        }

        /// <summary>
        /// Only 1YP2 counts as a button. Asking for ButtonsConfigurationSupport also requires
        /// firmware 4 or higher, so a null firmwareVersion or firmware 3 gives false. Any other
        /// feature value returns true for 1YP2.
        /// </summary>
        public static bool IsFinderButtonTag(string tag, Device1YxxFeatures checkFeature = Device1YxxFeatures.None, int? firmwareVersion = null)
        {
            switch (tag)
            {
                case Finder1YP2:
                    if (checkFeature == Device1YxxFeatures.ButtonsConfigurationSupport)
                    {
                        return firmwareVersion >= 4;
                    }
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Items are identified by their tag, and UpdateId is null.
        /// </summary>
        public string Id => Tag;
        public string UpdateId => null;
        public string UIItemType => UIListItemType.LocalizableItem;
        public string UITitle => Name;
        public string UIText => Description;
        public string UIIcon => null;
        public string UIColor => null;
        public string UIAction => @"chevron_right";
        public bool UISelectedState { get; set; }
    }

    public class DeviceFamilyInfo : IUIListItem
    {
        public string Series { get; set; }
        public string Hardware { get; set; }
        public bool IsHardwareAvailable { get; set; }
        public IList<DeviceInfo> Devices { get; set; }
        public int ResourceId { get; set; }

        /// <summary>
        /// Series headers use the series as id and the Hardware value as icon.
        /// </summary>
        public string Id => Series;
        public string UpdateId => null;
        public string UIItemType => UIListItemType.LocalizableHeader;
        public string UITitle => Series;
        public string UIText => null;
        public string UIIcon => Hardware;
        public string UIColor => null;
        public string UIAction => null;
        public bool UISelectedState { get; set; }
    }
}
