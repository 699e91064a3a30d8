/*
 * Shows a success layout that closes itself as soon as the user touches anywhere on its root view.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using GarlaVia;
using Android.Widget;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CommonSuccessActivity : BaseActivity
    {
        // ------------------------------------------------------

        protected override void SetupUI()
        {
            base.SetupUI();
            // Any touch event on the success layout, including the first down event, finishes the
            // activity.
            FindViewById(Resource.Id.layoutSuccess).Touch += HandleScreenTouch;
        }

        private void HandleScreenTouch(object sender, View.TouchEventArgs e)
        {
            this.Finish();
        }


        // --------------------------------------------------------------------

        protected override int LayoutResource => Resource.Layout.CommonSuccessActivity;
    }
}
