/*
 * Android activity that shows a fixed share-success message and the address passed in the starting
 * intent's "email" extra, then closes itself after a short delay. The layout comes from
 * LayoutResource, which the base activity is expected to use during base.OnCreate, so the views
 * can only be looked up after that call.
 */
using System;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using Android.Telecom;
using GarlaVia;

namespace PelraRio.Sharing
{
    [Activity(Label = "ShareSuccessActivity",ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait)]
    public class ShareSuccessActivity : BaseActivity
    {
        TextView Email;
        TextView Message;

        protected override int LayoutResource => Resource.Layout.share_success;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create your application here
            Message = FindViewById<TextView>(Resource.Id.share_success_message);
            Email = FindViewById<TextView>(Resource.Id.share_email_address);
            Message.Text = this.GetText(Resource.String.plant_share_success);
            Email.Text = this.Intent.GetStringExtra("email");
            // StartTimer is async void, so OnCreate does not wait for it; about 1.8 seconds later
            // Finish closes the activity.
            StartTimer();
        }


        protected override void OnResume()
        {
            base.OnResume();
        }

        private async void StartTimer()
        {
            await System.Threading.Tasks.Task.Delay(1800);
            this.Finish();
        }
    }
}
