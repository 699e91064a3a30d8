// Stand-in for the layout containers of Android.Widget (Mono.Android): children kept, no measuring.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>
    /// Adds no one-child check; Android's ScrollView throws on a second direct child.
    /// </summary>
    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
