/*
 * Lists the gateways of one plant, identified by the plant handle extra in the launching intent,
 * and shows that plant's name as the title. SetupData creates the view model, and SetupUI binds it
 * to a RecyclerView through UIGatewayAdapter. Each OnResume reloads the gateways and the plant,
 * then redraws the header and the empty state. Tapping a gateway opens its settings, and the
 * floating button opens a scan screen; both screens get the same plant handle so they work on the
 * same plant.
 */
using Android.App;
using Android.Content;
using System.Threading.Tasks;
using System;

using Android.Support.V7.Widget;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Views;
using GarlaVia;
using Android.Content.PM;
using System.Linq;
using Plugin.CurrentActivity;

namespace PelraRio
{
	[Activity(Label = "@string/accessorieslist_activity_title", ScreenOrientation = ScreenOrientation.Portrait)]
	public class GatewaysListActivity : BaseActivity
	{
		public GatewaysViewModel Gateways { get; private set; }

		private RecyclerView list;
		private LinearLayoutManager listManager;
		private UIGatewayAdapter listAdapter;

		private string plantName;

		protected override int LayoutResource => Resource.Layout.activity_gateways;

		/// <summary>
		/// Runs on first show and on every return, such as after the settings or scan screen
		/// closes, so the list picks up changes. UpdateUI waits for the load because it reads the
		/// item count and plantName that UpdateData sets.
		/// </summary>
		protected override async void OnResume()
		{
			base.OnResume();

			await UpdateData();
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

			Toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_back_white_24dp);

			listManager = new LinearLayoutManager(this);

			// Gateways must already exist here, so SetupData has to have run before SetupUI.
			listAdapter = new UIGatewayAdapter(this, Gateways);
			listAdapter.ItemEdit += ItemSelectedHandler;

			list = FindViewById<RecyclerView>(Resource.Id.vListGateways);
			list.HasFixedSize = false;
			list.SetLayoutManager(listManager);
			list.SetAdapter(listAdapter);

			var fab = FindViewById<FloatingActionButton>(Resource.Id.fabGateway);
			fab.Click += HandleFabClick;
		}
		private void ItemSelectedHandler(object sender, RecyclerClickEventArgs<UIGateway> e)
		{
			var gatewayActivity = new Intent(Android.App.Application.Context, typeof(GatewaySettingsActivity));
			gatewayActivity.PutExtra(Constants.GatewayHandle, e.Item.Handle);
			gatewayActivity.PutExtra(Constants.PlantHandle, this.Intent.GetStringExtra(Constants.PlantHandle));
			StartActivity(gatewayActivity);
		}

		protected override void SetupData()
		{
			Gateways = new GatewaysViewModel();
		}

		
		protected override async Task UpdateData(bool isCreate = false)
		{
			var plantHandle = Intent.GetStringExtra(Constants.PlantHandle);
			await Gateways.LoadItemsCommand.Execute(plantHandle);

			var plant = await App.PlantStore.GetPlant(plantHandle);
			plantName = plant.Name;
		}

		protected override void UpdateUI(bool isResume)
		{
			base.UpdateUI(isResume);

			// With no gateways the empty-state panel covers the list; any loaded item hides it
			// again.
			if (Gateways.Items.Count == 0)
			{
				SetEmptyStateTitle(Resource.String.accessories_list_manual_empty_api_title);
				SetEmptyStateText(Resource.String.accessories_list_manual_empty_api_text);
				SetEmptyStateIcon(Resource.Drawable.bluetoothwithplug);
				SetEmptyStateVisibility(true);
			} 
			else
			{
				SetEmptyStateVisibility(false);
			}

			SetTitle(plantName, true);
			SetHeaderImage(Resource.Drawable.img_header_gateways, null);
			SetHeaderText1(Resource.String.accessories_list_manual_header_title);

			// The header count comes from the loaded items; for example, three gateways give the
			// header string formatted with 3.
			var result = UXSupport.GetFormattedText(this, Resource.String.accessories_list_manual_header_text, Gateways.Items.Count);
			SetHeaderText2(result);
		}

		private void HandleFabClick(object sender, EventArgs e)
		{ 
			var scanActivity = new Intent(this, typeof(GatewayScanActivity));
			scanActivity.PutExtra(Constants.PlantHandle, this.Intent.GetStringExtra(Constants.PlantHandle));
			StartActivity(scanActivity);
		}
	}
}
