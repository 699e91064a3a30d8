/*
 * Settings screen for one gateway, with a list of actions from GatewaySettingsViewModel, a header
 * showing the gateway name and how many devices are assigned, and a delete flow confirmed through
 * OkCancelDialogFragment. SetupData reads the plant and gateway handles from the launching intent
 * before anything uses them. Each resume reloads the settings items, the plant and the gateway
 * with its devices. If Bluetooth is on, it then starts a repeating BLE wake-up signal to the
 * gateway, and last it redraws the header. When the name-edit or device screens return Ok, the
 * plant is pushed to the server.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait)]
	public class GatewaySettingsActivity : BaseActivity, OkCancelDialogFragment.IOkCancel
    {
		/// <summary>
		/// Request code shared by the name-edit and device-management screens, which
		/// OnActivityResult handles in the same way.
		/// </summary>
		private const int RequestEdit = 100;
        private GatewayViewModel gatewayVM;
        private GatewaySettingsViewModel settingsViewModel;

        private RecyclerView list;
        private LinearLayoutManager listManager;
        private UIListItemAdapter listAdapter;
        private string gatewayHandle;
        private Plant plant;
        /// <summary>
        /// Created on the first KeepAwake run and reused after that.
        /// </summary>
        private IHardwareBleAdvertiser advertiser;
        /// <summary>
        /// Holds the handler that reschedules KeepAwake; it is set back to null once a run finds
        /// the UI cannot be updated.
        /// </summary>
        private Handler keepAwakeHandler;

        protected override int LayoutResource { get { return Resource.Layout.activity_gateway_settings; } }

		protected override async void OnResume()
		{
			base.OnResume();

			// Data loads first because KeepAwake and UpdateUI both read gatewayVM.UIGateway.
			await UpdateData();

			await App.Hardware.CheckHardware(this);
            if (!App.Hardware.IsBluetoothEnabled)
			{
                ShowToast(Resource.String.msg_enable_bluetooth);
			}
			else
			{
				await KeepAwake();
			}

			UpdateUI(isResume: true);
		}

        /// <summary>
        /// Sends a wake-up advertisement to the gateway's address unless one is already being sent,
        /// then posts itself again 12 seconds later, so the signal repeats while CanUpdateUI holds.
        /// When a run finds CanUpdateUI false, nothing is posted and the stored handler becomes
        /// null, which ends the chain until a later resume starts a new one.
        /// </summary>
        private async Task KeepAwake()
        {
            Handler handler = null;
            if (CanUpdateUI)
            {
                if (advertiser == null)
                {
                    advertiser = await App.Hardware.CreateBleAdvertiser(this);
                }

                if (!advertiser.IsSending)
                {
                    if (gatewayVM.UIGateway != null)
                    {
                        await advertiser.SendAwake(new GarlaVia.Model.Device { Address = gatewayVM.UIGateway.Device.Address }, 3, 800);
                    }
                }
                // Reuses the stored handler, so later runs post on the same one.
                handler = keepAwakeHandler ?? new Handler();

                handler.PostDelayed(async () => await KeepAwake(), 12000);
            }
            keepAwakeHandler = handler;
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

			Toolbar.SetNavigationIcon(Resource.Drawable.back_button);

			listManager = new LinearLayoutManager(this);
			listAdapter = new UIListItemAdapter(this, settingsViewModel);
			listAdapter.ItemClick += (sender, e) => ExecuteMenuAction(e.Item);

			list = FindViewById<RecyclerView>(Resource.Id.list);
			list.HasFixedSize = false;
			list.SetLayoutManager(listManager);
			list.SetAdapter(listAdapter);
        }

		protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
			base.OnActivityResult(requestCode, resultCode, data);

            // Only an Ok result from a screen started with RequestEdit triggers the upload, which
            // uses the plant loaded in UpdateData.
            if (requestCode == RequestEdit && resultCode == Result.Ok)
            {
                await App.Api.UpdatePlant(PlantUpdateInfo.CreateForYesly(plant));
            }
        }

        public void ExecuteMenuAction(IUIListItem menuItem)
        {
            Intent intent = null;

			// Ids not matched here do nothing; delete returns after showing the dialog, whose
			// confirm button calls Ok.
			switch (menuItem.Id)
			{
				case "action-appearance":
					intent = new Intent(this, typeof(GatewayEditNameActivity));
					intent.PutExtra(Constants.GatewayHandle, gatewayHandle);
					StartActivityForResult(intent, RequestEdit);
					break;
				case "action-devices":
					intent = new Intent(Application.Context, typeof(GatewayManageDevicesActivity));
					intent.PutExtra(Constants.GatewayHandle, gatewayHandle);
					intent.PutExtra(Constants.PlantHandle, Intent.GetStringExtra(Constants.PlantHandle));
					StartActivityForResult(intent, RequestEdit);
					break;
                case "action-about":
                    intent = new Intent(Application.Context, typeof(GatewayDetailsActivity));
                    intent.PutExtra(Constants.GatewayHandle, gatewayHandle);
					intent.PutExtra(Constants.DeviceAddress, gatewayVM.UIGateway.Device.Address);
					StartActivity(intent);
                    break;
				case "action-delete":
					OkCancelDialogFragment.Create(this, 0, Resource.String.gateway_delete_title, Resource.String.gateway_delete_message, Resource.String.dialog_button_delete).Show(SupportFragmentManager, "DIALOG");
					return;
			}
        }

		protected override void SetupData()
        {
			string plantHandle = Intent.GetStringExtra(Constants.PlantHandle);
            gatewayHandle = Intent.GetStringExtra(Constants.GatewayHandle);
            gatewayVM = new GatewayViewModel(gatewayHandle, plantHandle);
            settingsViewModel = new GatewaySettingsViewModel();
        }

        protected override async Task UpdateData(bool isCreate = false)
        {
            await settingsViewModel.UpdateItems.Execute();
            plant = await App.PlantStore.GetPlant(Intent.GetStringExtra(Constants.PlantHandle));
            await gatewayVM.LoadGateway.Execute(null);
            await gatewayVM.LoadDevicesCommand.Execute();
        }

        protected override void UpdateUI(bool isResume = false)
        {
            base.UpdateUI(isResume);

            SetTitle(Resource.String.gateway_settings_title);
            SetHeaderBackground(Resource.Drawable.room_add);
            SetHeaderImage(Resource.Drawable.gateway, Resource.Color.box_dark_active_icon);
            SetHeaderText1(gatewayVM.UIGateway.UITitle);
            // Counts only items whose state is Assigned; for example, three loaded items with two
            // assigned give a subtitle formatted for 2.
            string subtitle = UXSupport.GetFormattedText(this, Resource.Plurals.gateways_devices_subtitle, gatewayVM.Items.Count(x => x.Assigned == GatewayRemoteItem.AssignmentState.Assigned));
            SetHeaderText2(subtitle);
        }

		/// <summary>
		/// Runs after delete is confirmed: it clears the MQTT service, removes the gateway device
		/// from the local store, sends the plant update and closes the screen, waiting for each
		/// step before starting the next.
		/// </summary>
		public async void Ok()
		{
			await App.MqttService.Clear();
			await App.PlantStore.DeleteGateway(gatewayVM.UIGateway.Device);
            await App.Api.UpdatePlant(PlantUpdateInfo.CreateForYesly(plant));
			Finish();
		}

		public void Cancel()
		{
		}
    }
}
