/*
 * Walks the user through connecting a gateway to Wi-Fi over BLE as a small state machine. nextStep
 * names the screen to show next, and Step shows it, sets the buttons and advances nextStep. The
 * start step reads the gateway's scanned network names over BLE. The Wi-Fi step collects an SSID
 * and password, which the connecting step writes with the gateway's key before sending a command.
 * The activity then waits in the reboot step until the gateway's advertisement appears, which
 * enables Continue to finish, while failures route to error screens whose Back button returns to
 * an earlier step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;
using Java.Util;
using IntentData = PelraRio.Constants;

namespace PelraRio
{
  [Activity(ScreenOrientation = ScreenOrientation.Portrait, Label = "@string/app_name")]
  public class GatewayWifiSetupActivity : BaseActivity
  {
    /// <summary>
    /// Step values read by Step and the button handlers; the two error values are also passed to
    /// GatewayErrorFragment.Create.
    /// </summary>
    public const int StepStart = 1;
    public const int StepWifi = 3;
    public const int StepWifiConnecting = 4;
    public const int StepReboot = 5;
    public const int StepEnd = 6;

    public const int StepErrorSsid = 9;
    public const int StepErrorWifi = 10;

    /// <summary>
    /// Request code for the network chooser, matched in OnActivityResult.
    /// </summary>
    private const int RequestWifiNetworkName = 1000;

    /// <summary>
    /// Filled by SetWifiNetwork and written to the gateway by TryWifiConnection.
    /// </summary>
    public string WifiSsid;
    public string WifiPassword;

    /// <summary>
    /// Names from the gateway's BLE scan read; cleared at the start of each UpdateData.
    /// </summary>
    List<string> wifiNamesList = new List<string>();
    /// <summary>
    /// From the intent: this address is used for BLE connections, while gatewayDeviceAddress is
    /// matched against scan results and used for wake advertisements.
    /// </summary>
    private string gatewayBleAddress;
    private string gatewayDeviceAddress;
    private Plant plant;
    
    /// <summary>
    /// The step that the next Step call will show.
    /// </summary>
    private int nextStep = StepStart;

    protected override int LayoutResource { get { return Resource.Layout.activity_gateway_wifi; } }
    private ViewGroup stepper;
    private Button buttonContinue;
    private Button buttonBack;
    /// <summary>
    /// Non-null only while a transaction runs; KeepAwake skips wake sends then and Home aborts it.
    /// </summary>
    BleTransactionManager btm;
    IHardwareBleAdvertiser advertiser;
    Handler keepAwakeHandler;

    protected override async void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      // Starts the start step, which runs the first BLE read.
      await Step();
    }

    protected override void OnPause()
    {
      base.OnPause();
      // Only scanning pauses here; a running transaction is left alone.
      BleScannerPause();
    }

    protected override async void OnResume()
    {
      base.OnResume();
      await App.Hardware.CheckHardware(this);
      if (!App.Hardware.IsBluetoothEnabled || !await BleScannerResume(HandleScanResultReceived))
      {
        Finish();
        ShowToast(Resource.String.error_ble_device_not_supported);
        return;
      }

      await KeepAwake();
      UpdateUI(true);
    }

    /// <summary>
    /// Reposts itself every 12000 ms while CanUpdateUI holds, sending a wake to
    /// gatewayDeviceAddress through a Device built just for that call; when CanUpdateUI is false
    /// the handler becomes null and the loop ends.
    /// </summary>
    private async Task KeepAwake()
    {
      Handler newKeepAwakeHandler = null;

      if (CanUpdateUI)
      {
        if (advertiser == null)
          advertiser = await App.Hardware.CreateBleAdvertiser(this);

        if (btm == null && !advertiser.IsSending && gatewayDeviceAddress != null)
          await advertiser.SendAwake(new Device { Address = gatewayDeviceAddress }, 3);

        newKeepAwakeHandler = keepAwakeHandler ?? new Handler();
        newKeepAwakeHandler.PostDelayed(async () => await KeepAwake(), 12000);
      }

      keepAwakeHandler = newKeepAwakeHandler;
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
      if (item.ItemId == Android.Resource.Id.Home)
      {
        // Aborts any running transaction before closing.
        if (btm != null)
          btm.Abort();
        Finish();
        return true;
      }

      return base.OnOptionsItemSelected(item);
    }

    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
    {
      base.OnActivityResult(requestCode, resultCode, data);

      if (resultCode == Result.Ok)
      {
        switch (requestCode)
        {
          case RequestWifiNetworkName:
            // Only the SSID comes back from the chooser; the null password keeps WifiPassword as
            // it was.
            SetWifiNetwork(data.GetStringExtra(IntentData.WifiSsid), null);
            break;
        }
      }
    }

    protected override void SetupData()
    {
      gatewayBleAddress = Intent.GetStringExtra(IntentData.BleAddress);
      gatewayDeviceAddress = Intent.GetStringExtra(IntentData.DeviceAddress);
    }

    protected override void SetupUI()
    {
      base.SetupUI();

      SetTitle(Resource.String.add_gateway_text_12, true);
      Toolbar.SetNavigationIcon(Resource.Drawable.action_bar_back);

      stepper = FindViewById<ViewGroup>(Resource.Id.gateway_setup_navigator);
      buttonContinue = FindViewById<Button>(Resource.Id.button_continue);
      buttonBack = FindViewById<Button>(Resource.Id.button_back);

      UXSupport.SetVisible(buttonBack, false, ViewStates.Invisible);

      buttonContinue.Click += HandleButtonContinueClick;
      buttonBack.Click += HandleButtonBackClick;
    }

    /// <summary>
    /// Reads the gateway's Wi-Fi scan list within 20 seconds, then calls Step: nextStep is already
    /// StepWifi from the start step, or becomes StepErrorSsid on timeout or failure.
    /// </summary>
    protected override async Task UpdateData(bool isCreate)
    {
      var showError = false;
      this.wifiNamesList.Clear();
      plant = await App.PlantStore.GetPlant(Intent.GetStringExtra(IntentData.PlantHandle));

      btm = new BleTransactionManager(this, gatewayBleAddress, DeviceGatewayData.UuidDevice.ToUUID())
        .UseFastConnection(50, 500)
        .Read(DeviceGatewayData.UuidWiFiScan.ToUUID(), HandleWiFiScanData, canStream: true);

      try
      {
        var task = btm.Start();
        var sleepTask = Task.Delay(TimeSpan.FromSeconds(20));

        var first = await Task.WhenAny(task, sleepTask);
        if (first == sleepTask || !first.IsCompletedSuccessfully)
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
        btm = null;
      }

      if (showError)
        nextStep = StepErrorSsid;
      
      await Step();
    }

    /// <summary>
    /// Splits zero-terminated UTF-8 names: bytes "ab\0cd\0" add "ab" and "cd". Bytes are collected
    /// per call, so trailing bytes without a zero are not added, and two zeros in a row add an
    /// empty name.
    /// </summary>
    private void HandleWiFiScanData(UUID uuid, byte[] data)
    {
      var bytes = new List<byte>();
      foreach (var b in data)
      {
        if (b != 0)
          bytes.Add(b);
        else
        {
          wifiNamesList.Add(System.Text.Encoding.UTF8.GetString(bytes.ToArray()));
          bytes = new List<byte>();
        }
      }
    }

    void HandleScanResultReceived(object sender, ScanResultEventArgs e)
    {
      // Counts only a direct gateway advertisement from the expected address while waiting in
      // StepReboot; it marks the reboot done in the PROGRESS fragment and moves to StepEnd.
      if(e.Device.Tag == DeviceInfo.FinderGateway && e.Device.Address == gatewayDeviceAddress && !e.IsRepeater && nextStep == StepReboot)
      {
        RunOnUiThread(() => 
        {
          (SupportFragmentManager.FindFragmentByTag("PROGRESS") as GatewaySetupProgressFragment).SetRebootOk();
          EnableContinueButton();
          nextStep = StepEnd;
        });
      }
    }

    /// <summary>
    /// Passes the scanned names to the chooser; its result arrives in OnActivityResult.
    /// </summary>
    public void SelectWifiNetwork()
    {
      var intent = new Intent(this, typeof(GatewayWifiChooserActivity));
      intent.PutStringArrayListExtra(IntentData.WifiList, wifiNamesList);
      StartActivityForResult(intent, RequestWifiNetworkName);
    }

    /// <summary>
    /// Back acts only on error steps: an SSID error retries the start step and its BLE read, and a
    /// Wi-Fi error returns to the network form.
    /// </summary>
    private async void HandleButtonBackClick(object sender, EventArgs e)
    {
      switch (nextStep)
      {
        case StepErrorSsid:
          nextStep = StepStart;
          await Step();
          break;
        case StepErrorWifi:
          nextStep = StepWifi;
          await Step();
          break;
      }
    }

    private async void HandleButtonContinueClick(object sender, EventArgs e)
    {
      await Step();
    }

    /// <summary>
    /// Does nothing when the UI can't be updated, leaving nextStep unchanged. StepReboot has no
    /// case, so a Step call there shows nothing and the scan handler moves things on.
    /// </summary>
    async Task Step()
    {
      if(!CanUpdateUI)
        return;

      switch (nextStep)
      {
        case StepStart:
          ReplaceFragment(Resource.Id.container, GatewaySetupStepFragment.Create(GatewaySetupStepFragment.StepConnecting));
          HideStepper();
          nextStep = StepWifi;
          // UpdateData calls Step itself, so the start step chains straight into StepWifi or
          // StepErrorSsid.
          await UpdateData(true);
          break;
        case StepWifi:
          ReplaceFragment(Resource.Id.container, new GatewayWifiFragment());
          DisableBackButton(true);
          DisableContinueButton(false);
          // Continue was just disabled and is re-enabled only if a default SSID gets set here.
          SetWifiNetworkDefaults();
          ShowStepper();
          nextStep = StepWifiConnecting;
          break;
        case StepWifiConnecting:
          ReplaceFragment(Resource.Id.container, GatewaySetupProgressFragment.Create(), "PROGRESS");
          DisableContinueButton(false);
          EnableBackButton();
          // TryWifiConnection ends by calling Step with the nextStep it chose.
          await TryWifiConnection();
          break;
        case StepEnd:
          Finish();
          break;
        case StepErrorSsid:
        case StepErrorWifi:
          ReplaceFragment(Resource.Id.container, GatewayErrorFragment.Create(nextStep));
          ShowStepper();
          DisableContinueButton(true);
          EnableBackButton();
          break;
      }
    }

    /// <summary>
    /// Preselects the phone's current network, with the surrounding quotes Android adds to SSIDs
    /// trimmed, but only when the gateway reported that exact name.
    /// </summary>
    private void SetWifiNetworkDefaults()
    {
      UXSupport.HideKeyboard(this, stepper);

      // Try to automatically set to WIFI SSID name
      var wifi = (WifiManager)GetSystemService(Context.WifiService);
      if (wifi != null && wifi.ConnectionInfo != null)
      {
        var connectedWifiName = wifi.ConnectionInfo.SSID.Trim('"');
        if (wifiNamesList.Any(x => x.Equals(connectedWifiName)))
        {
          SetWifiNetwork(connectedWifiName, null);
        }
      }
    }

    /// <summary>
    /// Null arguments keep earlier values; Continue is enabled only when the trimmed SSID is
    /// non-empty.
    /// </summary>
    public void SetWifiNetwork(string ssid, string password)
    {
      if (ssid != null)
        WifiSsid = ssid.Trim();

      if (password != null)
        WifiPassword = password;

      if (!String.IsNullOrEmpty(WifiSsid))
        EnableContinueButton();
      else
        DisableContinueButton();
    }

    async Task TryWifiConnection()
    {
      UXSupport.HideKeyboard(this, stepper);
      var showError = false;
      
      // The gateway is found by its device address, and its gateway key at index 0 encodes the
      // writes.
      var gateway = await App.PlantStore.GetGatewayByAddress(gatewayDeviceAddress);
      var key = await App.PlantStore.GetDeviceKey(gateway.Handle, Key.TypeGateway, 0);
      var encoder = (DeviceGatewayEncoder)BleDeviceEncoder.CreateWithKey(gateway, key);

      // Sequence: write the SSID and wait for reply byte 2, write the password and wait the same
      // way, wait on the SSID characteristic for 0x08, then write the command "r"; the whole run
      // has 60 seconds.
      this.btm = new BleTransactionManager(this, gatewayBleAddress, DeviceGatewayData.UuidDevice.ToUUID())
        .UseFastConnection(50, 500)
        .PrependDataLength(0)
        .EncodeWrites(encoder)
        .Write(DeviceGatewayData.UuidWifiSsid.ToUUID(), System.Text.Encoding.UTF8.GetBytes(WifiSsid), write: false, delay: 500)
        .Check(DeviceGatewayData.UuidWifiSsid.ToUUID(), CheckPredicate, null, CheckValidity)

        .Write(DeviceGatewayData.UuidWifiPassword.ToUUID(), System.Text.Encoding.UTF8.GetBytes(WifiPassword), write: false, delay: 2000)
        .Check(DeviceGatewayData.UuidWifiPassword.ToUUID(), CheckPredicate, null, CheckValidity)
        
        .Check(DeviceGatewayData.UuidWifiSsid.ToUUID(), (data) => (data[0] == 0x08), null, (data) => (data[0] == 0x08 || data[0] == 0x09), 1000)

        .Write(DeviceGatewayData.UuidCommands.ToUUID(), System.Text.Encoding.UTF8.GetBytes("r"), write: false);

      try
      {
        var task = btm.Start();
        var sleepTask = Task.Delay(TimeSpan.FromSeconds(60));

        var first = await Task.WhenAny(task, sleepTask);
        if (first == sleepTask || !first.IsCompletedSuccessfully)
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
        btm = null;
      }

      if (showError)
        nextStep = StepErrorWifi;
      else
      {
        // On success the progress fragment shows Wi-Fi and configuration done and the reboot
        // pending, and Step then idles in StepReboot.
        var progressFragment = (SupportFragmentManager.FindFragmentByTag("PROGRESS") as GatewaySetupProgressFragment);
        progressFragment.SetWifiOk();
        progressFragment.SetConfigurationOk();
        progressFragment.SetRebootProgress();
        nextStep = StepReboot;
        
      }

      await Step();
    }

    /// <summary>
    /// A reply is acceptable when its first byte is 2 or more, while CheckPredicate needs exactly
    /// 2; null or empty data fails both.
    /// </summary>
    private bool CheckValidity(byte[] data)
    {
      return (data != null && data.Length > 0 && data[0] >= 0x02);
    }

    private bool CheckPredicate(byte[] data)
    {
      return (data != null && data.Length > 0 && data[0] == 0x02);
    }

    /// <summary>
    /// Enables Continue with the accent colour and blue chevron; a given resource id replaces its
    /// text.
    /// </summary>
    public void EnableContinueButton(int? buttonTextId = null)
    {
      buttonContinue.Enabled = true;
      buttonContinue.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.colorAccent)));
      buttonContinue.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.icon_chev_right_blue, 0);
      UXSupport.SetVisible(buttonContinue, true, ViewStates.Invisible);

      if(buttonTextId != null)
        buttonContinue.SetText((int)buttonTextId);
    }

    /// <summary>
    /// hide false keeps the button shown but greyed; true hides it as well.
    /// </summary>
    public void DisableContinueButton(bool hide = false)
    {
      buttonContinue.Enabled = false;
      buttonContinue.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.clean_grey)));
      buttonContinue.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.icon_chev_right_grey, 0);
      UXSupport.SetVisible(buttonContinue, !hide, ViewStates.Invisible);
    }

    /// <summary>
    /// Enables Back with the dark grey text and blue chevron; a given resource id replaces its
    /// text.
    /// </summary>
    public void EnableBackButton(int? buttonTextId = null)
    {
      buttonBack.Enabled = true;
      buttonBack.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.clean_dark_grey)));
      buttonBack.SetCompoundDrawablesWithIntrinsicBounds(Resource.Drawable.icon_chev_left_blue, 0, 0, 0);
      UXSupport.SetVisible(buttonBack, true, ViewStates.Invisible);

      if(buttonTextId != null)
        buttonBack.SetText((int)buttonTextId);
    }

    /// <summary>
    /// hide false keeps Back shown but greyed; true hides it.
    /// </summary>
    public void DisableBackButton(bool hide = false)
    { 
      buttonBack.Enabled = false;
      buttonBack.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.clean_grey)));
      buttonBack.SetCompoundDrawablesWithIntrinsicBounds(Resource.Drawable.icon_chev_left_grey, 0, 0, 0);
      UXSupport.SetVisible(buttonBack, !hide, ViewStates.Invisible);
    }

    /// <summary>
    /// The stepper stays hidden during the initial connect and is shown from the Wi-Fi and error
    /// steps on.
    /// </summary>
    private void HideStepper()
    {
      UXSupport.SetVisible(stepper, false, ViewStates.Invisible);
    }

    private void ShowStepper()
    {
      UXSupport.SetVisible(stepper, true, ViewStates.Invisible);
    }
  }
}
