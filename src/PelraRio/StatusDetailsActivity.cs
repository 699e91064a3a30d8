/*
 * Portrait screen with a close icon in its toolbar; the toolbar's home button finishes the
 * activity.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait)]
    public class StatusDetailsActivity : BaseActivity
    {

        protected override int LayoutResource
        {
            get { return Resource.Layout.status_details; }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetupUI();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The navigation icon set in SetupUI is reported as the Home item, so tapping the
            // close icon ends this screen.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void SetupUI()
        {
            base.SetupUI();
            this.Toolbar.SetNavigationIcon(Resource.Drawable.ic_close_white_24dp);
            this.SetTitle(Resource.String.status_details_title, true);
        }
    }
}
