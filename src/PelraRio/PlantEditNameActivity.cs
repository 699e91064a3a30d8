/*
 * Lets the user rename a plant. Each resume loads the plant and fills the name field with its
 * title. The toolbar save action writes the edited text into the update payload, runs the plant
 * update command, sends the plant to App.Api.UpdatePlant and closes the screen.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;
using PelraRio.ViewModel;

namespace PelraRio
{
    [Activity(Label = "PlantEditNameActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class PlantEditNameActivity : BaseActivity
    {
        /// <summary>
        /// Payload keyed by the plant handle; only Name is set, and only at save time.
        /// </summary>
        private PlantUpdateData plantData;
        private string plantHandle;
        private TextInputLayout plantName;
        public PlantViewModel Plant { get; private set; }

        #region Lifecycle

        protected override int LayoutResource => Resource.Layout.editTextField;

        /// <summary>
        /// UpdateUI fills the field from Plant.Item, so it waits for the load to finish.
        /// </summary>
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
            // Taken from the Constants.PlantHandle intent extra; it feeds both the load command
            // and the payload.
            this.plantHandle = Intent.GetStringExtra(Constants.PlantHandle);
            this.plantData = new PlantUpdateData(this.plantHandle);
            this.Plant = new PlantViewModel();
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            this.plantName = this.FindViewById<TextInputLayout>(Resource.Id.TextField);
        }

        protected override async System.Threading.Tasks.Task UpdateData(bool isCreate = false)
        {
            // Initial update the data, then continue with UI update
            await Plant.LoadPlantCommand.Execute(this.plantHandle);
        }

        /// <summary>
        /// Runs on every resume, so the title, back icon and save action are applied again each
        /// time.
        /// </summary>
        protected override void UpdateUI(bool isResume = false)
        {
            base.UpdateUI(isResume);

            // Setup title and tab action
			SetTitle(Resource.String.CapRename, true);
            Toolbar.SetNavigationIcon(Resource.Drawable.ic_back);
            // Registers ToolbarSaveAction as the handler for the save icon.
            SetToolbarActionSettings(Resource.Drawable.ic_meta_save, ToolbarSaveAction);

            // Update name
            this.plantName.EditText.Text = this.Plant.Item.UITitle;
            // Places the cursor after the last character, e.g. at 6 for a six-letter name, so
            // typing continues at the end.
            this.plantName.EditText.SetSelection(this.plantName.EditText.Text.Length);
        }

        #endregion

        #region Actions

        /// <summary>
        /// The local update is awaited before the API call, and Finish runs only after both have
        /// completed.
        /// </summary>
        public async void ToolbarSaveAction()
        {
            plantData.Name = this.plantName.EditText.Text;
            await Plant.UpdatePlantCommand.Execute(this.plantData);
            await App.Api.UpdatePlant(PlantUpdateInfo.CreateForYesly(Plant.Item.Plant, null));
            Finish();
        }

        #endregion
    }
}
