/*
 * Lets the user rename a room. Each resume loads the room and its plant, and fills the name field
 * from the room only when the field is empty. The toolbar save action writes the text into the
 * payload, runs the room update command, sends the plant loaded in UpdateData to
 * App.Api.UpdatePlant and closes the screen.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;
using PelraRio.ViewModel;
using System;

namespace PelraRio
{
    [Activity(Label = "RoomEditNameActivity")]
    public class RoomEditNameActivity : BaseActivity
    {
        private string roomHandle;
        private string plantHandle;
        private TextInputLayout roomName;
        /// <summary>
        /// Carries the plant and room handles; Name is set only at save time.
        /// </summary>
        private RoomUpdateData roomData;
        /// <summary>
        /// Fetched in UpdateData and reused by ToolbarSaveAction for the API call.
        /// </summary>
        private Plant plant;

        public RoomViewModel Room { get; private set; }

        #region Lifecycle

        protected override int LayoutResource => Resource.Layout.editTextField;

        protected override async void OnResume()
        {
            base.OnResume();
            await UpdateData();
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
        #endregion

        #region Initial Data & UI

        protected override void SetupData()
        {
            // The room handle comes from the Constants.RoomHandle extra and the plant handle from
            // Constants.PlantHandle.
            this.roomHandle = Intent.GetStringExtra(Constants.RoomHandle);
            this.plantHandle = Intent.GetStringExtra(Constants.PlantHandle);
            Room = new RoomViewModel();
            this.roomData = new RoomUpdateData(this.plantHandle);
            roomData.RoomHandle = this.roomHandle;
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            this.roomName = this.FindViewById<TextInputLayout>(Resource.Id.TextField);

            // UI stuffs
			SetTitle(Resource.String.CapRename, true);
            Toolbar.SetNavigationIcon(Resource.Drawable.ic_back);
            // The title, back icon and save action are set once here, not on each resume.
            SetToolbarActionSettings(Resource.Drawable.ic_meta_save, ToolbarSaveAction);
        }

        /// <summary>
        /// Both the room and the plant are awaited before UpdateUI runs, because UpdateUI reads
        /// Room.Item.
        /// </summary>
        protected override async System.Threading.Tasks.Task UpdateData(bool isCreate = false)
        {
            // Initial update the data, then continue with UI update
            await Room.LoadRoomData.Execute(this.roomHandle);
            this.plant = await App.PlantStore.GetPlant(this.plantHandle);
        }

        protected override void UpdateUI(bool isResume = false)
        {
            base.UpdateUI(isResume);

            // Update name data, unless the user has typed one before a resume
            if (this.roomName.EditText.Text.Length == 0)
            {
                // For example, on the first resume the empty field receives the room's title; if
                // the user has typed "Den" and the screen resumes, "Den" stays.
                this.roomName.EditText.Text = Room.Item.UITitle;
                // Moves the cursor past the last character, e.g. to 7 for a seven-letter title.
                this.roomName.EditText.SetSelection(this.roomName.EditText.Text.Length);
            }
        }

        #endregion

        #region Actions

        public async void ToolbarSaveAction()
        {
            // The field's text is stored exactly as typed, including an empty string.
            roomData.Name = roomName.EditText.Text;
            await Room.UpdateRoomData.Execute(roomData);
            // Runs only after the room update has completed, and Finish follows once this call has
            // returned.
            await App.Api.UpdatePlant(PlantUpdateInfo.CreateForYesly(this.plant, null));
            Finish();
        }

        #endregion
    }
}
