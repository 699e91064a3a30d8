using Android.App;
using Android.Content.PM;
using Android.Views;
using GarlaVia;
using Android.Widget;
using GarlaVia.Services;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CommonSuccessActivity : BaseActivity
    {
        // ------------------------------------------------------

        private void HandleScreenTouch(object sender, View.TouchEventArgs e)
        {
            this.Finish();
        }


        // --------------------------------------------------------------------

        protected override int LayoutResource => Resource.Layout.CommonSuccessActivity;
    }
}
