// Stand-in for Android.App.Activity and Android.App.Application (Mono.Android).
using System;
using Android.Content;

namespace Android.App
{
    public partial class Activity : Android.Views.ContextThemeWrapper
    {
    }

    public partial class Application : ContextWrapper
    {
        public Application()
        {
        }

        /// <summary>
        /// This stub ignores both arguments, whereas Mono.Android's constructor binds the new
        /// object to the given Java handle.
        /// </summary>
        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }
    }
}
