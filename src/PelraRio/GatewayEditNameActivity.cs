/*
 * Lets the user rename a gateway. The handles from the intent build a view model; each resume
 * reloads the gateway and puts its current title in the text field. The toolbar's done action
 * sends the edited text as the new name, sets an OK result and closes. Leaving through the close
 * icon finishes without setting a result.
 */
using System;
using Android.App;
using Android.Widget;
using Android.Content.PM;
using Android.Views;
using GarlaVia;
using System.Threading.Tasks;
using Android.Support.Design.Widget;

namespace PelraRio
{
    [Activity(Label = "GatewayEditNameActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class GatewayEditNameActivity : BaseActivity
    {
        private GatewayViewModel gatewayVM;
        private String gatewayHandle;
        private String plantHandle;
        private TextInputLayout gatewayName;
        /// <summary>
        /// The update payload carries only the handle until saving adds the name.
        /// </summary>
        private GatewayUpdateData gatewayData;

        protected override int LayoutResource => Resource.Layout.activity_gateway_edit_name;

        protected override async void OnResume()
        {
            base.OnResume();
            await UpdateData();
            UpdateUI();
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


        protected override void SetupData()
        {
            this.gatewayHandle = Intent.GetStringExtra(Constants.GatewayHandle);
            this.plantHandle = Intent.GetStringExtra(Constants.PlantHandle);
            this.gatewayVM = new GatewayViewModel(this.gatewayHandle, this.plantHandle);
            this.gatewayData = new GatewayUpdateData { Handle = gatewayHandle };
        }

        protected override void SetupUI()
        {
            base.SetupUI();
            this.SetTitle(Resource.String.edit_gateway_name_title);
            Toolbar.SetNavigationIcon(Resource.Drawable.ic_clear_black_24dp);
            this.SetToolbarActionSettings(Resource.Drawable.ic_done_24dp, ToolbarSaveAction);
            this.gatewayName = FindViewById<TextInputLayout>(Resource.Id.gateway_name_input);
        }

        protected override async Task UpdateData(bool isCreate = false)
        {
            await this.gatewayVM.LoadGateway.Execute(null);
        }

        protected override void UpdateUI(bool isResume = false)
        {
            base.UpdateUI(isResume);
            this.gatewayName.EditText.Text = this.gatewayVM.UIGateway.UITitle;
            // Puts the cursor after the last character of the loaded title.
            this.gatewayName.EditText.SetSelection(this.gatewayName.EditText.Text.Length);
        }

        public async void ToolbarSaveAction()
        {
            // Copies the field text as typed; the OK result is set only after UpdateGateway has
            // finished.
            this.gatewayData.Name = this.gatewayName.EditText.Text;
            await this.gatewayVM.UpdateGateway.Execute(this.gatewayData);
            SetResult(Result.Ok);
            Finish();
        }
    }
}
