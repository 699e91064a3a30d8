/*
 * Start page of the update flow, showing the gateway's current version and a check button. The
 * button asks the activity for an update: with none it switches itself to the up-to-date state,
 * and with one it hands over to the new-version page. IsUpdated, also set by the activity after a
 * successful apply, chooses which of the two states is drawn.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace PelraRio
{
    public class GatewayUpdateCheckFragment : GarlaVia.BaseFragment
    {
        private TextView title;
        private TextView versionNumber;
        private Button buttonCheck;
        private ImageView icon;

        public bool IsUpdated { get; set; } = false;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var itemView = inflater.Inflate(Resource.Layout.fragment_gateway_update_check, container, false);
            this.title = itemView.FindViewById<TextView>(Resource.Id.textview_title);
            this.versionNumber = itemView.FindViewById<TextView>(Resource.Id.gateway_version);
            this.buttonCheck = itemView.FindViewById<Button>(Resource.Id.button_check);
            this.icon = itemView.FindViewById<ImageView>(Resource.Id.dialog_icon);
            UpdateUI();
            return itemView;
        }

        public override void OnPause()
        {
            base.OnPause();
            // Detaching here and attaching in OnResume keeps exactly one click handler on the
            // button per resume.
            this.buttonCheck.Click -= HandleCheck;
        }

        public override void OnResume()
        {
            base.OnResume();
            this.buttonCheck.Click += HandleCheck;
        }

        /// <summary>
        /// Also called by GatewayUpdateActivity when a new gateway version arrives, so it runs on
        /// an already shown view too.
        /// </summary>
        public void UpdateUI()
        {
            var activity = this.Activity as GatewayUpdateActivity;
            if (activity != null)
                this.versionNumber.Text = GarlaVia.UXSupport.GetFormattedText(activity, Resource.String.gateway_update_current_version, activity.GatewayVersion);
            
            if (this.IsUpdated)
            {
                this.title.Visibility = ViewStates.Visible;
                this.title.SetText(Resource.String.gateway_update_uptodate);
                this.icon.SetImageResource(Resource.Drawable.ic_check_48px);
            }
            else
            {
                this.title.Visibility = ViewStates.Invisible;
                this.icon.SetImageResource(Resource.Drawable.ic_cloud_download_48px);
            }
        }

        private async void HandleCheck(object sender, EventArgs e)
        {
            var activity = this.Activity as GatewayUpdateActivity;
            if (activity != null)
            {
                // Shows a verifying title while the check is awaited.
                this.title.Visibility = ViewStates.Visible;
                this.title.SetText(Resource.String.gateway_update_verify_title);
                bool res = await activity.CheckForUpdates();
                // False covers both no update and a failed request, and both are shown as up to
                // date.
                if (!res) 
                {
                    this.IsUpdated = true;
                    UpdateUI();
                }
                else
                {
                    this.IsUpdated = false;
                    activity.ShowNewVersionFragment();
                }
            }
        }
    }
}
