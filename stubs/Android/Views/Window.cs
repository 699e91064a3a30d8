// Stand-in for Android.Views.Window (Mono.Android): the activity window's flags and features.
using System;
using Android.Content;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80
    }

    public enum WindowFeatures
    {
        NoTitle = 1
    }

    public class Window : Java.Lang.Object
    {
        public Window(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public WindowManagerFlags Flags { get; private set; }

        /// <summary>
        /// Only records the bit; Android also applies it to the live window.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }
}
