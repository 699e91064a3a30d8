/*
 * Asks the user whether to accept a plant shared with them, showing the plant name and the sender
 * from the intent extras. Accept and ignore each close the activity with their own result code
 * from Constants, so the caller can act on the choice. Leaving through the toolbar home button
 * closes without setting a result. Button handlers are attached in OnResume and removed in
 * OnPause.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using GarlaVia;


namespace PelraRio
{
    [Activity(Label = "ShareReceivedPlantActivity")]
    public class ShareReceivedPlantActivity : BaseActivity
    {
        /// <summary>
        /// The Constants codes are cast to Result so they can be passed straight to SetResult.
        /// </summary>
        private const Result AcceptResult = (Result)Constants.ResultShareAccept;
        private const Result IgnoreResult = (Result)Constants.ResultShareReject;

        private Button buttonAccept;
        private Button buttonIgnore;
        protected override int LayoutResource => Resource.Layout.ac_received_plant;

        protected override void SetupUI()
        {
            base.SetupUI();

            Toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_left);
            TextView title = FindViewById<TextView>(Resource.Id.title);

            title.Text = Intent.GetStringExtra("plantName");
            TextView text = FindViewById<TextView>(Resource.Id.text);
            // The sender's name is put into the plant_added_question string through
            // GetFormattedText.
            text.Text = UXSupport.GetFormattedText(this, Resource.String.plant_added_question, Intent.GetStringExtra("senderName"));

            buttonAccept = FindViewById<Button>(Resource.Id.button_accept);
            buttonIgnore = FindViewById<Button>(Resource.Id.button_ignore);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Paired with the removal in OnPause, so each resume leaves one handler per button.
            buttonAccept.Click += HandleButtonAcceptClick;
            buttonIgnore.Click += HandleButtonIgnoreClick;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnPause()
        {
            base.OnPause();

            buttonAccept.Click -= HandleButtonAcceptClick;
            buttonIgnore.Click -= HandleButtonIgnoreClick;
        }

        private void HandleButtonAcceptClick(object sender, EventArgs e)
        {
            SetResult(AcceptResult);
            Finish();
        }

        private void HandleButtonIgnoreClick(object sender, EventArgs e)
        {
            SetResult(IgnoreResult);
            Finish();
        }
    }
}
