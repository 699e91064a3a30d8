/*
 * Asks the user to update the app. One button opens the app's store page; unless the version check
 * is blocking, a second button just closes this screen.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Net;


namespace PelraRio
{
    [Activity(Label = "@string/app_name", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class VersionCheckActivity : BaseActivity
    {
        protected override int LayoutResource => Resource.Layout.ac_version_check;

        protected override void SetupUI()
        {
            base.SetupUI();

            Button storeButton = FindViewById<Button>(Resource.Id.ok_btn);
            storeButton.Click += ButtonStoreHandle;
            var btnContinue = FindViewById<Button>(Resource.Id.secondary_btn);
            btnContinue.Click += ButtonContinueHandle;
            
            // When IsBlocking is set, the continue button is hidden, so the store button is the
            // only button left.
            if(App.VersionCheck.IsBlocking)
            {
                btnContinue.Visibility = Android.Views.ViewStates.Invisible;
            }
        }

        private void ButtonStoreHandle(object sender, System.EventArgs e)
        {
            var intent = new Intent(Intent.ActionView);
            intent.SetData(Uri.Parse("https://play.google.com/store/apps/details?id=com.zentavik.PelraRio"));
            // Limiting the intent to the store app's package opens the listing there instead of
            // offering a choice of apps.
            intent.SetPackage("com.android.vending");
            this.StartActivity(intent);
        }

        private void ButtonContinueHandle(object sender, System.EventArgs e)
        {
            this.Finish();
        } 
    }
}
