/*
 * Edits the name of one channel of a remote, chosen by the handle and the channel-two flag in the
 * intent. Each resume reloads the remote and refills the text field with the stored channel name,
 * which replaces any unsaved typing. The toolbar save action writes the field into the matching
 * name of the update payload, saves the remote, sends the active plant to the API and closes the
 * screen.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content.PM;
using Android.Support.Design.Widget;
using Android.Views;
using GarlaVia;
using GarlaVia.Model;
using PelraRio.ViewModel;

namespace PelraRio
{
    [Activity(Label = "DeviceEditNameActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class RemoteEditNameActivity : BaseActivity
    {
        private RemoteViewModel remote;
        private string remoteHandle;
        private RemoteUpdateData remoteData;
        private bool isChannel2;

        private TextInputLayout remoteName;

        protected override int LayoutResource => Resource.Layout.RemoteEditNameActivity;

        protected override async void OnResume()
        {
            base.OnResume();

            // The field is filled only after the reload completes, so it shows the stored name.
            await UpdateData();
            UpdateUI();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void SetupData()
        {
            remoteHandle = Intent.GetStringExtra(Constants.RemoteHandle);
            remote = new RemoteViewModel();
            remoteData = new RemoteUpdateData(remoteHandle);
            
            // A missing flag means channel one.
            isChannel2 = Intent.GetBooleanExtra(Constants.RemoteChannel2, false);
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            // Edit text
            remoteName = FindViewById<TextInputLayout>(Resource.Id.remoteName);

            Toolbar.SetNavigationIcon(Resource.Mipmap.ic_back);
            // The toolbar's save icon triggers ToolbarSaveAction.
            SetToolbarActionSettings(Resource.Mipmap.ic_toolbar_save, ToolbarSaveAction);
        }

        protected override async Task UpdateData(bool isCreate = false)
        {
            await remote.Load.Execute(remoteHandle);
        }

        /// <summary>
        /// The title carries "2" for channel two, "1" for channel one of a two-channel remote, and
        /// nothing otherwise.
        /// </summary>
        protected override void UpdateUI(bool isResume = false)
        {
            base.UpdateUI(isResume);

            if (isChannel2)
            {
                SetTitle(GetNameTitle("2"), true);
                remoteName.EditText.Text = remote.Item.UITitle2;
            }
            else
            {
                remoteName.EditText.Text = remote.Item.UITitle1;

                if (remote.Item.UIChannelsCount == 2)
                {
                    SetTitle(GetNameTitle("1"), true);
                }
                else
                {
                    SetTitle(GetNameTitle(""), true);
                }
            }
            // Places the cursor after the last character; a five-letter name puts it at 5.
            remoteName.EditText.SetSelection(remoteName.EditText.Text.Length);
        }

        /// <summary>
        /// Runs from the toolbar without being awaited. The screen closes only after the remote
        /// save, the active plant fetch and the plant upload all finish.
        /// </summary>
        public async void ToolbarSaveAction()
        {
            if (isChannel2)
            {
                remoteData.Name2 = remoteName.EditText.Text;
            }
            else
            {
                // Only the edited channel's name is set in the payload.
                remoteData.Name1 = remoteName.EditText.Text;
            }

            await remote.Update.Execute(remoteData);

            var activePlant = await App.PlantStore.GetActivePlant();
            await App.Api.UpdatePlant(PlantUpdateInfo.CreateForYesly(activePlant));

            Finish();
        }

        private string GetNameTitle(string param)
        {
            return UXSupport.GetFormattedText(this, Resource.String.SetRemoteChannelNameTitle, param);
        }

        private string GetIconTitle(string param)
        {
            return UXSupport.GetFormattedText(this, Resource.String.SetRemoteChannelIconTitle, param);
        }
    }
}
