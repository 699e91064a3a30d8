/*
 * Wi-Fi form used inside either GatewaySetupActivity or GatewayWifiSetupActivity. Each handler
 * casts the host activity to both types and talks to whichever matches: the list button asks it to
 * choose a network, each password edit is passed on to it, and each resume fills both fields from
 * its stored SSID and password. The SSID field is only ever filled from the activity here, never
 * sent back.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Text;
using GarlaVia;
using Android.Support.Design.Widget;

namespace PelraRio
{
    public class GatewayWifiFragment : BaseFragment
    {
        private TextView title;
        private TextView text;
        private TextInputLayout wifiName;
        private TextInputLayout wifiPassword;
        private Button selectWifiButton;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var itemView = inflater.Inflate(Resource.Layout.fragment_gateway_wifi, container, false);
            this.title = itemView.FindViewById<TextView>(Resource.Id.textview_title);
            this.text = itemView.FindViewById<TextView>(Resource.Id.textview_text);
            this.wifiName = itemView.FindViewById<TextInputLayout>(Resource.Id.wifi_ssid_input_include);
            this.selectWifiButton = itemView.FindViewById<Button>(Resource.Id.select_from_list_button);
            this.selectWifiButton.Click += HandleWifiButtonClick;

            this.wifiPassword = itemView.FindViewById<TextInputLayout>(Resource.Id.wifi_password_input_include);
            // Fires after every change, including text set by UpdateUI.
            this.wifiPassword.EditText.AfterTextChanged += HandlePasswordChanged;

            return itemView;
        }

        public override void OnResume()
        {
            base.OnResume();
            UpdateUI();
        }

        private void HandleWifiButtonClick(object sender, EventArgs e)
        {
            var setupActivity = this.Activity as GatewaySetupActivity;
            setupActivity?.SelectWifiNetwork();
            var wifiSetupActivity = this.Activity as GatewayWifiSetupActivity;
            wifiSetupActivity?.SelectWifiNetwork();
        }

        private void HandlePasswordChanged(object sender, EventArgs e)
        {
            var setupActivity = this.Activity as GatewaySetupActivity;
            // Sends null for the SSID together with the new password.
            setupActivity?.SetWifiNetwork(null, this.wifiPassword.EditText.Text);
            var wifiSetupActivity = this.Activity as GatewayWifiSetupActivity;
            wifiSetupActivity?.SetWifiNetwork(null, this.wifiPassword.EditText.Text);
        }

        private void UpdateUI()
        {
            var setupActivity = this.Activity as GatewaySetupActivity;
            if (setupActivity != null)
            {
                // Setting the password below raises AfterTextChanged, so HandlePasswordChanged
                // sends the same value back to the activity.
                this.wifiName.EditText.Text = setupActivity.WifiSsid;
                this.wifiPassword.EditText.Text = setupActivity.WifiPassword;
            }
            var wifiSetupActivity = this.Activity as GatewayWifiSetupActivity;
            if (wifiSetupActivity != null)
            {
                this.wifiName.EditText.Text = wifiSetupActivity.WifiSsid;
                this.wifiPassword.EditText.Text = wifiSetupActivity.WifiPassword;
            }
        }
    }
}
