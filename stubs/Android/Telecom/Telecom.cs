// Stand-in for Android.Telecom: ShareSuccessActivity imports the namespace without using it; its telecom manager keeps the name real.
namespace Android.Telecom
{
    public sealed class TelecomManager : Java.Lang.Object
    {
    }
}
