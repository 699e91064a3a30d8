/*
 * Shows one gateway's management screen and keeps the gateway awake over Bluetooth LE while the
 * screen is in front. SetupData reads the gateway handle and device address from the intent and
 * builds the view model. OnResume checks the hardware, starts the BLE scanner, begins a keep-awake
 * loop, loads the gateway and refreshes the screen. A scan result from the matching gateway
 * records its Bluetooth address, and the Wi-Fi settings button appears only once that address is
 * known. OnPause stops the scanner and drops pending keep-awake posts, which ends the loop until
 * the next resume.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.Constraints;
using Android.Views;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio
{
    [Activity(Label = "GatewayDetailsActivity")]
    public class GatewayDetailsActivity : BaseActivity
    {
        /// <summary>
        /// Kept as fields because the click handlers and UpdateUI use them after SetupUI; the other
        /// entry buttons are only looked up locally.
        /// </summary>
        private ConstraintLayout updatesButton;
        private ConstraintLayout wifiSettingsButton;

        private GatewayViewModel model;
        /// <summary>
        /// Bluetooth address taken from scan results; it stays null until HandleScanResultReceived
        /// matches the gateway, and UpdateUI shows the Wi-Fi button only when it is set.
        /// </summary>
        private string gatewayBleAddress = null;
        /// <summary>
        /// Device address from the intent, compared against each scan result and sent in the awake
        /// message.
        /// </summary>
        private string gatewayDeviceAddress = null;

        /// <summary>
        /// Created lazily on the first KeepAwake pass and reused afterwards.
        /// </summary>
        private IHardwareBleAdvertiser advertiser;
        /// <summary>
        /// Handler the keep-awake loop posts to; null means no loop is scheduled.
        /// </summary>
        private Handler keepAwakeHandler;

        protected override int LayoutResource => Resource.Layout.activity_gateway_detail;

        protected override void OnPause()
        {
            base.OnPause();
            BleScannerPause();
            // Removing every pending callback stops the 12-second KeepAwake repost chain while the
            // activity is paused.
            keepAwakeHandler?.RemoveCallbacksAndMessages(null);
        }

        protected override async void OnResume()
        {
            base.OnResume();

            await App.Hardware.CheckHardware(this);

            // Leaves early with a finish and a toast when Bluetooth is off or the scanner cannot
            // be resumed, so nothing below runs without a working scanner.
            bool cancel = !App.Hardware.IsBluetoothEnabled;
            if (!cancel)
                cancel = !await BleScannerResume(HandleScanResultReceived);

            if (cancel)
            {
                this.Finish();
                ShowToast(Resource.String.error_gateway_no_bluetooth_feature);
                return;
            }

            // KeepAwake runs before UpdateData, so the first pass may skip the awake message while
            // the model has no gateway yet; the pass 12 seconds later retries.
            await KeepAwake();
            await UpdateData();
            UpdateUI();
        }

        /// <summary>
        /// Re-posts itself every 12000 ms while CanUpdateUI holds; when it does not,
        /// keepAwakeHandler becomes null and the chain stops. An awake message goes out only when
        /// the advertiser is idle and the gateway is loaded, so overlapping sends are skipped
        /// rather than queued.
        /// </summary>
        private async Task KeepAwake()
        {
            Handler handler = null;
            if (CanUpdateUI)
            {
                if (advertiser == null)
                    advertiser = await App.Hardware.CreateBleAdvertiser(this);
                if (!advertiser.IsSending && this.model.UIGateway != null)
                    await advertiser.SendAwake(new Device {Address = this.gatewayDeviceAddress}, 3, 800);
                // Reuses the existing handler so that OnPause's RemoveCallbacksAndMessages reaches
                // every post.
                handler = keepAwakeHandler ?? new Handler();
                handler.PostDelayed(async () => await KeepAwake(), 12000);
            }
            keepAwakeHandler = handler;
        }

        private void HandleScanResultReceived(object sender, ScanResultEventArgs e)
        {
            // Accepts only a direct advertisement from this gateway, not one relayed by a
            // repeater, and only after the gateway is loaded.
            if (e.Device.Tag == DeviceInfo.FinderGateway && 
                e.Device.Address == this.gatewayDeviceAddress && 
                e.IsRepeater == false && this.model.UIGateway != null)
            {
                // The platform ScanResult's device address is the Bluetooth address, kept apart
                // from the gateway's own device address.
                this.gatewayBleAddress = ((ScanResult)e.Result).Device.Address;
                UpdateUI();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                this.Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void SetupUI()
        {
            base.SetupUI();
            Toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_back_white_24dp);

            // Data, features and details entries get their titles but are hidden, so only updates
            // and Wi-Fi can be reached.
            var dataButton = FindViewById<ConstraintLayout>(Resource.Id.button_data);
            var dataTitle = dataButton.FindViewById<TextView>(Resource.Id.textview_title);
            dataTitle.Text = this.Resources.GetText(Resource.String.data_manage_button);
            dataButton.Visibility = ViewStates.Gone;

            var featuresButton = FindViewById<ConstraintLayout>(Resource.Id.button_features);
            var featuresTitle = featuresButton.FindViewById<TextView>(Resource.Id.textview_title);
            featuresTitle.Text = this.Resources.GetText(Resource.String.features_manage_button);
            featuresButton.Visibility = ViewStates.Gone;

            var detailsButton = FindViewById<ConstraintLayout>(Resource.Id.button_details);
            var detailsTitle = detailsButton.FindViewById<TextView>(Resource.Id.textview_title);
            detailsTitle.Text = this.Resources.GetText(Resource.String.details_manage_button);
            detailsButton.Visibility = ViewStates.Gone;

            this.updatesButton = FindViewById<ConstraintLayout>(Resource.Id.button_fwupdate);
            this.updatesButton.FindViewById<TextView>(Resource.Id.textview_title).Text = this.Resources.GetText(Resource.String.fwupdate_manage_button);
            // Reads the loaded gateway at click time, so it relies on UIGateway being set by then.
            this.updatesButton.Click += (sender, e) => {
                var intent = new Intent(this, typeof(GatewayUpdateActivity));
                intent.PutExtra(Constants.GatewayHandle, this.model.UIGateway.Handle);
                intent.PutExtra(Constants.DeviceAddress, this.model.UIGateway.Device.Address);
                this.StartActivity(intent);
            };

            this.wifiSettingsButton = FindViewById<ConstraintLayout>(Resource.Id.button_wifi);
            this.wifiSettingsButton.FindViewById<TextView>(Resource.Id.textview_title).Text = this.Resources.GetText(Resource.String.wifi_manage_button);
            this.wifiSettingsButton.Click += WifiSettingsButtonHandler;
            this.wifiSettingsButton.Visibility = ViewStates.Gone;
        }

        private void WifiSettingsButtonHandler(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(GatewayWifiSetupActivity));
            // Passes the plant handle, the scanned Bluetooth address and the device address on to
            // the Wi-Fi setup screen.
            intent.PutExtra(Constants.PlantHandle, this.model.UIGateway.Device.PlantHandle);
            intent.PutExtra(Constants.BleAddress, this.gatewayBleAddress);
            intent.PutExtra(Constants.DeviceAddress, this.model.UIGateway.Device.Address);
            this.StartActivity(intent);
        }

        protected override void SetupData()
        {
            this.gatewayDeviceAddress = Intent.GetStringExtra(Constants.DeviceAddress);
            // Only the gateway handle is given; the plant handle is null.
            this.model = new GatewayViewModel(Intent.GetStringExtra(Constants.GatewayHandle), null);
        }

        protected override async Task UpdateData(bool isCreate = false)
        {
            // Passes the scanned Bluetooth address, which is null until a matching scan result
            // arrives.
            await this.model.LoadGateway.Execute(this.gatewayBleAddress);
        }

        protected override void UpdateUI(bool isResume = false)
        {
            base.UpdateUI(isResume);
            SetTitle(model.UIGateway.UITitle);
            SetHeaderImage(Resource.Drawable.gtw_online_1_180px);
            SetHeaderText1(Resource.String.details_manage_button_label1);
            SetHeaderText2(Resource.String.details_manage_button_label2);
            // The Wi-Fi button is visible only after a scan result has supplied the Bluetooth
            // address; otherwise it is Gone.
            UXSupport.SetVisible(this.wifiSettingsButton, gatewayBleAddress != null, ViewStates.Gone);
        }
    }
}
