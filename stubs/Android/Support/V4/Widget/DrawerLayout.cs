// Stand-in for Android.Support.V4.Widget.DrawerLayout (support library): its drawers (children with layout_gravity start/end) shown only while open.
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        static bool IsDrawer(Android.Views.View child) => child.LayoutGravity != 0;

        // Start and Left name the same side here (left-to-right).
        static int Side(int gravity) => (gravity & 0x7) == 5 ? 5 : 3;

        public override void AddView(Android.Views.View child, int index)
        {
            base.AddView(child, index);
            if (IsDrawer(child))
            {
                child.Visibility = ViewStates.Invisible;
            }
        }

        Android.Views.View Drawer(int gravity) => Children.FirstOrDefault(c => IsDrawer(c) && Side(c.LayoutGravity) == Side(gravity));

        public void OpenDrawer(int gravity)
        {
            var drawer = Drawer(gravity) ?? throw new System.InvalidOperationException("No drawer view found with gravity " + gravity);
            drawer.Visibility = ViewStates.Visible;
        }

        public void CloseDrawers()
        {
            foreach (var drawer in Children.Where(IsDrawer))
            {
                drawer.Visibility = ViewStates.Invisible;
            }
        }

        // The back key closes an open drawer (and goes no further), as Android's DrawerLayout does.
        internal bool HandleBack()
        {
            var open = Children.Any(c => IsDrawer(c) && c.Visibility == ViewStates.Visible);
            CloseDrawers();
            return open;
        }
    }
}
