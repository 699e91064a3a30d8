/*
 * Settings screen for one room, opened with a room handle and a plant handle. Each resume rebuilds
 * the menu items, loads the room with its remotes, and looks up the plant's name, which only the
 * delete prompt uses. The header then shows the room's color, icon and title, plus one line giving
 * the device and scenario counts. Confirming delete removes the room from the local store and
 * pushes the active plant to the server.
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
    /// Activity to edit a Room.
    /// </summary>
    [Activity(Label = "RoomSettingsActivity")]
	public class RoomSettingsActivity : BaseActivity, OkCancelDialogFragment.IOkCancel
    {
        private RecyclerView list;
        private LinearLayoutManager listManager;
        private UIListItemAdapter listAdapter;
        private RoomSettingsViewModel settingsViewModel;
        private string roomHandle;
        private string plantName;
        /// <summary>
        /// Filled by LoadRoomAndRemotesCommand in UpdateData; UpdateUI expects UIRoom to be set by
        /// then.
        /// </summary>
        public RoomDetailsViewModel Model { get; private set; }

        protected override int LayoutResource { get { return Resource.Layout.activity_room_settings; } }

        protected override async void OnResume()
        {
            base.OnResume();

            await UpdateData();
            // Called with the default isResume, so the base class receives false here.
            UpdateUI();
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
            settingsViewModel = new RoomSettingsViewModel();
            roomHandle = Intent.GetStringExtra(Constants.RoomHandle);
            Model = new RoomDetailsViewModel();
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            Toolbar.SetNavigationIcon(Resource.Drawable.back_button);
            SetTitle(Resource.String.room_settings_room_title);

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
            await settingsViewModel.UpdateItems.Execute();
            await Model.LoadRoomAndRemotesCommand.Execute(roomHandle);
            // Kept only for the text of the delete confirmation.
            plantName = (await App.PlantStore.GetPlant(Intent.GetStringExtra(Constants.PlantHandle))).Name;
        }

        protected override void UpdateUI(bool isResume = false)
        {
            base.UpdateUI(isResume);

            SetHeaderColor(UXSupport.GetColorResourceId(this, Model.UIRoom.UIColor));
            SetHeaderImage(UXSupport.GetDrawableResourceId(this, Model.UIRoom.UIIcon + "_medium_fill"));
            SetHeaderText1(Model.UIRoom.UITitle);
            // The two plural strings are joined with a comma; for example, 2 devices and 1
            // scenario give the devices text for 2, a comma, then the scenarios text for 1.
            string deviceSubtitle = UXSupport.GetFormattedText(this, Resource.Plurals.room_details_devices_subtitle, Model.UIRoom.DevicesCount);
            string scenarioSubtitle = UXSupport.GetFormattedText(this, Resource.Plurals.room_details_scenarios_subtitle, Model.UIRoom.ScenariosCount);
            SetHeaderText2(deviceSubtitle + ", " + scenarioSubtitle);
        }

        public void ExecuteMenuAction(IUIListItem menuItem)
        {
            Intent intent = null;

            // Appearance passes both the room and plant handles, while the devices item passes
            // only the room handle; unknown ids do nothing.
            switch (menuItem.Id)
            {
                case "action-appearance":
                    intent = new Intent(Application.Context, typeof(RoomEditActivity));
                    intent.PutExtra(Constants.RoomHandle, roomHandle);
                    intent.PutExtra(Constants.PlantHandle, Intent.GetStringExtra(Constants.PlantHandle));
                    StartActivity(intent);
                    break;
                case "action-devices":
                    intent = new Intent(Application, typeof(RoomDetailsActivity));
                    intent.PutExtra(Constants.RoomHandle, roomHandle);
                    StartActivity(intent);
                    break;
                case "action-delete":
                    // The prompt includes the plant name loaded in UpdateData, and confirming it
                    // calls Ok.
                    OkCancelDialogFragment.Create("", UXSupport.GetFormattedText(this, Resource.String.dialog_delete_room_message2, plantName), GetString(Resource.String.dialog_button_delete), GetString(Resource.String.dialog_button_cancel)).Show(SupportFragmentManager, "DIALOG");
                    return;
            }
        }

        /// <summary>
        /// The room is deleted locally before the active plant is loaded and uploaded, and then the
        /// screen closes.
        /// </summary>
        public async void Ok()
		{
            await App.PlantStore.DeleteRoom(roomHandle);
            var plant = await App.PlantStore.GetActivePlant();
            await App.Api.UpdatePlant(PlantUpdateInfo.CreateForYesly(plant));
            Finish();
        }

        public void Cancel()
        {
            
        }
    }
}
