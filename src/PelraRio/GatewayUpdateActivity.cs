/*
 * Drives a gateway firmware update over MQTT, swapping fragments in one container: version check,
 * new version, download progress, download OK, apply progress and error. Fragments call
 * CheckForUpdates, DownloadFirmware and UpdateFirmware; the last two send a command to the gateway
 * and await a TaskCompletionSource that the MQTT handlers complete. A download finishes when a
 * progress message reports 100 or more, while an apply finishes when the gateway reconnects after
 * rebooting. The handlers are attached in OnResume and detached in OnPause, so completions arrive
 * only while the activity is resumed.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using System.Threading.Tasks;
using GarlaVia;
using System;

namespace PelraRio
{
    [Activity(Label = "@string/gateway_update_activity_title", ScreenOrientation = ScreenOrientation.Portrait)]
    public class GatewayUpdateActivity : BaseActivity
    {
        /// <summary>
        /// Only the check fragment gets this tag, so UpdateGatewayVersion can find it to refresh
        /// the shown version.
        /// </summary>
        const string UpdateCheckFragmentTag = "UPDATE-CHECK-FRAGMENT";

        /// <summary>
        /// Set by UpdateFirmware; while true, progress messages are ignored and a reconnection
        /// counts as completion.
        /// </summary>
        private bool isRebooting = false;
        private string gatewayDeviceAddress;
        private string gatewayHandle;
        /// <summary>
        /// Pending wait for the current download or apply; set to null once completed so a later
        /// event cannot complete it again.
        /// </summary>
        private TaskCompletionSource<bool> upgradeCompletion;
        /// <summary>
        /// Callback of the progress fragment currently showing.
        /// </summary>
        private Action<int> progressUpdate;

        protected override int LayoutResource => Resource.Layout.activity_gateway_update;

        public FirmwareUpdateData FirmwareUpdate { get; private set; }
        /// <summary>
        /// 0 means no version is known yet; only positive versions are stored.
        /// </summary>
        public int GatewayVersion { get; private set; } = 0;

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                this.Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override async void OnPause()
        {
            base.OnPause();

            await App.MqttService.Pause();

            App.MqttService.MessageReceived -= HandleMqttMessageReceived;
            App.MqttService.ConnectionStateChanged -= HandleConnectionStateChanged;
        }

        protected override async void OnResume()
        {
            base.OnResume();

            App.MqttService.MessageReceived += HandleMqttMessageReceived;
            App.MqttService.ConnectionStateChanged += HandleConnectionStateChanged;
            
            await App.MqttService.Resume(false);
            
            CheckGatewayState();
        }

        private void HandleConnectionStateChanged(object sender, MqttServiceConnectionStateChangedArgs e)
        {
            // Reacts only to this gateway becoming connected to the toolbox server;
            // CheckGatewayState touches views, so it is run on the UI thread.
            if (e.Connection.GatewayHandle == this.gatewayHandle && e.Connection.IsConnectedToToolboxServer)
            {
                RunOnUiThread(CheckGatewayState);

                // After an apply command the gateway reboots, and its reconnection is the success
                // signal for UpdateFirmware.
                if (this.isRebooting && this.upgradeCompletion != null)
                {
                    this.upgradeCompletion.TrySetResult(true);
                    this.upgradeCompletion = null;
                    this.isRebooting = false;
                }
            }
        }

        private void HandleMqttMessageReceived(object sender, MQTTnet.MqttApplicationMessageReceivedEventArgs e)
        {
            if (e.ApplicationMessage.Topic.EndsWith("progress", StringComparison.InvariantCultureIgnoreCase) && 
                e.ApplicationMessage.Payload.Length > 0 && 
                !this.isRebooting)
            {
                // Progress is the first payload byte as an unsigned number, so a payload starting
                // with byte 42 reports 42%; 100 or more completes the pending download.
                int progress = e.ApplicationMessage.Payload.FirstSpan[0];
                if (progress >= 100)
                {
                    if (this.upgradeCompletion != null)
                    {
                        this.upgradeCompletion.TrySetResult(true);
                        this.upgradeCompletion = null;
                    }
                }
                // Forwarded for every accepted message, including the one that completes the wait.
                this.progressUpdate?.Invoke(progress);
            }
        }

        private void CheckGatewayState()
        {
            // Without a remote connection the version is treated as 0, which keeps the busy
            // overlay up.
            if (App.MqttService.HasRemoteGatewayConnection(this.gatewayHandle))
                UpdateGatewayVersion(App.MqttService.GetGatewayVersion(this.gatewayHandle));
            else
                UpdateGatewayVersion(0);
        }

        private void UpdateGatewayVersion(int version)
        {
            if (version > 0)
            {
                GatewayVersion = version;

                // In case CheckGatewayState() was called as result of an upgrade command we must update the UI as well.
                var frag = this.SupportFragmentManager.FindFragmentByTag(UpdateCheckFragmentTag) as GatewayUpdateCheckFragment;
                frag?.UpdateUI();
                HideBusyOverlay();
            }
            else
            {
                // Version 0 leaves GatewayVersion unchanged and shows the busy overlay until a
                // later check finds a version.
                ShowBusyOverlay(0);
            }
        }

        protected override void SetupData()
        {
            this.gatewayHandle = Intent.GetStringExtra(Constants.GatewayHandle);
            this.gatewayDeviceAddress = Intent.GetStringExtra(Constants.DeviceAddress);
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            // Setup header
            this.SetTitle(Resource.String.gateway_update_activity_title);
            Toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_back_white_24dp);

            // Setup update check fragment as initial fragment
            ShowUpdateCheckFragment(true, false);

            // Configure
            ShowBusyOverlay(0);
        }

        public void ShowUpdateCheckFragment(bool isCreate = false, bool isUpdated = false)
        {
            // isCreate lets SetupUI place the first fragment even when CanUpdateUI is false.
            if (CanUpdateUI || isCreate)
            {
                var frag = new GatewayUpdateCheckFragment();
                frag.IsUpdated = isUpdated;
                ReplaceFragment(Resource.Id.fragment_detail, frag, UpdateCheckFragmentTag);
            }
        }

        public void ShowNewVersionFragment()
        {
            if (CanUpdateUI)
            {
                var frag = new GatewayUpdateNewFragment();
                ReplaceFragment(Resource.Id.fragment_detail, frag);
            }
        }

        public void ShowDownloadingFragment()
        {
            if (CanUpdateUI)
            {
                // Same fragment type as in ShowUpdatingFragment; IsDownload decides whether it
                // runs DownloadFirmware or UpdateFirmware.
                var frag = new GatewayUpdateProgressFragment();
                frag.IsDownload = true;
                ReplaceFragment(Resource.Id.fragment_detail, frag);
            }
        }

        public void ShowDownloadOkFragment()
        {
            if (CanUpdateUI)
            {
                var frag = new GatewayUpdateDownloadOkFragment();
                ReplaceFragment(Resource.Id.fragment_detail, frag);
            }
        }

        public void ShowErrorFragment(bool isDownload)
        {
            if (CanUpdateUI)
            {
                var frag = new GatewayUpdateErrorFragment();
                frag.IsDownload = isDownload;
                ReplaceFragment(Resource.Id.fragment_detail, frag);
            }
        }

        public void ShowUpdatingFragment()
        {
            if (CanUpdateUI)
            {
                var frag = new GatewayUpdateProgressFragment();
                frag.IsDownload = false;
                ReplaceFragment(Resource.Id.fragment_detail, frag);
            }
        }

        public async Task<bool> CheckForUpdates()
        {
            // Sends the current GatewayVersion, so a check before the version is known sends 0.
            var res = await App.Api.CheckFirmwareUpdate(DeviceInfo.FinderGateway, this.gatewayHandle, this.GatewayVersion);
            this.FirmwareUpdate = null;
            if (res != null && res.IsOk)
                this.FirmwareUpdate = res.Data;
            // True only when the response was OK and carries a download URL; a failed call also
            // clears any earlier FirmwareUpdate.
            return this.FirmwareUpdate != null && this.FirmwareUpdate.DownloadUrl != null;
        }

        public async Task<bool> DownloadFirmware(Action<int> progressUpdate)
        {
            var url = new Uri(this.FirmwareUpdate.DownloadUrl);
            // Sends the URL, its host and its port separated by spaces; Uri supplies the scheme's
            // default port, so an https URL with no explicit port sends 443.
            var urlCommand = $"{this.FirmwareUpdate.DownloadUrl} {url.Host} {url.Port}";
            // Created before the command is sent so that a quick reply from the gateway finds a
            // wait to complete.
            this.upgradeCompletion = new TaskCompletionSource<bool>();
            await App.MqttService.SendToToolboxServer(this.gatewayHandle, "upgrade/url", urlCommand);

            this.progressUpdate = progressUpdate;
            this.progressUpdate?.Invoke(0);
            try
            {
                // The handlers only ever complete this with true; an exception while waiting is
                // logged and reported as false.
                return await this.upgradeCompletion.Task;
            }
            catch (Exception ex)
            {
                App.Platform.Error(ex, "Error while waiting for firmware download");
                return false;
            }
        }

        public async Task<bool> UpdateFirmware(Action<int> progressUpdate)
        {
            // Set before sending so progress messages from the rebooting gateway are ignored and
            // the reconnection handler completes the wait.
            this.isRebooting = true;
            this.upgradeCompletion = new TaskCompletionSource<bool>();
            // The apply command carries the payload "r".
            await App.MqttService.SendToToolboxServer(this.gatewayHandle, "upgrade/apply", "r");

            this.progressUpdate = progressUpdate;
            this.progressUpdate?.Invoke(0);
            try
            {
                return await this.upgradeCompletion.Task;
            }
            catch (Exception ex)
            {
                App.Platform.Error(ex, "Error while waiting for gateway reboot");
                return false;
            }            
        }
    }
}
