/*
 * Settings screen for one plant, identified by the plant handle in the launching intent. Each
 * resume loads the plant, builds the action list from it, and fills the header with its title,
 * room count and icon. A tapped item opens the matching screen with the plant's id. The delete
 * item asks for confirmation first, and then Ok marks the plant deleted on the server and removes
 * it locally.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Support.V7.Widget;
using Android.Views;
using GarlaVia;

namespace PelraRio
{
    /// <summary>
    /// Activity to edit a Plant.
    /// </summary>
    [Activity (Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait)]
	public class PlantSettingsActivity : BaseActivity, OkCancelDialogFragment.IOkCancel
    {
		private RecyclerView list;
		private LinearLayoutManager listManager;
		private UIListItemAdapter listAdapter;
		private PlantViewModel plantViewModel;
		private PlantSettingsViewModel settingsViewModel;

		protected override int LayoutResource { get { return Resource.Layout.activity_plant_settings; } }

		protected override async void OnResume()
		{
			base.OnResume();

			// UpdateUI reads plantViewModel.Item, so it runs only after the load has finished.
			await UpdateData();
			UpdateUI(isResume: true);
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

		protected override void SetupData()
		{
			// Both view models start empty, and UpdateData fills them on each resume.
			plantViewModel = new PlantViewModel();
			settingsViewModel = new PlantSettingsViewModel();
		}

		protected override void SetupUI()
		{
			base.SetupUI();

			Toolbar.SetNavigationIcon(Resource.Drawable.back_button);
			SetTitle(Resource.String.plant_settings_settings_title);

			listManager = new LinearLayoutManager(this);
			listAdapter = new UIListItemAdapter(this, settingsViewModel);
			listAdapter.ItemClick += (sender, e) => ExecuteMenuAction(e.Item);

			list = FindViewById<RecyclerView>(Resource.Id.list);
			list.HasFixedSize = false;
			list.SetLayoutManager(listManager);
			list.SetAdapter(listAdapter);
		}

		protected override async Task UpdateData(bool isCreate = false)
		{
			// The settings items are built from the loaded plant, so the plant command must finish
			// first.
			await plantViewModel.LoadPlantCommand.Execute(Intent.GetStringExtra(Constants.PlantHandle));
			await settingsViewModel.UpdateItems.Execute(plantViewModel.Item.Plant);
		}

		protected override void UpdateUI(bool isResume = false)
		{
			base.UpdateUI(isResume);

			SetHeaderColor(Resource.Color.green);
			SetHeaderText1(plantViewModel.Item.UITitle);
			string subtitle = UXSupport.GetFormattedText(this, Resource.Plurals.plant_settings_subtitle, plantViewModel.Item.RoomCount, plantViewModel.Item.RoomCount);
			SetHeaderText2(subtitle);
			// The drawable name is UIIcon with "_medium_fill" added; for example, an icon "house"
			// resolves to the drawable "house_medium_fill".
			SetHeaderImage(UXSupport.GetDrawableResourceId(this, plantViewModel.Item.UIIcon + "_medium_fill"));
		}

		public void ExecuteMenuAction(IUIListItem menuItem)
		{
			Intent intent = null;

			// Every navigation case passes the plant id as the plant handle, and ids not listed do
			// nothing.
			switch (menuItem.Id)
			{
				case "action-appearance":
					intent = new Intent(Application, typeof(PlantEditActivity));
					intent.PutExtra(Constants.PlantHandle, plantViewModel.Item.Id);
					StartActivity(intent);
					break;
				case "action-rooms":
					intent = new Intent(Application, typeof(PlantDetailsActivity));
					intent.PutExtra(Constants.PlantHandle, plantViewModel.Item.Id);
					StartActivity(intent);
					break;
				case "action-devices":
					intent = new Intent(Application, typeof(RemoteCustomizationActivity));
					intent.PutExtra(Constants.PlantHandle, plantViewModel.Item.Id);
					StartActivity(intent);
					break;
				case "action-share":
					intent = new Intent(Android.App.Application.Context, typeof(ShareListActivity));
					intent.PutExtra(Constants.PlantHandle, plantViewModel.Item.Id);
					StartActivity(intent);
					break;
				case "action-gateways":
					intent = new Intent(Android.App.Application.Context, typeof(GatewaysListActivity));
					intent.PutExtra(Constants.PlantHandle, plantViewModel.Item.Id);
					StartActivity(intent);
					break;
				case "action-tech-support":
					intent = new Intent(Android.App.Application.Context, typeof(PermissionsListActivity));
					intent.PutExtra(Constants.PlantHandle, plantViewModel.Item.Id);
					StartActivity(intent);
					break;
				case "action-delete":
					OkCancelDialogFragment.Create(this, 0, Resource.String.dialog_delete_plant_message1, Resource.String.dialog_delete_plant_message2, Resource.String.dialog_button_delete).Show(SupportFragmentManager, "DIALOG");
					return;
			}
		}

		/// <summary>
		/// The plant is reloaded from the store and its status set to Deleted before it is sent.
		/// The local copy is removed only when the server answers IsOk, but the screen closes
		/// either way.
		/// </summary>
		public async void Ok()
		{
			GarlaVia.Model.Plant plant = await App.PlantStore.GetPlant(plantViewModel.Item.Id);
			plant.Status = GarlaVia.Model.PlantStatus.Deleted;
			if ((await App.Api.UpdatePlant(PlantUpdateInfo.CreateForYesly(plant, plant.Status))).IsOk)
			{
				await App.PlantStore.DeletePlant(plant.Handle);
			}
			Finish();
		}

		public void Cancel()
		{
		}
	}
}
