// Stand-in for Android.Content.Context and its wrappers (Mono.Android).
using System;

namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        protected Context()
        {
        }

        protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }
    }

    public partial class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        public ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }
    }
}

namespace Android.Views
{
    public partial class ContextThemeWrapper : Android.Content.ContextWrapper
    {
    }
}
