/*
 * Gates the app on Bluetooth access in two steps: the upper button requests the Bluetooth
 * permission, and the lower button, enabled only after that permission is granted, switches
 * Bluetooth on. UpdateUI re-reads both states from App.Hardware on every resume, after each
 * button's work and from the permission callback, and replaces each finished step's button with
 * its check mark. Once both conditions hold, it opens CommonSuccessActivity and finishes this
 * screen, once per instance. Leaving without both conditions needs a double back press.
 */
using Android.App;
using Android.Content.PM;
using GarlaVia;
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Support.Constraints;
using Android.Graphics;
using Android.Content;
using Android.Views;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan | SoftInput.StateHidden)]
    public class AuthorizationActivity : BaseActivity
    {
        /// <summary>
        /// Set from the result of RequireBluetoothPermission and called from
        /// OnRequestPermissionsResult; it stays null until the upper button has been pressed once.
        /// </summary>
        private Action<bool> platformServiceBluetoothPermissionCallback;

        private Button buttonBluetooth;
        private Button buttonLocation;

        private View locationOk;
        private View bluetoothOk;

        /// <summary>
        /// Keeps the success screen from being started twice, since UpdateUI runs again on each
        /// resume and after each permission or Bluetooth change.
        /// </summary>
        private bool successDisplayed = false;

        protected override int LayoutResource => Resource.Layout.AuthorizationActivity;

        protected override void OnResume()
        {
            base.OnResume();
            UpdateUI();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Other request codes are ignored. An empty grantResults array, as when the request is
            // cancelled, is reported to the callback as not granted.
            if (requestCode == HardwareService.PERMISSIONS_REQUEST)
                platformServiceBluetoothPermissionCallback?.Invoke(grantResults.Length > 0 && grantResults[0] == Permission.Granted);
        }

        // --------------------------------------------------------------------

        public override void OnBackPressed()
        {
            // Basically we stay here until user switches on Bluetooth or pressing back button twice

            if (IsDoubleBackPressed(Resource.String.toast_press_back_exit, 5000))
            {
                // The result is set before base.OnBackPressed finishes the activity, so the caller
                // receives Ok.
                SetResult(Result.Ok);
                base.OnBackPressed();
            }
        }

        // --------------------------------------------------------------------

        protected override void SetupUI()
        {
            base.SetupUI();

            SetTitle(Resource.String.authorization_title);

            // Must remain visible at all times to keep flow consistency
            locationOk = FindViewById<View>(Resource.Id.checkLocation);
            buttonLocation = FindViewById<Button>(Resource.Id.buttonRequestLocation);
            buttonLocation.Click += HandleLocationClick;

            // Must remain visible at all times to keep flow consistency
            bluetoothOk = FindViewById<View>(Resource.Id.checkBluetooth);
            buttonBluetooth = FindViewById<Button>(Resource.Id.buttonRequestBluetooth);
            buttonBluetooth.Click += HandleBluetoothClick;
        }

        // --------------------------------------------------------------------

        private void UpdateUI()
        {
            // Starts from the "nothing done" state so each call fully recomputes the screen from
            // the current hardware state.
            UXSupport.SetVisible(locationOk, false, ViewStates.Invisible);
            UXSupport.SetVisible(bluetoothOk, false, ViewStates.Invisible);
            // Switching Bluetooth on is only offered after the permission step, which re-enables
            // this button below.
            buttonBluetooth.Enabled = false;

            if (App.Hardware.IsBluetoothPermissionGranted)
            {
                UXSupport.SetVisible(buttonLocation, false, ViewStates.Invisible);
                UXSupport.SetVisible(locationOk, true, ViewStates.Invisible);
                buttonBluetooth.Enabled = true;
            }

            if (App.Hardware.IsBluetoothEnabled)
            {
                UXSupport.SetVisible(buttonBluetooth, false, ViewStates.Invisible);
                UXSupport.SetVisible(bluetoothOk, true, ViewStates.Invisible);
            }

            // Both checks are read again here so the success path always reflects the same state
            // that set the check marks above.
            if (App.Hardware.IsBluetoothPermissionGranted && 
                App.Hardware.IsBluetoothEnabled && 
                !successDisplayed)
            {
                // Set before posting, so another UpdateUI call during the 50 ms delay does not
                // queue a second launch.
                successDisplayed = true;
                // The parameterless Handler posts to the current thread's looper, here the UI
                // thread that runs UpdateUI.
                new Handler().PostDelayed( ()=> {                                                  
                    StartActivity(typeof(CommonSuccessActivity));
                    Finish();
                }, 50);
            }
        }

        // --------------------------------------------------------------------

        private async void HandleBluetoothClick(object sender, EventArgs e)
        {
            // The fixed 500 ms wait lets the reported Bluetooth state catch up before UpdateUI
            // reads IsBluetoothEnabled.
            await App.Hardware.SwitchBluetoothOn(this);
            await Task.Delay(500); // give Android time to enabled BT state
            UpdateUI();
        }

        private async void HandleLocationClick(object sender, EventArgs e)
        {
            // The lambda refreshes the UI with the permission outcome; the returned action is kept
            // so OnRequestPermissionsResult can deliver the system's answer to it.
            platformServiceBluetoothPermissionCallback= await App.Hardware.RequireBluetoothPermission(this, (bool granted) => { UpdateUI(); });
        }
    }
}
