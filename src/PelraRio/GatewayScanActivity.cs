/*
 * Scans over BLE for gateways and hands a single found gateway to GatewaySetupActivity. OnResume
 * checks the hardware and requires both Bluetooth to be on and the scanner to start with
 * HandleScanResultReceived as its callback; otherwise the screen closes with an error toast.
 * OnPause pauses the scanner. Scan results from non-repeater FinderGateway devices go to
 * GatewaysViewModel, whose ModelChanged event redraws the UI on the UI thread. The setup button
 * and the adapter's setup event both launch the setup activity, forward the plant handle and
 * device addresses, and close this screen.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;
using Android.Content;
using Android.Support.V7.App;

using GarlaVia;
using GarlaVia.Model;
using Android.Support.V7.Widget;
using Android.Views;
using System;
using Intents = PelraRio.Constants;

namespace PelraRio
{
    [Activity(Label = "@string/accessorieslist_activity_title", ScreenOrientation = ScreenOrientation.Portrait)]
    public class GatewayScanActivity : BaseActivity
    {
        // The UI list of gateways
        private RecyclerView list;
        private LinearLayoutManager listManager;
        private UIGatewayAdapter listAdapter;
        private ImageView bleScanIcon;
        private View scanState;
        private View foundState;
        private Button setupButton;

        /// <summary>
        /// Created in SetupData and passed to the adapter in SetupUI, so SetupData has to run
        /// first.
        /// </summary>
        public GatewaysViewModel Gateways { get; private set; }

        protected override int LayoutResource => Resource.Layout.activity_gateway_scan;

        protected override void OnPause()
        {
            base.OnPause();

            // Pairs with BleScannerResume in OnResume, so results only arrive while the screen is
            // in the foreground.
            BleScannerPause();
        }

        protected override async void OnResume()
        {
            base.OnResume();

            await App.Hardware.CheckHardware(this);

            // Read only after CheckHardware completes, so any prompt it raised has been handled
            // first.
            bool shouldFinish = !App.Hardware.IsBluetoothEnabled;

            if (!shouldFinish)
            {
                // A false result means scanning could not start, and that closes the screen just
                // as Bluetooth being off does.
                shouldFinish = !await BleScannerResume(HandleScanResultReceived);
            }

            if (shouldFinish)
            {
                // Finish only requests closing, so the toast below still shows; the return skips
                // UpdateUI.
                Finish();

                // We can't go ahead if BLE is not working :-(
                ShowToast(Resource.String.ble_error);

                return;
            }

            UpdateUI(true);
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

        protected override void SetupUI()
        {
            base.SetupUI();
            SetTitle(Resource.String.gateway_scan_title);
            Toolbar.SetNavigationIcon(Resource.Drawable.Close);

            listManager = new LinearLayoutManager(this);
            listAdapter = new UIGatewayAdapter(this, Gateways);
            // A row's setup action leads to the same launch as the setup button.
            listAdapter.ItemSetup += HandleGatewaySetup;

            list = FindViewById<RecyclerView>(Resource.Id.List);
            list.HasFixedSize = false;
            list.SetLayoutManager(listManager);
            list.SetAdapter(listAdapter);

            scanState = FindViewById<View>(Resource.Id.ScanState);
            foundState = FindViewById<View>(Resource.Id.FoundState);

            bleScanIcon = FindViewById<ImageView>(Resource.Id.BleScanIcon);

            setupButton = FindViewById<Button>(Resource.Id.ButtonSetup);
            setupButton.Click += SetupButtonHandler;
        }

        private void SetupButtonHandler(object sender, EventArgs e)
        {
            // The button acts only when exactly one gateway is listed; with none or several it
            // does nothing.
            if (Gateways.Items.Count == 1)
            {
                StartGatewaySetupActivity(Gateways.Items[0]);
            }
        }

        protected override void SetupData()
        {
            Gateways = new GatewaysViewModel();
            // RunOnUiThread lets ModelChanged be raised from any thread while views are still
            // touched only on the UI thread.
            Gateways.ModelChanged += (sender, e) =>
            {
                RunOnUiThread(() =>
                {
                    UpdateUI(false);
                });
            };
        }

        protected override void UpdateUI(bool isResume)
        {
            base.UpdateUI(isResume);

            // Zero gateways shows the scanning panel and exactly one shows the found panel; with
            // two or more, both are hidden and only the list remains.
            scanState.SetVisible(Gateways.Items.Count == 0);
            foundState.SetVisible(Gateways.Items.Count == 1);

            if (Gateways.Items.Count == 1)
            {
                var gw = Gateways.Items[0];
                var description = foundState.FindViewById<TextView>(Resource.Id.Description);

                // A configured gateway gets a text formatted with its title; an unconfigured one
                // gets a fixed string.
                if (gw.IsConfigured)
                {
                    description.Text = this.GetFormattedText(Resource.String.gateway_scan_found_new, gw.UITitle);
                }
                else
                {
                    description.Text = Application.Context.GetString(Resource.String.gateway_scan_found_setting_up);
                }

                // Returning here skips the scan animation, which only matters when nothing has
                // been found.
                return;
            }

            if (Gateways.Items.Count == 0)
            {
                // Runs only if the icon's drawable is an AnimationDrawable, and is called again on
                // every redraw while nothing is found.
                if (bleScanIcon.Drawable is AnimationDrawable drawable)
                {
                    drawable.Run();
                }
            }
        }

        private async void HandleScanResultReceived(object sender, ScanResultEventArgs e)
        {
            // Results are dropped if the UI can't be updated, the view model isn't set up, the
            // device tag is not FinderGateway, or the advert comes from a repeater.
            if (CanUpdateUI && Gateways != null && e.Device.Tag == DeviceInfo.FinderGateway && !e.IsRepeater)
            {
                // The platform scan result is cast to reach the Bluetooth MAC address, which is
                // paired with the parsed device data.
                await Gateways.UpdateItemFromDeviceCommand.Execute(
                    new UIItemDeviceUpdate(e.Device, ((Android.Bluetooth.LE.ScanResult)e.Result).Device.Address));
            }
        }

        private void HandleGatewaySetup(object sender, RecyclerClickEventArgs<UIGateway> e)
        {
            if (e != null && e.Item != null)
            {
                StartGatewaySetupActivity(e.Item);
            }
        }

        private void StartGatewaySetupActivity(UIGateway item)
        {
            var intent = new Intent(this, typeof(GatewaySetupActivity));

            // The plant handle is passed through unchanged from the intent that started this
            // screen.
            intent.PutExtra(Intents.PlantHandle, Intent.GetStringExtra(Intents.PlantHandle));
            intent.PutExtra(Intents.BleAddress, item.BleAddress);
            intent.PutExtra(Intents.DeviceAddress, item.Device.Address);
            intent.PutExtra(Intents.DeviceFlags, item.Device.Flags);

            StartActivity(intent);
            // Finishing here takes the scan screen off the back stack once setup starts.
            Finish();
        }
    }
}
