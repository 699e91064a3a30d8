/*
 * Drives a firmware update for one BLE device. The activity loads the device from the store using
 * the handle in its intent, then watches scan results to learn the device's current firmware
 * version. It swaps fragments in one container as the user moves from checking, to downloading, to
 * streaming the image. CheckForUpdates must succeed before DownloadFirmware, and DownloadFirmware
 * must fill firmwareData before UpdateFirmware, since each reads what the previous one set. A
 * timed KeepAwake loop sends wake advertisements while no transaction is running, and after a
 * successful stream isReboot makes the next sighting of the device show the done fragment with its
 * new version.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;
using IntentData = PelraRio.Constants;

namespace PelraRio
{
  [Activity(ScreenOrientation = ScreenOrientation.Portrait, Label = "@string/device_update_activity_title")]
  public class DeviceUpdateActivity : BaseActivity
  {
    /// <summary>
    /// Set by CheckForUpdates and null after a failed check; DownloadFirmware reads its
    /// DownloadUrl.
    /// </summary>
    public FirmwareUpdateData FirmwareUpdate;
    
    private const string CheckFragmentTag = "FRAGMENT-CHECK";

    /// <summary>
    /// Loaded by UpdateData on each resume; while null, the scan handler and KeepAwake do nothing
    /// with it.
    /// </summary>
    Device device;
    public int DeviceVersion; // used to display to user in check fragment until updated and checked, then match the device
    /// <summary>
    /// Raw image filled by DownloadFirmware; its length and checksum go into the start packet and
    /// the bytes are streamed unpadded.
    /// </summary>
    byte[] firmwareData;
    /// <summary>
    /// Non-null only while UpdateFirmware's transaction runs, so OnPause and KeepAwake use it as a
    /// busy flag.
    /// </summary>
    BleTransactionManager btm;
    IHardwareBleAdvertiser advertiser;
    /// <summary>
    /// Set when a transaction succeeds so the next scan sighting shows the done fragment, then
    /// cleared there.
    /// </summary>
    bool isReboot;
    /// <summary>
    /// Reset in OnResume so the first sighting after each resume refreshes the version and hides
    /// the overlay.
    /// </summary>
    bool deviceFound;
    Handler keepAwakeHandler;

    protected override int LayoutResource { get { return Resource.Layout.activity_device_update; } }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
      if (item.ItemId == Android.Resource.Id.Home)
      {
        Finish();
        return true;
      }

      return base.OnOptionsItemSelected(item);
    }

    /// <summary>
    /// Only when a transaction is running does leaving the screen hide the overlay, pause scanning
    /// and abort it; the advertiser is dropped so KeepAwake creates a fresh one later.
    /// </summary>
    protected override void OnPause()
    {
      base.OnPause();
      if (btm != null)
      {
        HideBusyOverlay();
        BleScannerPause();
        btm.Abort();
        advertiser = null;
      }
    }

    protected override async void OnResume()
    {
      base.OnResume();
      // Once resumed, any cascading update fragment loading makes the busy 
      // overlay occur at a seemingly random point. Explicitly showing the
      // busy overlay ensures its onscreen while waiting for any subsequent
      // update check to occur.
      deviceFound = false;
      RunOnUiThread(() => ShowBusyOverlay());
      await App.Hardware.CheckHardware(this);
      // Bluetooth must be on and the scanner started before anything else; otherwise the activity
      // closes with a toast.
      if (!App.Hardware.IsBluetoothEnabled || !await BleScannerResume(HandleScanResultReceived))
      {
        Finish();
        ShowToast(Resource.String.error_ble_device_not_supported);
        return;
      }
      
      // Runs before UpdateData loads the device, so on a first resume device can still be null and
      // this pass only schedules the next one.
      await KeepAwake();
      await UpdateData(false);
      UpdateUI();
    }

    void HandleScanResultReceived(object sender, ScanResultEventArgs e)
    {
      // Only direct advertisements from this device's address count; repeater copies are ignored.
      if (device != null && e.Device.Address == device.Address && !e.IsRepeater)
      {
        RunOnUiThread(() => 
        {
          // First sighting after a resume: the reported version replaces the shown one and the
          // check fragment is rebuilt to display it.
          if (!deviceFound)
          {
            DeviceVersion = e.Device.FirmwareVersion;

            UpdateUI();
            
            HideBusyOverlay();
            deviceFound = true;
          }

          // After a successful stream, the device's next advertisement carries its new version,
          // which the done fragment shows.
          if (isReboot)
          {
            DeviceVersion = e.Device.FirmwareVersion;
            ShowUpdateDoneFragment();
            // We could just call ShowUpdateCheckFragment(), but I'd like
            // the user to know theys been updated and that they can 
            // verify it for sure should they desire.
            isReboot = false;
          }
        });
      }
    }

    /// <summary>
    /// Reposts itself on a Handler while CanUpdateUI holds: after 50 ms when nothing was sent, or
    /// 12000 ms after a wake burst. When CanUpdateUI is false nothing is posted and
    /// keepAwakeHandler becomes null, ending the loop.
    /// </summary>
    private async Task KeepAwake()
    {
      Handler newKeepAwakeHandler = null;

      if (CanUpdateUI)
      {
        var delay = 50;

        if (advertiser == null)
          advertiser = await App.Hardware.CreateBleAdvertiser(this);

        // Wakes go out only when no transaction owns the connection, the advertiser is idle and
        // the device is known.
        if (btm == null && !advertiser.IsSending && device != null)
        {
          await advertiser.SendAwake(device, 3);

          // Post a delay longer than the 800 that will take to run
          // the next time around to prevent an overlap.
          delay = 12000;
        }

        newKeepAwakeHandler = keepAwakeHandler ?? new Handler();
        newKeepAwakeHandler.PostDelayed(async () => await KeepAwake(), delay);
      }

      keepAwakeHandler = newKeepAwakeHandler;
    }

    protected override void SetupUI()
    {
      base.SetupUI();
      SetTitle(Resource.String.device_update_activity_title, true);
      Toolbar.SetNavigationIcon(Resource.Drawable.action_bar_back);
      // Set for the whole screen; UpdateFirmware sets it again and clears it in its finally block,
      // so after any attempt the flag is off.
      this.Window.AddFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
    }

    protected override async Task UpdateData(bool isCreate)
    {
      var handle = Intent.GetStringExtra(IntentData.DeviceHandle);
      device = await App.PlantStore.GetDevice(handle);
    }

    private void UpdateUI()
    {
      ShowUpdateCheckFragment(true);
    }

    /// <summary>
    /// isCreate bypasses the CanUpdateUI gate and is what UpdateUI passes; each call puts a new
    /// check fragment under CheckFragmentTag.
    /// </summary>
    public void ShowUpdateCheckFragment(bool isCreate = false)
    {
      if (CanUpdateUI || isCreate)
      {
        ReplaceFragment(Resource.Id.container, new DeviceUpdateCheckFragment(), CheckFragmentTag);
      }
    }

    public void ShowUpdateDoneFragment()
    {
      if (CanUpdateUI)
      {
        // Another check non-animated check fragment, but we'll set it to "Updated !"
        ReplaceFragment(Resource.Id.container, new DeviceUpdateCheckFragment { IsUpdated = true }, CheckFragmentTag);
      }
    }

    public void ShowNewVersionFragment()
    {
      if (CanUpdateUI)
      {
        ReplaceFragment(Resource.Id.container, new DeviceUpdateNewFragment());
      }
    }

    public void ShowDownloadingFragment()
    {
      if (CanUpdateUI)
      {
        ReplaceFragment(Resource.Id.container, new DeviceUpdateProgressFragment { IsDownload = true });
      }
    }

    public void ShowDownloadOkFragment()
    {
      if (CanUpdateUI)
      {
        ReplaceFragment(Resource.Id.container, new DeviceUpdateDownloadOkFragment());
      }
    }

    public void ShowErrorFragment(bool isDownload)
    {
      if (CanUpdateUI)
      {
        ReplaceFragment(Resource.Id.container, new DeviceUpdateErrorFragment { IsDownload = isDownload });
      }
    }

    public void ShowUpdatingFragment()
    {
      if (CanUpdateUI)
      {
        ReplaceFragment(Resource.Id.container, new DeviceUpdateProgressFragment());
      }
    }

    public void ShowRebootFragment()
    {
      if (CanUpdateUI)
      {
        ReplaceFragment(Resource.Id.container, new DeviceUpdateProgressFragment { IsReboot = true });
      }
    }

    public async Task<bool> CheckForUpdates()
    {
      // The server is asked with the device tag, handle and the version last seen in a scan.
      var result = await App.Api.CheckFirmwareUpdate(device.Tag, device.Handle, DeviceVersion);
      // Cleared first so a failed check never leaves an older result in place.
      FirmwareUpdate = null;
      if(result != null && result.IsOk)
      {
        FirmwareUpdate = result.Data;
      }

      // True only when a result with a download URL came back; a result without a URL counts as no
      // update.
      return FirmwareUpdate != null && FirmwareUpdate.DownloadUrl != null;
    }

    public async Task<bool> DownloadFirmware(Action<int> progressUpdate)
    {
      // Only 0 is reported; the download itself reports no progress.
      progressUpdate?.Invoke(0);
      var result = await App.Api.DownloadFirmwareUpdate(FirmwareUpdate.DownloadUrl);
      if(result.IsOk)
      {
        firmwareData = result.Data;
        return true;
      }

      return false;
    }

    public async Task<bool> UpdateFirmware(Action<int> progressUpdate)
    {
      this.Window.AddFlags(Android.Views.WindowManagerFlags.KeepScreenOn);

      var showError = false;
      progressUpdate?.Invoke(0);
      
      // The device's key of type Key.TypeMaster, index 0, builds the encoder for the start packet.
      var key = await App.Database.LoadKeyByDevice(device.Handle, Key.TypeMaster, 0);
      var encoder = BleDeviceEncoder.CreateWithKey(device, key);

      // The length sent in the header is rounded up to a multiple of 16. Example: 1000 bytes gives
      // 1000 % 16 = 8, extra 8, aligned 1008; a 1024-byte image stays 1024.
      var alignedLength = firmwareData.Length;
      if (alignedLength % 16 != 0)
      {
        var extraSpace = 16 - (alignedLength % 16);
        alignedLength += extraSpace;
      }

      // The last three header bytes carry alignedLength high to low: 1008 gives 1008/65536 = 0,
      // (byte)(1008/256) = 3, 1008 % 256 = 240. Each cast keeps only the low eight bits of its
      // quotient.
      var data = await encoder.EncodeFirmwareUpdate(new byte[] { 0x01, 0x00, 0x00, (byte)(alignedLength / 256 / 256), (byte)(alignedLength / 256), (byte)(alignedLength % 256) }, 4);

      // A 32-bit checksum of the unpadded image is written into the encoded packet at byte offset
      // 14.
      BitUtils.PutUInt32Big(BitUtils.Checksum32(firmwareData), data, 14);
      
      // Delays depend on the device model and the platform name.
      var (retryDelay, writeStreamDelay, checkDelay, checkMax) = BleDeviceSupport.GetDeviceDelays(Devices.GetDevice(device.Tag), App.Platform.Name);

      // Order: write the start packet, wait for the start reply, stream the image, wait for the
      // end reply.
      this.btm = new BleTransactionManager(this, device.Address, DeviceGatewayData.UuidDevice.ToUUID())
        .UseFastConnection(writeStreamDelay, retryDelay)
        .Write(YeslyDeviceData.UuidFirmwareWrite.ToUUID(), data, delay: checkDelay)
        .Check(YeslyDeviceData.UuidFirmwareCheck.ToUUID(), IsFirmwareStartAccepted, null, IsFirmwareStartValid)
        .WriteStream(YeslyDeviceData.UuidFirmwareWrite.ToUUID(), firmwareData, delay: checkMax - 10) // Its important that we don't create delay in the streaming
        .Check(YeslyDeviceData.UuidFirmwareCheck.ToUUID(), IsFirmwareEndAccepted, null, IsFirmwareEndValid);
      // Progress is reported only for the stream step, as an integer percent: Progress 512 of
      // Total 2048 gives 25.
      btm.Progress += (object sender, BleTransactionManagerProgressEventArgs e) => 
          {
            if (e.IsStreamWrite)
              progressUpdate?.Invoke(e.Progress * 100 / e.Total);
          };

      try
      {
        var task = btm.Start();
        // The transaction races a 300 second timer; if the timer wins or the task faults or is
        // canceled, the transaction is aborted and the attempt fails.
        var sleepTask = Task.Delay(TimeSpan.FromSeconds(300));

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
        // Cleared in every outcome so KeepAwake resumes wake sends and OnPause has nothing left to
        // abort.
        btm = null;
        this.Window.ClearFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
      }

      // Success arms the reboot handling in HandleScanResultReceived.
      isReboot = !showError;

      return isReboot;
    }

    /// <summary>
    /// Start reply: four bytes, first byte 1, last byte 1 to 5 or 254; only 254 also passes
    /// IsFirmwareStartAccepted.
    /// </summary>
    private static bool IsFirmwareStartValid(byte[] data)
    {
      return data.Length == 4 && data[0] == 1 && (data[3] >= 1 && data[3] <= 5 || data[3] == 254);
    }

    /// <summary>
    /// End reply: same shape with first byte 2, and 255 as the value IsFirmwareEndAccepted
    /// requires.
    /// </summary>
    private static bool IsFirmwareEndValid(byte[] data)
    {
      return data.Length == 4 && data[0] == 2 && (data[3] >= 1 && data[3] <= 5 || data[3] == 255);
    }

    private static bool IsFirmwareStartAccepted(byte[] data)
    {
      return data.Length == 4 && data[3] == 254;
    }

    private static bool IsFirmwareEndAccepted(byte[] data)
    {
      return data.Length == 4 && data[3] == 255;
    }
  }

  /// <summary>
  /// Shows the device version and a check button; with IsUpdated set it shows the done title and
  /// icon, otherwise the title is hidden.
  /// </summary>
  public class DeviceUpdateCheckFragment : BaseFragment
  {
    public bool IsUpdated { get; set; }

    TextView title;
    TextView versionNumber;
    Button buttonCheck;
    ImageView icon;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      View view = inflater.Inflate(Resource.Layout.fragment_device_update_check, container, false);
      title = view.FindViewById<TextView>(Resource.Id.title);
      versionNumber = view.FindViewById<TextView>(Resource.Id.version_number);

      buttonCheck = view.FindViewById<Button>(Resource.Id.button_check);
      icon = view.FindViewById<ImageView>(Resource.Id.icon);
      UpdateUI();

      return view;
    }

    /// <summary>
    /// Detached on pause and attached on resume, so the handler is attached exactly once while the
    /// fragment is visible.
    /// </summary>
    public override void OnPause()
    {
      base.OnPause();
      buttonCheck.Click -= HandleCheck;
    }

    public override void OnResume()
    {
      base.OnResume();
      buttonCheck.Click += HandleCheck;
    }

    /// <summary>
    /// Reads DeviceVersion from the host activity at the moment of the call, so it shows whatever
    /// the last scan sighting set.
    /// </summary>
    public void UpdateUI()
    {
      var activity = Activity as DeviceUpdateActivity;
      if (activity != null)
        versionNumber.Text = UXSupport.GetFormattedText(activity, Resource.String.device_update_device_version_format_adjustment, activity.DeviceVersion);

      // Set to "Updated!" - For some reason, need to reapply the 'done' icon.
      if(IsUpdated)
      {
        title.Visibility = ViewStates.Visible;
        title.SetText(Resource.String.device_update_is_done);
        icon.SetImageResource(Resource.Drawable.update_done);
      }
      else
      {
        title.Visibility = ViewStates.Invisible;
        icon.SetImageResource(Resource.Drawable.update_icon);
      }
    }

    private async void HandleCheck(object sender, EventArgs e)
    {
      var activity = Activity as DeviceUpdateActivity;
      
      if (activity != null)
      {
        title.Visibility = ViewStates.Visible;
        title.SetText(Resource.String.device_update_checking_for_updates);

        // A found update moves to the new-version fragment; otherwise this fragment redraws in its
        // updated state.
        if (await activity.CheckForUpdates())
        {
          IsUpdated = false;
          activity.ShowNewVersionFragment();
        }
        else
        {
          // Show 'Updated!' and reset to 'Check for Updates'
          IsUpdated = true;
          UpdateUI();
        }
      }
    }
  }
}
