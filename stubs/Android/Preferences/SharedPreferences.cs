// Stand-in for the Android.Preferences namespace: PlatformService.cs names it (using Android.Preferences;) and calls nothing in it.
namespace Android.Preferences
{
    public static class PreferenceManager
    {
    }
}
