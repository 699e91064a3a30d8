/*
 * Runs a step-by-step Bluetooth setup of a gateway. nextStep holds the screen to show next, and
 * Step() swaps the main fragment, sets the buttons and advances nextStep. The button handlers and
 * the async workers move the flow on by changing nextStep and calling Step() again. Each Bluetooth
 * exchange is a BleTransactionManager held in btm, which is non-null only while it runs; KeepAwake
 * stays quiet during that time. The flow reads the gateway's Wi-Fi scan, writes the keys and Wi-Fi
 * credentials, registers the gateway with the server, writes the returned configuration, then
 * waits for the gateway to reappear in a scan.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;
using Java.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PelraRio
{
    /// <summary>
    /// AdjustResize shrinks the layout when the keyboard opens, and StateHidden keeps the keyboard
    /// closed when the activity starts.
    /// </summary>
    [Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden)]
    public class GatewaySetupActivity : BaseActivity
    {
        /// <summary>
        /// Request code that links the chooser launched in SelectWifiNetwork to the result handled
        /// in OnActivityResult.
        /// </summary>
        const int RequestWifiNetworkName = 1000;

        /// <summary>
        /// SSIDs reported by the gateway, filled by HandleWiFiScanData and cleared at the start of
        /// each UpdateData. The list is handed to the chooser and used to preselect the phone's
        /// current network.
        /// </summary>
        private List<string> wifiNamesList = new List<string>();

        /// <summary>
        /// Set through SetGatewayName. It is sent to the server in RegisterGateway and to the local
        /// plant update.
        /// </summary>
        public string GatewayName;

        /// <summary>
        /// Set through SetWifiNetwork. The SSID and password are written to the gateway in
        /// TryWifiConnection.
        /// </summary>
        public string WifiSsid;
        public string WifiPassword;

        private string gatewayBleAddress;
        private string gatewayDeviceAddress;
        /// <summary>
        /// Read from an int intent extra, so a missing extra gives flags of 0.
        /// </summary>
        private GatewayFlags gatewayFlags;
        /// <summary>
        /// Handle returned by RegisterGateway, used to build GatewayDevices.
        /// </summary>
        private string gatewayHandle;

        private Plant plant;

        private ViewGroup stepper;
        private Button buttonContinue;
        private Button buttonBack;

        /// <summary>
        /// Non-null only while a transaction is running; each worker clears it in its finally
        /// block. Back clears it early as well, and the workers read that as a sign that they must
        /// not move the flow on.
        /// </summary>
        private BleTransactionManager btm;
        private IHardwareBleAdvertiser advertiser;

        /// <summary>
        /// Created in SendConfiguration once the server has registered the gateway. The
        /// manage-devices step needs it to assign devices.
        /// </summary>
        public GatewayViewModel GatewayDevices { get; private set; }

        /// <summary>
        /// Loaded from the plant store in UpdateData. It may be null, in which case
        /// TryWifiConnection creates one before the first write.
        /// </summary>
        private Key gatewayKey;
        private Device gatewayDevice;


        // Step 1: Make sure gateway is connected (initiate) and Check if configured or not
        public const int StepStart = 1;
        // Enter name
        public const int StepName = 2;
        // WiFi selection, WiFi entry
        public const int StepWifi = 3;
        // Try connection, ask for permission
        public const int StepWifiConnecting = 4;
        // Send configuration
        public const int StepSendConfiguration = 5;
        // Gateway reboot and connecting
        public const int StepReboot = 6;
        // Assign devices to the gateway
        public const int StepManageDevices = 7;
        // Back to main
        public const int StepEnd = 8;
        // End step - Error screen 
        public const int StepErrorSsid = 9;
        public const int StepErrorWifi = 10;
        public const int StepErrorServer = 11;
        public const int StepErrorConfiguration = 12;

        /// <summary>
        /// The step that the next call to Step() will show or run, not the one on screen.
        /// </summary>
        private int nextStep = StepStart;

        protected override int LayoutResource => Resource.Layout.activity_gateway_setup;

        // Lifecycle

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // nextStep starts at StepStart, so the first Step() shows the connecting screen and
            // reads the gateway's Wi-Fi scan.
            await Step();
        }

        protected override void OnPause()
        {
            base.OnPause();

            BleScannerPause();
            // Passing null removes every pending callback, which stops the 12-second keep-awake
            // loop until OnResume starts it again.
            keepAwakeHandler?.RemoveCallbacksAndMessages(null);

        }

        protected override async void OnResume()
        {
            base.OnResume();

            // If Bluetooth is off or the scanner cannot start, the activity closes with the same
            // error toast in both cases.
            await App.Hardware.CheckHardware(this);

            if (App.Hardware.IsBluetoothEnabled)
            {
                // Scan results feed HandleScanResultReceived. That is how the reboot step learns
                // that the gateway is back.
                if (await BleScannerResume(HandleScanResultReceived))
                {
                    await KeepAwake();

                    UpdateUI(true);
                }
                else
                {
                    Finish();

                    ShowToast(Resource.String.DeviceUpdateErrorMessage8);
                }
            }
            else
            {
                Finish();

                ShowToast(Resource.String.DeviceUpdateErrorMessage8);
            }
        }

        #region Keep-awake

        Handler keepAwakeHandler;

        /// <summary>
        /// Re-arms itself every 12 seconds while CanUpdateUI holds. Each round sends an awake
        /// signal to the gateway's device address.
        /// </summary>
        async Task KeepAwake()
        {
            Handler newKeepAwakeHandler = null;

            if (CanUpdateUI)
            {
                if (advertiser == null)
                {
                    advertiser = await App.Hardware.CreateBleAdvertiser(this);
                }

                // No awake signal is sent while a transaction runs (btm set), while an earlier
                // signal is still going out, or before the address is known.
                if (btm == null && !advertiser.IsSending && gatewayDeviceAddress != null)
                {
                    await advertiser.SendAwake(new Device() { Address = gatewayDeviceAddress }, 3, 800);
                }

                // The existing handler is reused so that OnPause can cancel every pending round
                // through the one field.
                newKeepAwakeHandler = keepAwakeHandler ?? new Handler();

                newKeepAwakeHandler.PostDelayed(async () =>
                {
                    await KeepAwake();
                }, 12 * 1000);
            }

            // When CanUpdateUI is false the field becomes null and the loop ends.
            keepAwakeHandler = newKeepAwakeHandler;
        }

        #endregion

        #region Menu Events

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                if (btm != null)
                {
                    // The running transaction is aborted but btm is not cleared, since the
                    // activity is closing anyway.
                    btm.Abort();
                }

                Finish();

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        #endregion

        #region Network Name Events

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok && requestCode == RequestWifiNetworkName)
            {
                // The chooser returns only an SSID; passing null for the password keeps any
                // password that was entered earlier.
                SetWifiNetwork(data.GetStringExtra(Constants.WifiSsid), null);
            }
        }

        #endregion

        protected override void SetupData()
        {
            gatewayBleAddress = Intent.GetStringExtra(Constants.BleAddress);
            gatewayDeviceAddress = Intent.GetStringExtra(Constants.DeviceAddress);
            gatewayFlags = (GatewayFlags)Intent.GetIntExtra(Constants.DeviceFlags, 0);

            gatewayDevice = new Device()
            {
                Address = gatewayDeviceAddress,
                Tag = DeviceInfo.FinderGateway
            };

            // Data holds the address bytes without the first two; a 6-byte address, for example,
            // leaves 4 bytes.
            gatewayDevice.Data = gatewayDevice.AddressBytes.Skip(2).ToArray();
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            SetTitle(Resource.String.GatewaySetupActionTitle);

            Toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_back_white);

            stepper = FindViewById<ViewGroup>(Resource.Id.stepper_container);

            buttonContinue = FindViewById<Button>(Resource.Id.button_continue);
            buttonBack = FindViewById<Button>(Resource.Id.button_back);

            UXSupport.SetVisible(buttonBack, false);

            buttonContinue.Click += HandleButtonContinueClick;
            buttonBack.Click += HandleButtonBackClick;
        }

        /// <summary>
        /// Reads the gateway's Wi-Fi scan in one BLE read and then shows the next step. The Step()
        /// case for StepStart has already set nextStep to StepName, so success shows the name
        /// screen and failure shows the SSID error screen.
        /// </summary>
        protected override async Task UpdateData(bool isCreate)
        {
            var showError = false;

            wifiNamesList.Clear();

            plant = await App.PlantStore.GetPlant(Intent.GetStringExtra(Constants.PlantHandle));

            gatewayKey = await App.PlantStore.GetDeviceKey(gatewayDeviceAddress, Key.TypeGateway, 0);

            btm = new BleTransactionManager(this, gatewayBleAddress, DeviceGatewayData.UuidDevice.ToUUID())
                .UseFastConnection(50, 500)
                .Read(DeviceGatewayData.UuidWiFiScan.ToUUID(), HandleWiFiScanData, once: true);

            try
            {
                // Race

                var workTask = btm.Start();
                // The read gets 20 seconds. A timeout, a fault or a cancellation aborts the
                // transaction and marks an error.
                var sleepTask = Task.Delay(TimeSpan.FromSeconds(20));
                var completedTask = await Task.WhenAny(workTask, sleepTask);

                if (completedTask == sleepTask || !completedTask.IsCompletedSuccessfully)
                {
                    btm.Abort();

                    showError = true;
                }
            }
            catch
            {
                showError = true;
            }
            finally
            {
                // Clearing btm here also lets KeepAwake send awake signals again.
                btm = null;
            }

            if (showError)
            {
                nextStep = StepErrorSsid;
            }

            await Step();
        }

        /// <summary>
        /// Splits the payload into zero-terminated UTF-8 names. For the bytes 41 42 00 43 00, the
        /// list gets "AB" and then "C". Bytes after the last zero are not added.
        /// </summary>
        void HandleWiFiScanData(UUID uuid, byte[] data)
        {
            var accumulator = new List<byte>();

            foreach (var c in data)
            {
                if (c == 0)
                {
                    // End byte, append to list

                    wifiNamesList.Add(Encoding.UTF8.GetString(accumulator.ToArray()));

                    accumulator = new List<byte>();
                }
                else
                {
                    // Accumulate

                    accumulator.Add(c);
                }
            }
        }

        void HandleScanResultReceived(object sender, ScanResultEventArgs e)
        {
            // Only advertisements from this exact gateway that do not come through a repeater
            // count. Only the reboot step reacts to them.
            if (e.Device.Tag == DeviceInfo.FinderGateway)
            {
                if (e.Device.Address == gatewayDeviceAddress && !e.IsRepeater)
                {
                    switch (nextStep)
                    {
                        case StepReboot:
                            // The progress fragment, the button and nextStep are all changed on
                            // the UI thread.
                            RunOnUiThread(() =>
                            {
                                (SupportFragmentManager.FindFragmentByTag("PROGRESS") as GatewaySetupProgressFragment).SetRebootOk();

                                EnableContinueButton();

                                // Continue is enabled here, so the user's next tap shows the
                                // manage-devices screen.
                                nextStep = StepManageDevices;
                            });
                            
                            break;
                    }
                }
            }
        }

        public void SelectWifiNetwork()
        {
            var intent = new Intent(this, typeof(GatewayWifiChooserActivity));

            // The chooser's pick comes back through OnActivityResult with the request code
            // RequestWifiNetworkName.
            intent.PutStringArrayListExtra(Constants.WifiList, wifiNamesList);

            StartActivityForResult(intent, RequestWifiNetworkName);
        }

        async void HandleButtonBackClick(object sender, System.EventArgs e)
        {
            if (btm != null)
            {
                btm.Abort();
                // Clearing btm makes a worker that is waiting inside its transaction see null in
                // its finally block. On failure it then returns without calling Step over the step
                // chosen here.
                btm = null;
            }

            // Maps the pending step back to the screen to return to. For example, on the Wi-Fi
            // screen nextStep is StepWifiConnecting, so Back shows the name screen. Values not
            // listed leave nextStep unchanged.
            switch (nextStep)
            {
                case StepErrorSsid:
                    nextStep = StepStart;
                    break;
                case StepErrorWifi:
                case StepErrorServer:
                case StepErrorConfiguration:
                    nextStep = StepWifi;
                    break;
                case StepSendConfiguration:
                case StepReboot:
                case StepManageDevices:
                    nextStep = StepWifi;
                    break;
                case StepWifiConnecting:
                    nextStep = StepName;
                    break;
            }

            await Step();
        }

        async void HandleButtonContinueClick(object sender, System.EventArgs e)
        {
            // Continue simply runs whatever step is pending.
            await Step();
        }

        /// <summary>
        /// Each screen case advances nextStep only when ReplaceFragment reports a change.
        /// StepReboot has no case, so while the flow waits for the gateway to reboot a call to
        /// Step() does nothing.
        /// </summary>
        async Task Step()
        {
            var didRelayout = false;

            switch (nextStep)
            {
                case StepStart:
                    {
                        didRelayout = ReplaceFragment(Resource.Id.main_fragment, GatewaySetupStepFragment.Create(GatewaySetupStepFragment.StepConnecting), null);

                        if (didRelayout)
                        {
                            HideStepper();

                            nextStep = StepName;

                            // nextStep is set before UpdateData because UpdateData ends by calling
                            // Step() itself.
                            await UpdateData(true);
                        }
                    }
                    break;
                case StepName:
                    {
                        didRelayout = ReplaceFragment(Resource.Id.main_fragment, new GatewayNameFragment());

                        if (didRelayout)
                        {
                            ShowStepper();

                            // Continue stays disabled until SetGatewayName receives a non-blank
                            // name.
                            DisableContinueButton();
                            DisableBackButton(hide: true);

                            nextStep = StepWifi;
                        }
                    }
                    break;
                case StepWifi:
                    {
                        didRelayout = ReplaceFragment(Resource.Id.main_fragment, new GatewayWifiFragment());

                        if (didRelayout)
                        {
                            DisableContinueButton();
                            EnableBackButton();

                            // Preselecting the phone's current network may enable Continue right
                            // away.
                            SetWifiNetworkDefaults();

                            nextStep = StepWifiConnecting;
                        }
                    }
                    break;
                case StepWifiConnecting:
                    {
                        // The "PROGRESS" tag is how TryWifiConnection, SendConfiguration and the
                        // scan handler find this fragment later.
                        didRelayout = ReplaceFragment(Resource.Id.main_fragment, GatewaySetupProgressFragment.Create(), "PROGRESS");

                        if (didRelayout)
                        {
                            DisableContinueButton();
                            EnableBackButton();

                            // TryWifiConnection sets the following step and calls Step() itself,
                            // so nextStep is not set here.
                            await TryWifiConnection();
                        }
                    }
                    break;
                case StepSendConfiguration:
                    // No fragment is swapped in here; the progress fragment from the Wi-Fi step
                    // stays on screen.
                    await SendConfiguration();
                    break;
                case StepManageDevices:
                    {
                        didRelayout = ReplaceFragment(Resource.Id.main_fragment, new GatewayAddDevicesFragment());

                        if (didRelayout)
                        {
                            // The relabelled Continue leads to StepEnd, which sends the plant
                            // update and returns to the main screen.
                            EnableContinueButton(Resource.String.GatewaySetupDoneLabel);
                            DisableBackButton(hide: true);

                            nextStep = StepEnd;

                            // Assigns every device to the new gateway as soon as the screen is
                            // shown.
                            await GatewayDevices.AssignAllDevicesToGateway.Execute();
                        }
                    }
                    break;
                case StepEnd:
                    {
                        await App.Api.UpdatePlant(PlantUpdateInfo.CreateForYesly(plant));

                        BaseActivity.NavigateToMain(this);
                    }
                    break;
                case StepErrorSsid:
                case StepErrorWifi:
                case StepErrorServer:
                case StepErrorConfiguration:
                    {
                        // The error fragment receives the error step code.
                        didRelayout = ReplaceFragment(Resource.Id.main_fragment, GatewayErrorFragment.Create(nextStep));

                        if (didRelayout)
                        {
                            ShowStepper();

                            // Continue is hidden, so Back, mapped in HandleButtonBackClick, is the
                            // only way forward.
                            DisableContinueButton(hide: true);
                            EnableBackButton();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Registers the gateway with the server, then writes the returned configuration to the
        /// gateway over BLE. It finishes by calling Step() with StepReboot, StepErrorServer or
        /// StepErrorConfiguration. It returns true only when no error occurred. When the
        /// transaction fails after Back has cleared btm, it returns false without calling Step().
        /// </summary>
        async Task<bool> SendConfiguration()
        {
            var showError = false;
            var skipStep = false;

            // Request a configuration to be sent to the gateway

            var result = await App.Api.RegisterGateway(plant, gatewayDeviceAddress, GatewayName, gatewayFlags);

            if (result.IsError)
            {
                nextStep = StepErrorServer;

                await Step();

                return false;
            }

            gatewayHandle = result.Data.GatewayHandle;

            var cfg = result.Data;

            // Takes the part of GatewayId before the first colon; for example "abc:1" becomes
            // "abc._mqtts._tcp.local".
            string name = cfg.GatewayId.Split(':')[0] + "._mqtts._tcp.local";

            // At this point, the gateway store has the new gateway record already included and the plant
            // So we need to create a new GatewayViewModel to have access to unassigned devices

            GatewayDevices = new GatewayViewModel(gatewayHandle, plant.Handle);

            // The fragment exists because this step follows StepWifiConnecting, which added it
            // with the "PROGRESS" tag.
            var fragment = SupportFragmentManager.FindFragmentByTag("PROGRESS") as GatewaySetupProgressFragment;

            fragment.SetConfigurationProgress(0);

            // Create our encodable based on the gateway key

            var encoder = DeviceGatewayEncoder.CreateWithKey(gatewayDevice, gatewayKey);

            // The writes are encoded with the gateway key and run in order. Each is followed by a
            // Check whose status byte must be 2. The final "r" command is written without any
            // check.
            btm = new BleTransactionManager(this, gatewayBleAddress, DeviceGatewayData.UuidDevice.ToUUID())
                .UseFastConnection(50, 500)
                .PrependDataLength(0)
                // Gateway write key
                .EncodeWrites(encoder)
                .Write(DeviceGatewayData.UuidClientKey.ToUUID(), Encoding.UTF8.GetBytes(cfg.GatewayKey), once: true, interval: 500)
                .Check(DeviceGatewayData.UuidClientKey.ToUUID(), CheckPredicate, validityCheck: CheckValidity)
                .Write(DeviceGatewayData.UuidCACertificate.ToUUID(), Encoding.UTF8.GetBytes(cfg.CACertificate), once: true, interval: 500)
                .Check(DeviceGatewayData.UuidCACertificate.ToUUID(), CheckPredicate, validityCheck: CheckValidity)
                .Write(DeviceGatewayData.UuidClientCrt.ToUUID(), Encoding.UTF8.GetBytes(cfg.GatewayCrt), once: true, interval: 500)
                .Check(DeviceGatewayData.UuidClientCrt.ToUUID(), CheckPredicate, validityCheck: CheckValidity)
                .Write(DeviceGatewayData.UuidGatewayHandle.ToUUID(), Encoding.UTF8.GetBytes(cfg.GatewayHandle), once: false, interval: 500)
                .Check(DeviceGatewayData.UuidGatewayHandle.ToUUID(), CheckPredicate, validityCheck: CheckValidity)
                .Write(DeviceGatewayData.UuidPlantHandle.ToUUID(), Encoding.UTF8.GetBytes(cfg.PlantHandle), once: false, interval: 500)
                .Check(DeviceGatewayData.UuidPlantHandle.ToUUID(), CheckPredicate, validityCheck: CheckValidity)
                .Write(DeviceGatewayData.UuidClientName.ToUUID(), Encoding.UTF8.GetBytes(name), once: true, interval: 500)
                .Check(DeviceGatewayData.UuidClientName.ToUUID(), CheckPredicate, validityCheck: CheckValidity)
                .Write(DeviceGatewayData.UuidClientKeyIndex.ToUUID(), new byte[] { (byte)cfg.ClientKeyIndex }, once: false, interval: 500)
                .Check(DeviceGatewayData.UuidClientKeyIndex.ToUUID(), CheckPredicate, validityCheck: CheckValidity)
                .Write(DeviceGatewayData.UuidServerAddress.ToUUID(), Encoding.UTF8.GetBytes(ApiService.MqttBase), once: true, interval: 500)
                .Check(DeviceGatewayData.UuidServerAddress.ToUUID(), CheckPredicate, validityCheck: CheckValidity)
                .Write(DeviceGatewayData.UuidCommands.ToUUID(), Encoding.UTF8.GetBytes("r"))
                ;

            try
            {
                // Progress

                btm.Progress += (sender, e) => RunOnUiThread(() =>
                {
                    fragment = SupportFragmentManager.FindFragmentByTag("PROGRESS") as GatewaySetupProgressFragment;

                    // Integer percentage; for example, 3 of 12 parts done gives 25.
                    fragment.SetConfigurationProgress(e.Progress * 100 / e.Total);
                });

                // Race

                await btm.Start();

                fragment = SupportFragmentManager.FindFragmentByTag("PROGRESS") as GatewaySetupProgressFragment;

                fragment.SetConfigurationOk();
                fragment.SetRebootProgress();

                // Update plant info

                var updater = new PlantUpdaterV2(App.Platform, App.Database);

                // The plant store is updated only after the gateway has accepted the whole
                // configuration.
                await updater.UpdateGateway(plant, App.Configuration.UserId, gatewayDeviceAddress, GatewayName, result.Data);

                // The gateway and its devices are loaded into GatewayDevices now, so the
                // manage-devices step can assign them.
                await GatewayDevices.LoadGateway.Execute(gatewayBleAddress);
                await GatewayDevices.LoadDevicesCommand.Execute();

                // Wait for the gateway to reboot
                nextStep = StepReboot;
            }
            catch (Exception ex)
            {
                App.Platform.Error(ex, "Error while sending configuration to gateway:");

                showError = true;
            }
            finally
            {
                // Back clears btm while a transaction is running. Seeing null here means the user
                // has already moved to another step.
                if (btm == null)
                {
                    // Another fail inside this transaction have caused the activity to end

                    skipStep = true;
                }

                btm = null;
            }

            if (showError)
            {
                if (skipStep)
                {
                    return false;
                }

                nextStep = StepErrorConfiguration;
            }

            // With StepReboot pending, Step() does nothing; the flow waits for
            // HandleScanResultReceived.
            await Step();

            return !showError;
        }

        private bool CheckValidity(byte[] data)
        {
            // Accepts any first byte of 2 or more, so a value such as 3 counts as a valid reply
            // that still fails CheckPredicate.
            return (data != null) && (data.Length > 0) && (data[0] >= 2);
        }

        private bool CheckPredicate(byte[] data)
        {
            // Passes only when the first byte is exactly 2.
            return (data != null) && (data.Length > 0) && data[0] == 2;
        }

        private void SetWifiNetworkDefaults()
        {
            UXSupport.HideKeyboard(this, stepper);

            var wifiManager = (Android.Net.Wifi.WifiManager)GetSystemService(WifiService);

            if (wifiManager != null && wifiManager.ConnectionInfo != null)
            {
                // Android reports the SSID wrapped in double quotes, so they are trimmed before
                // the name is compared with the scanned list.
                var connectedWifiName = wifiManager.ConnectionInfo.SSID.Trim('\"');

                if (wifiNamesList.Any(x => x.Equals(connectedWifiName)))
                {
                    // Pre-select it
                    SetWifiNetwork(connectedWifiName, null);
                }
            }
        }

        /// <summary>
        /// A null argument leaves the stored value as it was. Continue is enabled only while the
        /// stored SSID is non-empty after trimming.
        /// </summary>
        public void SetWifiNetwork(string ssid, string password)
        {
            if (ssid != null)
            {
                WifiSsid = ssid.Trim();
            }

            if (password != null)
            {
                WifiPassword = password;
            }

            if (!string.IsNullOrEmpty(WifiSsid))
            {
                EnableContinueButton();
            }
            else
            {
                DisableContinueButton();
            }
        }

        /// <summary>
        /// Writes the gateway key and the Wi-Fi credentials, then waits for the gateway's
        /// connection status. It ends by calling Step() with StepSendConfiguration or
        /// StepErrorWifi. It returns without calling Step() when the transaction was cut short by
        /// Back.
        /// </summary>
        async Task TryWifiConnection()
        {
            UXSupport.HideKeyboard(this, stepper);

            var showError = false;
            var skipStep = false;

            if (gatewayKey == null)
            {
                // A new key is created when the store has none. The same key is then written to
                // the gateway and used to encode every later write.
                gatewayKey = await App.PlantStore.CreateGatewayDeviceKey(gatewayDeviceAddress);
            }

            // A fixed 16-byte secret holding the values 0 to 15. It encodes only the first write,
            // the one that carries the gateway key.
            var deviceKey = new Key() { Secret = Enumerable.Range(0, 16).Select(x => (byte)x).ToArray() };
            var deviceEncoder = DeviceGatewayEncoder.CreateWithKey(gatewayDevice, deviceKey);

            var encoder = DeviceGatewayEncoder.CreateWithKey(gatewayDevice, gatewayKey);

            App.Platform.Debug("Sending signing key");

            // Two phases: the gateway key is written under deviceEncoder, then the SSID and
            // password are written under the gateway key. The password write waits 2000 between
            // attempts instead of 500.
            btm = new BleTransactionManager(this, gatewayBleAddress, DeviceGatewayData.UuidDevice.ToUUID())
                .UseFastConnection(50, 500)
                .PrependDataLength(0)
                // Device write key  (root if no vault is used) (step 1)
                .EncodeWrites(deviceEncoder)
                .Write(DeviceGatewayData.UuidDeviceKey.ToUUID(), gatewayKey.Secret, once: false, interval: 500)
                .Check(DeviceGatewayData.UuidDeviceKey.ToUUID(), CheckPredicate, validityCheck: CheckValidity)
                // Gateway write key  (gateway_write_key was already set as master by plant.info file - step 2)
                .EncodeWrites(encoder)
                .Write(DeviceGatewayData.UuidWifiSsid.ToUUID(), Encoding.UTF8.GetBytes(WifiSsid), once: false, interval: 500)
                .Check(DeviceGatewayData.UuidWifiSsid.ToUUID(), CheckPredicate, validityCheck: CheckValidity)
                .Write(DeviceGatewayData.UuidWifiPassword.ToUUID(), Encoding.UTF8.GetBytes(WifiPassword), once: false, interval: 2000)
                .Check(DeviceGatewayData.UuidWifiPassword.ToUUID(), CheckPredicate, validityCheck: CheckValidity)
                .Check(DeviceGatewayData.UuidWifiSsid.ToUUID(), data =>
                {
                    // The final check on the SSID status passes on 8. The validity test also
                    // accepts 9, and the callback sets showError when the check fails; a reply of
                    // 9, for example, leads to the Wi-Fi error screen.
                    return data[0] == 8;
                }, (u, data, check) =>
                {
                    showError = !check;
                },
                    data =>
                    {
                        return data[0] == 8 ||
                               data[0] == 9;
                    }, 1000);

            try
            {
                // Race

                var workTask = btm.Start();
                // The gateway gets 60 seconds here, three times the 20 allowed for the scan read.
                var sleepTask = Task.Delay(TimeSpan.FromSeconds(60));
                var completedTask = await Task.WhenAny(workTask, sleepTask);

                if (completedTask == sleepTask || !completedTask.IsCompletedSuccessfully)
                {
                    btm.Abort();

                    showError = true;
                }
            }
            catch
            {
                showError = true;
            }
            finally
            {
                if (btm == null)
                {
                    // Another fail inside this transaction have caused the activity to end

                    skipStep = true;
                }

                btm = null;
            }

            if (showError)
            {
                if (skipStep)
                {
                    return;
                }

                nextStep = StepErrorWifi;
            }
            else
            {
                (SupportFragmentManager.FindFragmentByTag("PROGRESS") as GatewaySetupProgressFragment).SetWifiOk();

                // The configuration step runs at once through Step(), because the
                // StepSendConfiguration case calls SendConfiguration directly.
                nextStep = StepSendConfiguration;
            }

            await Step();
        }

        /// <summary>
        /// A text set here is kept on later calls, because neither method resets it.
        /// </summary>
        public void EnableContinueButton(int? buttonTextId = null)
        {
            buttonContinue.Enabled = true;

            buttonContinue.SetTextColor(new Android.Graphics.Color(Android.Support.V4.Content.ContextCompat.GetColor(this, Resource.Color.yellow_text)));
            buttonContinue.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_chevron_right_white_x16, 0);

            UXSupport.SetVisible(buttonContinue, true);

            if (buttonTextId.HasValue)
            {
                buttonContinue.SetText(buttonTextId.Value);
            }
        }

        public void DisableContinueButton(bool hide = false)
        {
            buttonContinue.Enabled = false;

            buttonContinue.SetTextColor(new Android.Graphics.Color(Android.Support.V4.Content.ContextCompat.GetColor(this, Resource.Color.white)));
            buttonContinue.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_chevron_right_inactive_x16, 0);

            // With hide false the button stays visible but greyed; with hide true it is removed
            // from view.
            UXSupport.SetVisible(buttonContinue, !hide);
        }

        public void EnableBackButton(int? buttonTextId = null)
        {
            buttonBack.Enabled = true;

            buttonBack.SetTextColor(new Android.Graphics.Color(Android.Support.V4.Content.ContextCompat.GetColor(this, Resource.Color.yellow)));
            buttonBack.SetCompoundDrawablesWithIntrinsicBounds(Resource.Drawable.ic_chevron_left_yellow_x16, 0, 0, 0);

            UXSupport.SetVisible(buttonBack, true);

            if (buttonTextId.HasValue)
            {
                buttonBack.SetText(buttonTextId.Value);
            }
        }

        public void DisableBackButton(bool hide = false)
        {
            buttonBack.Enabled = false;

            buttonBack.SetTextColor(new Android.Graphics.Color(Android.Support.V4.Content.ContextCompat.GetColor(this, Resource.Color.white)));
            buttonBack.SetCompoundDrawablesWithIntrinsicBounds(Resource.Drawable.ic_chevron_left_inactive_x16, 0, 0, 0);

            UXSupport.SetVisible(buttonBack, !hide);
        }

        #region Stepper visibility

        private void HideStepper()
        {
            UXSupport.SetVisible(stepper, false);
        }

        private void ShowStepper()
        {
            UXSupport.SetVisible(stepper, true);
        }

        #endregion

        public void SetGatewayName(string name)
        {
            // Trimming makes a blank entry such as "   " empty, which disables Continue.
            GatewayName = name.Trim();

            if (GatewayName.Length > 0)
            {
                EnableContinueButton();
            }
            else
            {
                DisableContinueButton();
            }
        }

        public async void DeviceAssigned(GatewayRemoteItem item, bool isAssignedToGateway)
        {
            // Sends the full plant update on each assignment, whichever device or direction is
            // reported.
            await App.Api.UpdatePlant(PlantUpdateInfo.CreateForYesly(plant));
        }
    }
}
