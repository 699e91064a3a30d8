// Stand-in for Xamarin.Essentials (Platform, Connectivity, DeviceInfo) on this machine.
using System;
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        // Nothing to hook: the services below read the machine directly.
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    // The phone reaches the cloud over loopback, which never drops, so the access stays Internet and never changes.
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    public static class DeviceInfo
    {
        public static string Manufacturer => "YESLY";

        public static string Model => "Phone stand-in (" + Environment.OSVersion.Platform + ")";

        public static string Name => Environment.MachineName;
    }
}
