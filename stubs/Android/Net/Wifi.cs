// Stand-in for Android.Net.Wifi.WifiManager (Mono.Android): the phone's Wi-Fi connection, named by the setting YESLY_WIFI_SSID.
using System;

namespace Android.Net.Wifi
{
    public sealed class WifiInfo : Java.Lang.Object
    {
        internal WifiInfo(string ssid)
        {
            SSID = ssid;
        }

        // Quoted as Android gives it; "<unknown ssid>" when not connected.
        public string SSID { get; }
    }

    public sealed class WifiManager : Java.Lang.Object
    {
        public WifiInfo ConnectionInfo
        {
            get
            {
                var ssid = Environment.GetEnvironmentVariable("YESLY_WIFI_SSID");
                return new WifiInfo(string.IsNullOrEmpty(ssid) ? "<unknown ssid>" : "\"" + ssid + "\"");
            }
        }
    }
}
