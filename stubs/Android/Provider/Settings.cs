// Stand-in for Android.Provider: BluetoothService.cs imports the namespace without using it; Settings keeps the name real.
namespace Android.Provider
{
    public static class Settings
    {
    }
}
