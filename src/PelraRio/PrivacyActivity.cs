/*
 * Privacy policy screen that the user leaves by accepting. The accept button stores the acceptance
 * in App.UserSettings and then finishes the activity. Up navigation is swallowed, and back only
 * exits after a double press, returning Ok.
 */
using Android.App;
using Android.Content.PM;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using GarlaVia;
using System;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait)]
    public class PrivacyActivity : BaseActivity
    {
        protected override int LayoutResource => Resource.Layout.PrivacyActivity;

        protected override void SetupUI()
        {
            base.SetupUI();

            SetTitle(Resource.String.privacy_title);

            // Makes links in the privacy text respond to taps.
            FindViewById<TextView>(Resource.Id.text_privacy).MovementMethod = LinkMovementMethod.Instance;

            FindViewById<Button>(Resource.Id.button_accept).Click += HandleOkClick;
        }

        // --------------------------------------------------------------------

        public override void OnBackPressed()
        {
            // Basically we stay here until user affirms

            if (IsDoubleBackPressed(Resource.String.toast_press_back_exit, 5000))
            {
                SetResult(Result.Ok);
                base.OnBackPressed();
            }
        }

        // --------------------------------------------------------------------

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Returning true consumes the Up press so it does nothing.
                case Android.Resource.Id.Home:
                    // no back here
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        // --------------------------------------------------------------------

        private async void HandleOkClick(object sender, EventArgs e)
        {
            // Acceptance is awaited before Finish, so whatever resumes next can see the stored
            // flag.
            await App.UserSettings.SetPrivacyPolicyAccepted();
            Finish();
        }
    }
}
