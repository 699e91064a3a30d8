/*
 * Common base for this app's activities on top of GarlaVia.BaseActivity. It fills the shared view
 * properties, such as toolbar, header, busy overlay, empty state and drawer, from resource ids,
 * and routes the hardware check to App.Hardware. It also provides helpers used by subclasses: a
 * lazily created BLE scanner with pause and resume, navigation back to MainActivity, debug logging
 * tagged with the concrete class name, and drawer menu filling from the stored user configuration.
 * Views missing from a given layout stay null, so helpers that use them check first or require
 * that layout.
 */
using Android.Content;
using Android.OS;
using Android.Support.Constraints;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;
using Java.Lang;
using System;
using System.Threading.Tasks;

namespace PelraRio
{
    public abstract class BaseActivity : GarlaVia.BaseActivity
    {
        protected override void CheckHardware()
        {
            App.Hardware.CheckHardware(this);
        }

        protected override void SetupCommonViews()
        {
            // Any of these lookups yields null when the current layout does not contain that id.
            Toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            if (Toolbar != null)
            {
                // Toolbar children are looked up only when a toolbar exists, so ToolbarText and
                // ToolbarActions are unset on toolbar-less layouts.
                ToolbarText = FindViewById<TextView>(Resource.Id.toolbar_text);
                ToolbarActions = FindViewById<ViewGroup>(Resource.Id.toolbar_actions);
            }

            BusyOverlay = FindViewById<View>(Resource.Id.busyOverlay);

            HeaderImage = FindViewById<ImageView>(Resource.Id.header_image);
            HeaderText1 = FindViewById<TextView>(Resource.Id.header_text1);
            HeaderText2 = FindViewById<TextView>(Resource.Id.header_text2);
            Header = FindViewById<ConstraintLayout>(Resource.Id.header);
            HeaderDark = FindViewById<LinearLayout>(Resource.Id.header_dark);
            EmptyState = FindViewById<View>(Resource.Id.emptyState);
            DrawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawerLayout);
        }

        /// <summary>
        /// Requires a layout with a toolbar, because ToolbarActions is only assigned when one was
        /// found.
        /// </summary>
        public ImageButton ToolbarActionGateway => ToolbarActions.FindViewById<ImageButton>(Resource.Id.toolbar_action_gateway);

        public void ShowToolbarActionGateway(int resourceId)
        {
            var image = ToolbarActions.FindViewById<ImageButton>(Resource.Id.toolbar_action_gateway);
            UXSupport.SetVisible(image, true, ViewStates.Invisible);
            image.SetImageResource(resourceId);
        }

        public void HideToolbarActionGateway()
        {
            UXSupport.SetVisible(ToolbarActions.FindViewById<ImageButton>(Resource.Id.toolbar_action_gateway), false, ViewStates.Invisible);
        }

        public static void NavigateToMain(AppCompatActivity activity)
        {
            if (activity == null)
                throw new ArgumentNullException(nameof(activity));

            // ClearTop removes activities above an existing MainActivity in the back stack rather
            // than adding a second one.
            var intent = new Intent(activity, typeof(MainActivity));
            intent.SetFlags(ActivityFlags.ClearTop); // causes OnNewIntent to be called in MainActivity if main is still on stack
            // The calling activity is finished before the start, so it is not kept under
            // MainActivity.
            activity.Finish();
            activity.StartActivity(intent);
        }

        protected IHardwareBleScanner BleScanner { get; set; }

        protected void BleScannerPause()
        {
            if (BleScanner != null)
            {
                BleScanner.Pause();
            }
        }

        /// <summary>
        /// Returns false without creating anything when Bluetooth is off or the permission is
        /// missing. Otherwise it creates the scanner on first use and resumes it, returning true
        /// even if creation produced no scanner.
        /// </summary>
        protected async Task<bool> BleScannerResume(EventHandler<ScanResultEventArgs> handleScanResultReceived)
        {
            if (!App.Hardware.IsBluetoothEnabled || !App.Hardware.IsBluetoothPermissionGranted)
            {
                return false;
            }

            if (BleScanner == null)
            {
                // The handler is attached only when the scanner is first created; a handler passed
                // on later calls is ignored.
                BleScanner = await App.Hardware.CreateBleScanner(this);
                if (BleScanner != null && handleScanResultReceived != null) BleScanner.ScanResultReceived += handleScanResultReceived;
            }

            if (BleScanner != null)
            {
                BleScanner.Resume();
            }
            return true;
        }

        protected void Debug(string format, params object[] args)
        {
            if (format == null)
                throw new ArgumentNullException(nameof(format));

            if (App.Platform != null)
            {
                // Messages are prefixed with the runtime type, for example "PrivacyActivity: ", so
                // subclasses need not tag their own output.
                App.Platform.Debug(GetType().Name + ": " + format, args);
            }
        }

        protected virtual void ShowGenericServerError()
        {
            ShowToast(Resource.String.server_error_low_level);
        }

        // -------------------------------------------------------------------------

        protected void UpdateDrawerMenu()
        {
            var titleControl = FindViewById<TextView>(Resource.Id.textview_menu_title);
            var subtitleControl = FindViewById<TextView>(Resource.Id.textview_menu_subtitle1);

            // Layouts without the drawer header simply skip the update.
            if (titleControl == null || subtitleControl == null)
            {
                return;
            }

            // Trim removes the separating space when a part is empty, for example an empty given
            // name and last name "X" gives "X", and both empty give "".
            var userName = (App.Configuration.UserGivenName + " " + App.Configuration.UserLastName).Trim();
            var userEmail = App.Configuration.UserEmail;

            if (!string.IsNullOrEmpty(userName))
            {
                titleControl.Text = userName;
                subtitleControl.Text = userEmail;
                UXSupport.SetVisible(subtitleControl, true, ViewStates.Invisible);
            }
            else
            {
                // Without a name, the email moves into the title and the subtitle is collapsed
                // (Gone) rather than left as blank space.
                titleControl.Text = userEmail;
                subtitleControl.Text = "";
                UXSupport.SetVisible(subtitleControl, false, ViewStates.Gone);
            }
           

        }

        protected void ShowDrawerMenu()
        {
            if (DrawerLayout != null)
            {
                DrawerLayout.OpenDrawer(Android.Support.V4.View.GravityCompat.Start);
            } 
        }
    }
}
