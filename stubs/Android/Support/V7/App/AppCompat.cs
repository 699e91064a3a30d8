// Stand-in for Android.Support.V7.App (AppCompatActivity, ActionBar, AlertDialog) of the support library.
using Android.Content;
using Android.Support.V4.App;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        // The toolbar becomes the action bar: its title follows the activity's, its navigation button is the Home item.
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
            if (toolbar != null)
            {
                toolbar.Title ??= Title;
                toolbar.DefaultNavigationClick = () => OnOptionsItemSelected(new Android.Views.MenuItem(Android.Resource.Id.Home, "Home"));
            }
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        private readonly Android.Support.V7.Widget.Toolbar toolbar;

        internal ActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            this.toolbar = toolbar;
        }

        // A hidden title leaves the toolbar without one.
        public void SetDisplayShowTitleEnabled(bool showTitle)
        {
            if (!showTitle)
            {
                toolbar.Title = null;
            }
        }

        // The up arrow is the toolbar's navigation button.
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => toolbar.NavigationIcon = showHomeAsUp ? toolbar.NavigationIcon ?? new Android.Graphics.Drawables.Drawable() : null;
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        protected AlertDialog(Context context) : base(context)
        {
        }

        public new class Builder : Android.App.AlertDialog.Builder
        {
            public Builder(Context context) : base(context)
            {
            }

            protected override Android.App.AlertDialog NewDialog() => new AlertDialog(Context);

            public new AlertDialog Create() => (AlertDialog)base.Create();

            public new AlertDialog Show() => (AlertDialog)base.Show();
        }
    }
}
