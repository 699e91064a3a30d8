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
            var activity = this.Activity as GatewaySetupActivity;
            activity?.SelectWifiNetwork();
            var activity2 = this.Activity as GatewayWifiSetupActivity;
            activity2?.SelectWifiNetwork();
        }

        private void HandlePasswordChanged(object sender, EventArgs e)
        {
            var activity = this.Activity as GatewaySetupActivity;
            activity?.SetWifiNetwork(null, this.wifiPassword.EditText.Text);
            var activity2 = this.Activity as GatewayWifiSetupActivity;
            activity2?.SetWifiNetwork(null, this.wifiPassword.EditText.Text);
        }

        private void UpdateUI()
        {
            var activity = this.Activity as GatewaySetupActivity;
            if (activity != null)
            {
                this.wifiName.EditText.Text = activity.WifiSsid;
                this.wifiPassword.EditText.Text = activity.WifiPassword;
            }
            var activity2 = this.Activity as GatewayWifiSetupActivity;
            if (activity2 != null)
            {
                this.wifiName.EditText.Text = activity2.WifiSsid;
                this.wifiPassword.EditText.Text = activity2.WifiPassword;
            }
        }
    }
}
