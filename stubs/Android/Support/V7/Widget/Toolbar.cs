// Stand-in for Android.Support.V7.Widget.Toolbar (support library).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string Title { get; set; }

        public Drawable NavigationIcon { get; set; }

        public void SetNavigationIcon(int resId) => NavigationIcon = resId == 0 ? null : Drawable.FromResource(resId);

        public class NavigationClickEventArgs : EventArgs
        {
        }

        public event EventHandler<NavigationClickEventArgs> NavigationClick;

        // What a tap on the navigation button does when the app set no NavigationClick (the action bar's Home item).
        internal Action DefaultNavigationClick { get; set; }

        // Stand-in only, for the phone program: taps the navigation button; false when there is none.
        public bool PerformNavigationClick()
        {
            if (NavigationIcon == null)
            {
                return false;
            }
            if (NavigationClick != null)
            {
                NavigationClick(this, new NavigationClickEventArgs());
            }
            else
            {
                DefaultNavigationClick?.Invoke();
            }
            return true;
        }

        internal override void DescribeState(List<string> parts)
        {
            parts.Add("\"" + Title + "\"");
        }
    }
}
