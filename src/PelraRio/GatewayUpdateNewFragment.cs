/*
 * Shows the firmware version offered by the server and opens the download page when its button is
 * pressed. When the offered version equals the gateway's current one, the title and name switch to
 * reinstall texts.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace PelraRio
{
    public class GatewayUpdateNewFragment : GarlaVia.BaseFragment
    {
        private TextView title;
        private TextView versionNumber;
        private TextView versionName;
        private Button buttonDownload;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var itemView = inflater.Inflate(Resource.Layout.fragment_gateway_update_new, container, false);
            this.title = itemView.FindViewById<TextView>(Resource.Id.textview_title);
            this.versionName = itemView.FindViewById<TextView>(Resource.Id.gateway_new_version_name);
            this.versionNumber = itemView.FindViewById<TextView>(Resource.Id.gateway_version);
            this.buttonDownload = itemView.FindViewById<Button>(Resource.Id.button_check);
            SetupUI();
            return itemView;
        }

        private void SetupUI()
        {
            var act = this.Activity as GatewayUpdateActivity;
            if (act != null)
            {
                // Relies on FirmwareUpdate having been set by a successful CheckForUpdates.
                if (act.GatewayVersion == act.FirmwareUpdate.VersionNumber)
                {
                    this.title.SetText(Resource.String.gateway_update_reinstall);
                    this.versionName.SetText(Resource.String.gateway_update_new_version_name_reinstall);
                }
                this.versionNumber.Text = act.FirmwareUpdate.VersionNumber.ToString();
            }
            // Attached once per created view, since SetupUI runs from OnCreateView.
            this.buttonDownload.Click += HandleDownload;
        }

        private void HandleDownload(object sender, EventArgs e)
        {
            var act = this.Activity as GatewayUpdateActivity;
            if (act != null)
                act.ShowDownloadingFragment();
        }
    }
}
