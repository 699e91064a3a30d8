/*
 * Lists plant shares sent to the current user and lets them accept or reject a pending one. The
 * list is driven by an IncomingPlantSharedViewModel that SetupData creates and SetupUI hands to
 * the adapter, and UpdateData refreshes it on each resume and after each accept or reject round.
 * Tapping a pending item stores it in receivedPlant and opens a confirmation activity, whose
 * result code routes to accept or reject. Accepting a share that has a PIN first goes through
 * AskPinActivity, and the PIN comes back under a second request code before the API call is made.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class IncomingPlantSharedActivity : BaseActivity
    {
        protected override int LayoutResource => Resource.Layout.activity_share_receive_list;

        private RecyclerView list;
        private LinearLayoutManager listManager;
        private UIIncomingPlantSharedAdapter listAdapter;
        private IncomingPlantSharedViewModel viewModel;
        /// <summary>
        /// The share chosen in the list; the accept, reject and PIN steps all act on it, so it must
        /// stay set across the activities they start.
        /// </summary>
        private PlantShared receivedPlant;

        private const int RequestPin = 1001;
        private const int RequestAcceptPlant = 1002;
        /// <summary>
        /// Custom result codes set by the confirmation activity; OnActivityResult casts them to
        /// Result when comparing.
        /// </summary>
        private const int ResultAcceptPlant = Constants.ResultShareAccept;
        private const int ResultRejectPlant = Constants.ResultShareReject;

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

            SetTitle(Resource.String.incoming_plant_shared_title_text, false);
            SetHeaderText1(Resource.String.incoming_plant_shared_text_text);
            SetHeaderImage(Resource.Drawable.ic_shareview, null);
            Toolbar.SetNavigationIcon(Resource.Drawable.ic_back);

            listManager = new LinearLayoutManager(this);
            // The adapter subscribes to this view model, so SetupData must have created it before
            // SetupUI runs.
            listAdapter = new UIIncomingPlantSharedAdapter(this, viewModel);
            listAdapter.ItemClick += (sender, e) => { HandleItemClick(e.Item); };

            list = this.FindViewById<RecyclerView>(Resource.Id.list);
            list.HasFixedSize = false;
            list.SetLayoutManager(listManager);
            list.SetAdapter(listAdapter);
        }

        protected override void SetupData()
        {
            viewModel = new IncomingPlantSharedViewModel();
        }

        protected override async Task UpdateData(bool isCreate = false)
        {
            await viewModel.UpdateItems.Execute();
        }

        protected override void UpdateUI(bool isResume = false)
        {
            base.UpdateUI(isResume);

            int itemCount = viewModel.Items.Count();
            SetHeaderText2(UXSupport.GetFormattedText(this, Resource.String.list_generic_plants_found, itemCount));
        }

        public void HandleItemClick(IUIListItem listItem)
        {
            if (listItem.UIItemType == UIListItemType.PlantShared)
            {
                UIPlantShared item = listItem as UIPlantShared;
                // Only pending shares open the confirmation; taps on items with any other status
                // do nothing.
                if (item.PlantShared.Status == PlantSharedStatus.Pending)
                {
                    receivedPlant = item.PlantShared;
                    Intent intent = new Intent(this, typeof(ShareReceivedPlantActivity));
                    intent.PutExtra("plantName", receivedPlant.PlantName);
                    // Falls back to the sender's email when no full name is set.
                    intent.PutExtra("senderName", string.IsNullOrWhiteSpace(receivedPlant.SenderFullName) ? receivedPlant.SenderEmail : receivedPlant.SenderFullName);
                    StartActivityForResult(intent, RequestAcceptPlant);
                }
            }
        }

        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == RequestAcceptPlant)
            {
                if (resultCode == (Result)ResultAcceptPlant)
                {
                    await AcceptPlantShared();
                }
                if (resultCode == (Result)ResultRejectPlant)
                {
                    await RejectPlantShared();
                }
                // Runs right after the accept or reject call returns. When a PIN is needed, the
                // accept only starts AskPinActivity, so this refresh happens before the share is
                // actually accepted.
                await UpdateData();
                UpdateUI();
            }

            // AskPinActivity returns Result.Ok only with a full PIN; closing it instead leaves the
            // share pending.
            if (requestCode == RequestPin && resultCode == Result.Ok)
            {
                await AcceptPlantSharedFinish(data.GetStringExtra(Constants.Pin));
            }
        }

        private async Task AcceptPlantShared()
        {
            if (receivedPlant.HasPin)
            {
                Intent intent = new Intent(this, typeof(AskPinActivity));
                intent.PutExtra(Constants.ActivityTitle, receivedPlant.PlantName);
                StartActivityForResult(intent, RequestPin);
            }
            else
            {
                await AcceptPlantSharedFinish(null);
            }
        }

        private async Task RejectPlantShared()
        {
            ShowBusyOverlay();
            await App.Api.RejectPlantShared(receivedPlant);
            // After a rejection this list is closed rather than refreshed.
            Finish();
        }

        private async Task AcceptPlantSharedFinish(string pin)
        {
            ShowBusyOverlay();
            // Captured before the await so the finalize step uses the same share object the API
            // call was made with, even if receivedPlant is reassigned in the meantime.
            PlantShared currentAcceptPlantShared = receivedPlant;
            ApiResult<int> apiResult = await App.Api.AcceptPlantShared(currentAcceptPlantShared, pin);
            // Success needs both IsOk and a positive Data value, which is then passed on to
            // FinalizeImportPlantShared.
            if (apiResult.IsOk && apiResult.Data > 0)
            {
                await App.ShareStore.FinalizeImportPlantShared(currentAcceptPlantShared, apiResult.Data);
                Finish();
            }
            else
            {
                // Failures only show a toast and the activity stays open; the TooManyClients error
                // code gets its own message.
                if (apiResult.ErrorCode == ApiErrors.TooManyClients)
                {
                    ShowToast(Resource.String.error_too_many_clients);
                }
                else
                {
                    ShowToast(Resource.String.error_accept_plant_shared);
                }
            }
        }
    }
}
