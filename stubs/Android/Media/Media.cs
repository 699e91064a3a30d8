// Stand-in for Android.Media: three screens import the namespace without using it; its audio manager keeps the name real.
namespace Android.Media
{
    public sealed class AudioManager : Java.Lang.Object
    {
    }
}
