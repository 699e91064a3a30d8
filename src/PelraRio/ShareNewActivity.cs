/*
 * Runs the wizard that shares a plant, either whole or a chosen set of its devices, with another
 * user. nextStep names the step that next will show, and both click handlers switch on it to swap
 * the fragment, move the progress bar and set the buttons. The step fragments write into the
 * shared ShareInfo and Model, then call back to enable or disable next. A device share goes
 * through devices, user, ask PIN, insert PIN, summary and send. A whole-plant share starts at the
 * user step, and a skipped PIN jumps to the summary.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Graphics;
using GarlaVia;

namespace PelraRio
{
    [Activity(Label = "ShareNewActivity", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class ShareNewActivity : BaseActivity
    {
        public PlantShareInfo ShareInfo { get; set; }
        public RemotesViewModel Model { get; private set; }
        public PlantViewModel plantVM = new PlantViewModel();

        private BaseFragment fragment;

        private Button prev;
        private Button next;

        private ProgressBar progressBar;

        /// <summary>
        /// Read from the intent in SetupData; ShareSummaryFragment also reads it to choose the
        /// devices line.
        /// </summary>
        public bool isEntirePlant;

        /// <summary>
        /// The step that the next button will show; the visible step is normally the one before it,
        /// and HandlePrevClick uses this value to decide where to go back.
        /// </summary>
        private int nextStep;

        private const int StepDevices = 0;
        private const int StepUser = 1;
        private const int StepAskPin = 2;
        private const int StepInsertPin = 3;
        private const int StepSummary = 4;
        private const int StepSend = 5;

        protected override int LayoutResource => Resource.Layout.ac_new_share;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Shows the first step: SetupData sets nextStep to StepUser for a whole-plant share or
            // to StepDevices otherwise.
            HandleNextClick(null, null);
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
            base.SetupData();
            // The flag defaults to true, so an intent without it shares the whole plant and skips
            // the device list.
            isEntirePlant = Intent.GetBooleanExtra("ENTIRE-PLANT-FLAG", true);
            if (isEntirePlant)
            {
                nextStep = StepUser;
            }
            else
            {
                nextStep = StepDevices;
            }
            ShareInfo = new PlantShareInfo("YESLY");
            Model = new RemotesViewModel();
        }

        protected override void SetupUI()
        {
			base.SetupUI();

            SetTitle(Resource.String.share_new_title, true);
            Toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_left);

            {//progress bar
                progressBar = FindViewById<ProgressBar>(Resource.Id.receiver_progress);
            }

            {//Button prev
                prev = FindViewById<Button>(Resource.Id.button_prev);
                prev.Click += HandlePrevClick;
                prev.Visibility = ViewStates.Invisible;
            }

            {//Button next
                next = FindViewById<Button>(Resource.Id.button_next);
                next.Click += HandleNextClick;
            }
            SetProgressWithAPICheck(5, true);
        }

        /// <summary>
        /// Loads the plant and its room remotes for the handle in the intent, then copies the
        /// plant's title and id into ShareInfo. HandleNextClick awaits this before the device list,
        /// or before the user step in whole-plant mode.
        /// </summary>
        protected override async Task UpdateData(bool isCreate)
        {
            string plantHandle = Intent.GetStringExtra(Constants.PlantHandle);
            await plantVM.LoadPlantCommand.Execute(plantHandle);
            await Model.LoadRoomRemotesCommand.Execute(plantHandle);

            ShareInfo.PlantName = plantVM.Item.UITitle;
            ShareInfo.PlantHandle = plantVM.Item.Id;
        }

        /// <summary>
        /// Called by the skip button of ShareAskPinFragment. It marks the share as having no PIN,
        /// stores a fixed five-digit value and points nextStep at the summary, so the
        /// HandleNextClick call passes over PIN entry.
        /// </summary>
        public void ExecutePinSkip()
        {
            ShareInfo.HasPin = false;
            ShareInfo.Pin = "00000";
            nextStep = StepSummary;
            HandleNextClick(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called on every edit of the PIN field. Any call marks HasPin true, and next is enabled
        /// only for exactly five characters: "1234" disables it and "12345" enables it.
        /// </summary>
        public void UpdateSharePin(string insertedPin)
        {
            ShareInfo.HasPin = true;
            ShareInfo.Pin = insertedPin;
            if (ShareInfo.Pin.Length == 5)
            {
                EnableButton(next);
            }
            else
            {
                DisableButton(next);
            }
        }

        public void FormsCompiled()
        {
            // Next is enabled only when the given name and last name differ from the empty string
            // and the email passes IsEmailValid.
            if (ShareInfo.RecipientGivenName != "" && ShareInfo.RecipientLastName != "" && IsEmailValid(ShareInfo.RecipientEmail))
            {
                EnableButton(next);
            }
            else
            {
                DisableButton(next);
            }
        }

        public void DeviceSelected(RoomRemoteItem item)
        {
            // Next stays enabled while at least one remote is selected; deselecting the last one
            // disables it again.
            Model.ToggleSelected(item);
            if (Model.GetSelectedRemoteItems().Count > 0)
            {
                EnableButton(next);
            }
            else
            {
                DisableButton(next);
            }
        }

        private void HandlePrevClick(object sender, EventArgs e)
        {
            // Each case shows the step before the current one and moves nextStep back one step.
            // There is no StepUser case, because prev is hidden on the device list.
            switch (nextStep)
            {
                case StepAskPin:
                    // In whole-plant mode prev is hidden on the user step, so this return to the
                    // device list can only happen in a device share.
                    fragment = new ShareDevicesFragment();
                    prev.Visibility = ViewStates.Invisible;
                    SetProgressWithAPICheck(5, true);
                    EnableButton(next);
                    nextStep = StepUser;
                    break;

                case StepInsertPin:
                    fragment = new ShareUserFragment();
                    UXSupport.SetVisible(prev, !isEntirePlant, ViewStates.Invisible);
                    SetProgressWithAPICheck(25, true);
                    DisableButton(next);
                    nextStep = StepAskPin;
                    break;

                case StepSummary:
                    fragment = new ShareAskPinFragment();
                    SetProgressWithAPICheck(50, true);
                    EnableButton(next);
                    nextStep = StepInsertPin;
                    break;

                case StepSend:
                    // From the summary, going back returns to PIN entry if a PIN was set, or to
                    // the ask-PIN step if it was skipped; the send label on next is set back to
                    // next.
                    if (ShareInfo.HasPin)
                    {
                        fragment = new SharePinInsertFragment();
                        SetProgressWithAPICheck(75, true);
                        DisableButton(next);
                        nextStep = StepSummary;
                    }
                    else
                    {
                        fragment = new ShareAskPinFragment();
                        SetProgressWithAPICheck(50, true);
                        EnableButton(next);
                        nextStep = StepInsertPin;
                    }
                    next.Text = GetString(Resource.String.common_next);
                    break;
            }


            if (fragment != null)
            {
                ReplaceFragment(Resource.Id.fragment_container, fragment);
            }

        }

        /// <summary>
        /// This is async void because it is an event handler. The awaits make the device list and
        /// the user step wait for data loading before their fragment is placed.
        /// </summary>
        private async void HandleNextClick(object sender, EventArgs e)
        {
            switch (nextStep)
            {
                case StepDevices:
                    // Data must be loaded first, because ShareDevicesFragment builds its adapter
                    // from Model.
                    await UpdateData(false);
                    fragment = new ShareDevicesFragment();
                    DisableButton(next);
                    prev.Visibility = ViewStates.Invisible;
                    SetProgressWithAPICheck(16, true);
                    nextStep = StepUser;
                    break;

                case StepUser:
                    fragment = new ShareUserFragment();
                    UXSupport.SetVisible(prev, !isEntirePlant, ViewStates.Invisible);
                    if (isEntirePlant)
                    {
                        await UpdateData(false);
                        // In whole-plant mode the remotes are loaded and SetRemoteItemsSelected
                        // runs here, because the device list step is never shown.
                        await Model.SetRemoteItemsSelected.Execute(null);
                    }
                    SetProgressWithAPICheck(32, true);
                    nextStep = StepAskPin;
                    DisableButton(next);
                    break;

                case StepAskPin:
                    fragment = new ShareAskPinFragment();
                    UXSupport.SetVisible(prev, true, ViewStates.Invisible);
                    SetProgressWithAPICheck(48, true);
                    nextStep = StepInsertPin;
                    break;

                case StepInsertPin:
                    fragment = new SharePinInsertFragment();
                    // Clears any earlier PIN, so SharePinInsertFragment opens with an empty field
                    // and next stays disabled until five characters are typed.
                    ShareInfo.Pin = "";
                    SetProgressWithAPICheck(64, true);
                    DisableButton(next);
                    nextStep = StepSummary;
                    break;

                case StepSummary:
                    SetProgressWithAPICheck(100, true);
                    fragment = new ShareSummaryFragment();
                    nextStep = StepSend;
                    // On the summary, next becomes the send button.
                    next.Text = GetString(Resource.String.common_send);
                    break;

                case StepSend:
                    await SendPlant();
                    // A null fragment keeps the summary in place while sending; SendPlant closes
                    // the activity on success.
                    fragment = null;
                    break;

            }

            if (fragment != null)
            {
                ReplaceFragment(Resource.Id.fragment_container, fragment);
            }
        }

        private void EnableButton(Button button)
        {

            button.Enabled = true;
            button.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.finder_red_04)));
            button.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_circle_arrow, 0);
        }

        private void DisableButton(Button button)
        {
            button.Enabled = false;
            button.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.finder_gray_02)));
            button.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_circle_arrow_disabled, 0);
        }

        private void SetProgressWithAPICheck(int num, bool animate)
        {
            // The animated SetProgress(int, bool) overload exists only from API 24; older devices
            // set Progress without animation.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)// API 24 or more
            {
                progressBar.SetProgress(num, animate);
            }
            else//API 23 or less
            {
                progressBar.Progress = num;
            }
        }

        private async Task SendPlant()
        {
            ShowBusyOverlay(Resource.String.share_posting_plant);
            if (!isEntirePlant)
            {
                // Only device shares send handles: the distinct, non-null device handles and
                // virtual button handles of the selected remotes. For example, two selected
                // channels of one device give one device handle.
                ShareInfo.DevicesHandles = Model.GetSelectedRemoteItems().Where(x => x.Remote.Remote.DeviceHandle != null).Select(x => x.Remote.Remote.DeviceHandle).Distinct().ToArray();
                ShareInfo.VirtualButtonsHandles = Model.GetSelectedRemoteItems().Where(x => x.Remote.Remote.VirtualButtonHandle != null).Select(x => x.Remote.Remote.VirtualButtonHandle).Distinct().ToArray();
            }
            var ret = await App.Api.SharePlant(ShareInfo);
            // On failure the overlay is hidden and the user stays on the summary to press send
            // again; on success the activity closes with Result.Ok.
            if (ret.IsError)
            {
                ShowToast(Resource.String.toast_error_try_later);
                HideBusyOverlay();
                return;
            }
            SetResult(Result.Ok);
            Finish();
        }
    }
}
