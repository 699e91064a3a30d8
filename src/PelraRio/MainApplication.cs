/*
 * Android application class that sets up the current-activity plugin and then the shared App layer
 * when the process starts.
 */
using Android.App;
using Android.Runtime;
using Java.Lang;

namespace PelraRio
{
    [Application(Debuggable = false)]
    public class MainApplication : Application
    {
        /// <summary>
        /// Xamarin.Android needs this handle-and-ownership constructor to wrap the Java-side
        /// instance.
        /// </summary>
        public MainApplication(System.IntPtr handle, JniHandleOwnership transfer)
          :base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // Receives the application before App.Initialize runs, so the plugin is set up first.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this);
            App.Initialize();
        }
    }
}
