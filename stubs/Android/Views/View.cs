// Stand-in for Android.Views.View and ViewGroup (Mono.Android).
using System;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    public partial class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        /// <summary>
        /// attrs is ignored here, unlike Android, which reads the view's attributes in this
        /// constructor.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        public View(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public Context Context { get; private set; }
    }

    public partial class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        public ViewGroup(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }
    }
}

namespace Android.Util
{
    // The attributes of a view's element in a layout file.
    public partial interface IAttributeSet
    {
    }
}
