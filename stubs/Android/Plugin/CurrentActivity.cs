// Stand-in for Plugin.CurrentActivity: the app only initialises it (MainApplication) and never asks for the current activity.
using Android.App;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        void Init(Application application);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            /// <summary>
            /// Empty here; the plugin starts tracking activities.
            /// </summary>
            public void Init(Application application)
            {
            }
        }
    }
}
