/*
 * Devices keeps one static table of device descriptors and hands out fresh DeviceInfo copies built
 * from it. GetDevices filters that table by whether the platform can use each device's hardware,
 * and translates the name, description and series keys through the platform. GetDeviceFamilies
 * groups the output of GetDevices. The platform-aware GetDevice builds the same localized
 * projection for a single tag, while the tag-only overload returns the raw resource keys.
 * isHardwareAvailable is the single rule that decides which hardware kinds each platform name
 * supports.
 */
namespace GarlaVia
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>Utilities for handling devices.</summary>
    public static class Devices
    {
        /// <summary>Gets the device families.</summary>
        ///
        /// <param name="platform">         The platform.</param>
        /// <param name="includeUnsupported">True to include, false to exclude the unsupported.</param>
        ///
        /// <returns>An enumerator that allows foreach to be used to process the device families.</returns>
        public static IEnumerable<DeviceFamilyInfo> GetDeviceFamilies(IPlatform platform, bool includeUnsupported = false)
        {
            if (platform == null)
            {
                throw new System.ArgumentNullException("platform");
            }

            // The grouping key is an anonymous type, so groups match by the values of its three
            // fields. Series is already the localized text from GetDevices, so grouping uses the
            // translated string rather than the key. The query is deferred: localization runs
            // again on every enumeration. Each group's devices are copied into an array.
            return GetDevices(platform, includeUnsupported)
                .GroupBy(x => new { x.Series, x.Hardware, x.IsHardwareAvailable })
                .Select(x => new DeviceFamilyInfo
                {
                    Series = x.Key.Series,
                    Hardware = x.Key.Hardware,
                    IsHardwareAvailable = x.Key.IsHardwareAvailable,
                    Devices = x.ToArray(),
                });
        }

        /// <summary>Gets the supported devices.</summary>
        ///
        /// <param name="platform">         The platform.</param>
        /// <param name="includeUnsupported">True to include, false to exclude the unsupported.</param>
        ///
        /// <returns>The devices.</returns>
        public static IEnumerable<DeviceInfo> GetDevices(IPlatform platform, bool includeUnsupported = false)
        {
            if (platform == null)
            {
                throw new System.ArgumentNullException("platform");
            }

            // isHardwareAvailable is checked first, so with includeUnsupported false only usable
            // entries pass. It is evaluated again for the IsHardwareAvailable field so callers can
            // tell which included entries cannot be used. For example, on iOS with
            // includeUnsupported true, tag 1251 (NFC) is returned with IsHardwareAvailable false.
            return from x in devices
                   where isHardwareAvailable(platform, x) || includeUnsupported
                   select new DeviceInfo
                   {
                       // Each enumeration builds new DeviceInfo objects, so callers that change
                       // them never alter the static table.
                       Tag = x.Tag,
                       Name = platform.GetLocalizedStringName(x.Name),
                       Description = platform.GetLocalizedStringName(x.Description),
                       Series = platform.GetLocalizedStringName(x.Series),
                       Hardware = x.Hardware,
                       IsHardwareAvailable = isHardwareAvailable(platform, x),
                       IsDemo = x.IsDemo,
                   };
        }

        /// <summary>Gets a supported device's information.</summary>
        ///
        /// <param name="platform">The platform.</param>
        /// <param name="tag">     The tag.</param>
        ///
        /// <returns>The device info.</returns>
        public static DeviceInfo GetDevice(IPlatform platform, string tag)
        {
            if (platform == null)
            {
                throw new System.ArgumentNullException("platform");
            }

            if (tag == null)
            {
                throw new System.ArgumentNullException("tag");
            }

            // SingleOrDefault returns null for an unknown tag and would throw if two table entries
            // shared a tag. Matching is exact and case-sensitive, so "1851" and "1851_demo" remain
            // separate entries.
            return (from x in devices
                    where x.Tag == tag
                    select new DeviceInfo
                    {
                        Tag = x.Tag,
                        Name = platform.GetLocalizedStringName(x.Name),
                        Description = platform.GetLocalizedStringName(x.Description),
                        Series = platform.GetLocalizedStringName(x.Series),
                        Hardware = x.Hardware,
                        IsHardwareAvailable = isHardwareAvailable(platform, x),
                        IsDemo = x.IsDemo,
                    }).SingleOrDefault();
        }

        /// <summary>Gets a supported device's information.</summary>
        ///
        /// <param name="tag">The tag.</param>
        ///
        /// <returns>The device info.</returns>
        public static DeviceInfo GetDevice(string tag)
        {
            if (tag == null)
            {
                throw new System.ArgumentNullException("tag");
            }

            // No platform is available here, so Name, Description and Series stay as resource
            // keys, for example "device_1372_name". IsHardwareAvailable is not assigned by this
            // overload.
            return (from x in devices
                    where x.Tag == tag
                    select new DeviceInfo
                    {
                        Tag = x.Tag,
                        Name = x.Name,
                        Description = x.Description,
                        Series = x.Series,
                        Hardware = x.Hardware,
                        IsDemo = x.IsDemo,
                    }).SingleOrDefault();
        }

        /// <summary>Is hardware available.</summary>
        ///
        /// <param name="platform">The platform.</param>
        /// <param name="info">    The information.</param>
        ///
        /// <returns>True if the device's hardware is available on the platform, false if not.</returns>
        static bool isHardwareAvailable(IPlatform platform, DeviceInfo info)
        {
            // NFC counts as available only when the platform name is "Android", and BLE when it is
            // "Android" or "iOS". Any other hardware string or platform name gives false; for
            // example, NFC on "iOS" is false.
            return ((info.Hardware == "NFC") && (platform.Name == "Android")) ||
                ((info.Hardware == "BLE") && ((platform.Name == "Android") || (platform.Name == "iOS")));
        }

        /// <summary>The device information.</summary>
        static readonly DeviceInfo[] devices =
        {
            new DeviceInfo { Tag = "1YP2", Name = "device_1YP2_name", Description = "device_1YP2_description", Series = "device_serie_yesly", Hardware = "BLE" },
            new DeviceInfo { Tag = "1372", Name = "device_1372_name", Description = "device_1372_description", Series = "device_serie_yesly", Hardware = "BLE" },
            new DeviceInfo { Tag = "1322", Name = "device_1322_name", Description = "device_1322_description", Series = "device_serie_yesly", Hardware = "BLE" },
            new DeviceInfo { Tag = "13S2", Name = "device_13S2_name", Description = "device_13S2_description", Series = "device_serie_yesly", Hardware = "BLE" },
            new DeviceInfo { Tag = "1571", Name = "device_1571_name", Description = "device_1571_description", Series = "device_serie_yesly", Hardware = "BLE" },
            new DeviceInfo { Tag = "1521", Name = "device_1521_name", Description = "device_1521_description", Series = "device_serie_yesly", Hardware = "BLE" },
            new DeviceInfo { Tag = "1521LED", Name = "device_1521LED_name", Description = "device_1521LED_description", Series = "device_serie_yesly", Hardware = "BLE" },
            new DeviceInfo { Tag = "1251", Name = "device_1251_name", Description = "device_1251_description", Series = "device_serie_12", Hardware = "NFC" },
            new DeviceInfo { Tag = "1281", Name = "device_1281_name", Description = "device_1281_description", Series = "device_serie_12", Hardware = "NFC" },
            new DeviceInfo { Tag = "1261", Name = "device_1261_name", Description = "device_1261_description", Series = "device_serie_12", Hardware = "NFC" },
            new DeviceInfo { Tag = "1262", Name = "device_1262_name", Description = "device_1262_description", Series = "device_serie_12", Hardware = "NFC" },
            new DeviceInfo { Tag = "12A1", Name = "device_12A1_name", Description = "device_12A1_description", Series = "device_serie_12", Hardware = "NFC" },
            new DeviceInfo { Tag = "12A2", Name = "device_12A2_name", Description = "device_12A2_description", Series = "device_serie_12", Hardware = "NFC" },
            new DeviceInfo { Tag = "8402", Name = "device_8402_name", Description = "device_8402_description", Series = "device_serie_84", Hardware = "NFC" },
            new DeviceInfo { Tag = "1851", Name = "device_1851_name", Description = "device_1851_description", Series = "device_serie_18", Hardware = "BLE" },
            new DeviceInfo { Tag = "1851_demo", Name = "device_1851_demo_name", Description = "device_1851_demo_description", Series = "device_serie_18", Hardware = "BLE", IsDemo = true },
        };
    }
}
