// Stand-in for Android.Content.PM (Permission, ScreenOrientation, LaunchMode, PackageManager) of Mono.Android.
using System;
using System.IO;
using System.Xml.Linq;

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }

        public int VersionCode { get; internal set; }

        public string VersionName { get; internal set; }
    }

    // The installed package is the app's AndroidManifest.xml shipped next to the program.
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        internal static readonly PackageInfo Manifest = Read();

        /// <summary>
        /// Without a manifest file beside the program, these fixed defaults stand. A versionCode
        /// attribute that is not an integer makes the int? cast throw.
        /// </summary>
        private static PackageInfo Read()
        {
            var info = new PackageInfo { PackageName = "com.zentavik.yesly", VersionCode = 1, VersionName = "1.0" };
            foreach (var name in new[] { "AndroidManifest.xml", "Properties/AndroidManifest.xml" })
            {
                var path = Path.Combine(AppContext.BaseDirectory, name);
                if (File.Exists(path))
                {
                    XNamespace android = "http://schemas.android.com/apk/res/android";
                    var root = XDocument.Load(path).Root;
                    info.PackageName = (string)root.Attribute("package") ?? info.PackageName;
                    info.VersionCode = (int?)root.Attribute(android + "versionCode") ?? info.VersionCode;
                    info.VersionName = (string)root.Attribute(android + "versionName") ?? info.VersionName;
                    break;
                }
            }
            return info;
        }

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // Only the app's own package counts as installed, and the flags argument is ignored.
            if (packageName != Manifest.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            return Manifest;
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}
