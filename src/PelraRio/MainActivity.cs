/*
 * Runs the app's launcher screen. It picks the first view from the locally stored plants, then on
 * each resume checks privacy, Bluetooth, tutorial and registration in turn. Once those pass and
 * the user is signed in, it loads plant data, starts BLE scanning, connects MQTT to the plant's
 * gateways, and starts a one-time awake broadcast and a repeating remote refresh. UpdateUI builds
 * the screen from two things: the uiState field and the depth of the fragment back stack. Taps and
 * long taps on remotes become BLE advertisements or queued MQTT commands, depending on
 * CheckConnections. OnPause undoes the subscriptions and timers that OnResume sets up.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;
using static GarlaVia.OkCancelDialogFragment;
using PelraRio;
using MQTTnet; 
using Xamarin.Essentials;

namespace PelraRio
{
    /// <summary>
    /// Starts under the Splash theme, which OnCreate replaces with AppTheme before calling
    /// SetContentView.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/Splash", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : BaseActivity, IOkCancel
    {
        /// <summary>
        /// Request code used by the privacy, authorization and registration screens;
        /// OnActivityResult closes this activity when any of them returns Ok.
        /// </summary>
        private const int RequestUserExit = 1002;
        /// <summary>
        /// When true, ResumeBluetooth does not start scanning and HandleScanResultReceived ignores
        /// results.
        /// </summary>
        private readonly bool dontUseBle;

        /// <summary>
        /// Gateways of the selected plant, loaded by UpdateData. ResumeMqtt connects to each one,
        /// HandleNsdServiceResolved connects only to discovered gateways whose handle is in this
        /// list, and HandleConnectionStateChanged uses its count to decide isGatewayConnected.
        /// </summary>
        private List<Device> gatewayDevices;

        /// <summary>
        /// Created on first use by ResumeBluetooth, paused in OnPause and disposed in OnDestroy;
        /// its results feed HandleScanResultReceived.
        /// </summary>
        private IHardwareBleScanner scanner;
        /// <summary>
        /// Created the first time an awake broadcast is sent. Until then, click and set-value
        /// handlers that chose the BLE path return without sending.
        /// </summary>
        private IHardwareBleAdvertiser advertiser;

        /// <summary>
        /// One Handler shared by UpdateLazyRemotes and AwakeRemotes for their delayed re-posts.
        /// OnPause removes all its callbacks, which stops both loops, and either method sets it to
        /// null when its own conditions fail.
        /// </summary>
        private Handler updateLazyRemotesHandler;

        /// <summary>
        /// -1 means idle. OnResume sets it to 1, so the first AwakeRemotes call lowers it to 0 and
        /// re-posts after 6000 ms, and the second call sends the awake signal once and sets it back
        /// to -1.
        /// </summary>
        private int awakeCountdown = -1;

        /// <summary>
        /// Discovers "_mqtts._tcp" services on the local network; created once in ResumeMqtt,
        /// resumed there and paused in PauseMqtt.
        /// </summary>
        private NsdHelper nsd;

        /// <summary>
        /// True only while the back-stack-changed handler runs UpdateUI. UpdateUI then skips its
        /// uiState switch, which replaces fragments, and only refreshes the header and toolbar.
        /// </summary>
        private bool isFragmentManagerUpdate = false;

        /// <summary>
        /// Set when the gateway toolbar button opens the status screen; the next UpdateUI pops
        /// every back stack entry, clears FocusedRoom and resets the flag.
        /// </summary>
        private bool isActionGatewayPressed = false;

        /// <summary>
        /// True only when the plant has gateways and MQTT reports connections to all of them;
        /// AwakeRemotes skips the BLE awake broadcast while it is true.
        /// </summary>
        private bool isGatewayConnected = false;

        /// <summary>
        /// UiHasSelectedPlant is short-lived: UpdateUI changes it to UiRunning as soon as it places
        /// the remotes fragment. UiNotSignedIn, UiRunning and UiLoading after first display fall to
        /// branches that mostly touch the toolbar.
        /// </summary>
        private const int
            UiNotSignedIn = 1,
            UiLoading = 2,
            UiHasNoPlants = 3,
            UiHasSomePlants = 4,
            UiHasSelectedPlant = 6,
            UiRunning = 7,
            UiAbout = 8,
            UiProfile = 9;

        /// <summary>
        /// Set by CheckLocalPlants, UpdateData, the drawer menu, SetActivePlant and Logout, and
        /// read by UpdateUI.
        /// </summary>
        private int uiState;

        /// <summary>
        /// The plant being shown; null means the chooser is shown. The settings action and virtual
        /// button encoding read its handle and serial.
        /// </summary>
        public Plant Plant { get; private set; }

        public PlantViewModel ActivePlant { get; private set; }

        public PlantsViewModel Plants { get; private set; }

        public NewPlantViewModel NewPlant { get; private set; }

        public VersionCheckViewModel VersionCheck { get; private set; }

        public MainViewModelFactory RemotesFactory { get; private set; }

        /// <summary>
        /// While non-null, scan and MQTT updates are ignored and UpdateLazyRemotes skips its
        /// refresh but keeps re-posting.
        /// </summary>
        public IUIRemote PendingReleaseRemote { get; private set; }

        /// <summary>
        /// Set by RemoteLongClick for dimmers and cleared on every back stack pop; UpdateUI uses it
        /// for the header at stack depth 1 and 2.
        /// </summary>
        public IUIRemote FocusedRemote { get; private set; }

        /// <summary>
        /// Set by EnterRoom. Cleared when a pop empties the back stack or when the gateway action
        /// resets the stack.
        /// </summary>
        public UIRoom FocusedRoom { get; private set; }

        protected override int LayoutResource => 0;

        /// <summary>
        /// The order matters. Services are registered before any App member uses them, the database
        /// is ready before the plant store is read, and the initial state is known before the first
        /// UpdateUI runs from SetupUI's callbacks.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Xamarin.Essentials must be initialised before OnResume subscribes to
            // Connectivity.ConnectivityChanged.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            // Prerequisites

            if (ServiceLocator.Instance.Get<IPlatformService>() == null)
            {
                // Each service is registered only if none exists yet, so re-creating the activity
                // keeps the instances already in the locator.
                ServiceLocator.Instance.Register<IPlatformService, PlatformService>(
                    new PlatformService(global::Android.App.Application.Context, ApplicationNames.Yesly, false));
            }

            if (ServiceLocator.Instance.Get<IHardwareService>() == null)
            {
                ServiceLocator.Instance.Register<IHardwareService, HardwareService>();
            }

            // The device locale's language becomes the API's fallback language.
            App.Api.SetFallbackLanguage(Java.Util.Locale.Default.Language);

            // Initialization

            App.InitializeDatabase().Wait();

            // Blocks until CheckLocalPlants finishes after the database initialisation above.
            // Besides returning a state, it sets Plant to the stored active plant, if there is
            // one.
            uiState = Task.Run(async () => { return await CheckLocalPlants(); }).Result;

            if (uiState == UiHasNoPlants)
            {
                // With no local plants the loading view is shown, rather than the empty chooser,
                // until OnResume's UpdateData has asked the server.
                uiState = UiLoading;
            }

            // UI

            SetTheme(Resource.Style.AppTheme);

            SetContentView(Resource.Layout.layout);

            // SetupData creates the view models that UpdateUI and the drawer handler in SetupUI
            // read, so it must come first.
            SetupData();
            SetupUI();

            // Runs only while App.VersionCheck is still null and opens the version screen only
            // when the initialiser returns true.
            if (App.VersionCheck == null && await App.InitializeVersionCheck(App.Platform.ApplicationName, App.Platform.ApplicationBuild))
            {
                StartActivity(typeof(VersionCheckActivity));
            }
        }

        /// <summary>
        /// Mirrors OnResume. It drops both event subscriptions, pauses scanning, removes pending
        /// handler callbacks so the awake and refresh loops stop, pauses MQTT and discovery, then
        /// resets the remotes' state.
        /// </summary>
        protected override async void OnPause()
        {
            base.OnPause();

            // Unsubscribing here pairs with the += in OnResume, so handlers are not attached twice
            // across resume cycles.
            Connectivity.ConnectivityChanged -= HandleConnectivityChanged;
            ToolbarActionGateway.Click -= HandleToolbarActionGatewayClick;

            // The scanner is paused only while Bluetooth is enabled.
            if ((App.Hardware.IsBluetoothEnabled) && (scanner != null))
            {
                scanner?.Pause();                
            }

            if (updateLazyRemotesHandler != null)
            {
                updateLazyRemotesHandler.RemoveCallbacksAndMessages(null);
            }

            await PauseMqtt();

			if (RemotesFactory != null)
			{
				await RemotesFactory.ResetRemotesCommand.Execute();
			}
		 }

        /// <summary>
        /// The gates in CheckPermissions must pass and the user must be signed in before any data
        /// or connection work starts; otherwise only the gateway icon and UI are refreshed.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();

            // Check these

            CheckHardware();
            Connectivity.ConnectivityChanged += HandleConnectivityChanged;

            ToolbarActionGateway.Click += HandleToolbarActionGatewayClick;

            // UI

            if (await CheckPermissions())
            {
                if (App.Api.IsLoggedIn)
                {
                    // Shows the loading view once without losing the real state: UpdateUI runs
                    // with UiLoading, and the held state is restored for the later calls.
                    var holdUiState = uiState;
                    uiState = UiLoading;

                    UpdateUI(true);

                    uiState = holdUiState;

                    // Arms the awake countdown so AwakeRemotes sends one broadcast about 6 seconds
                    // later.
                    awakeCountdown = 1;

                    // Registers the client id before the data and MQTT work below, which uses
                    // App.Configuration.ClientId.
                    await App.InitializeClientId(App.Platform.GetClientId(), App.Platform.GetClientModel());

                    // UpdateData must run first because it fills Plant and gatewayDevices, which
                    // ResumeMqtt needs. AwakeRemotes then reads isGatewayConnected, and
                    // UpdateLazyRemotes starts the 12-second refresh loop.
                    await UpdateData();
                    await ResumeBluetooth();
                    await ResumeMqtt();
                    await AwakeRemotes();
                    await UpdateLazyRemotes();
                }

                // Resumes a scanner left from an earlier cycle even when the user is not signed
                // in.
                if (scanner != null)
                {
                    scanner.Resume();
                }
            }                 

            // With null arguments the handler only updates the gateway toolbar icon and leaves
            // remote state alone.
            HandleConnectionStateChanged(this, null);

            UpdateUI(true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The scanner is disposed only while Bluetooth is enabled; ResumeBluetooth builds a
            // new one whenever the field is null.
            if ((App.Hardware.IsBluetoothEnabled) && (scanner != null))
            {
                scanner?.Dispose();
                scanner = null;
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The home button works like back when fragments are stacked and opens the drawer at
            // the root; base handling still runs afterwards.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                if (SupportFragmentManager.BackStackEntryCount >= 1)
                {
                    PopBackStack();
                }
                else
                {
                    ShowDrawerMenu();
                }
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // Pops a fragment if there is one; otherwise the activity closes only on a second back
            // press within 5000 ms.
            if (SupportFragmentManager.BackStackEntryCount >= 1)
            {
                PopBackStack();
            }
            else if (IsDoubleBackPressed(Resource.String.back_pressed_again, 5000))
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Clears FocusedRemote on every pop. FragmentManager.PopBackStack is asynchronous, so the
        /// count read afterwards is still the old one: a count of 1 means the last entry is being
        /// removed and the room focus ends.
        /// </summary>
        private void PopBackStack()
        {
            if (SupportFragmentManager.BackStackEntryCount >= 1)
            {
                SupportFragmentManager.PopBackStack();

                FocusedRemote = null;

                if (SupportFragmentManager.BackStackEntryCount == 1)
                {
                    FocusedRoom = null;
                }
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Any gate screen started with RequestUserExit that returns Ok closes the app's main
            // screen.
            if (requestCode == RequestUserExit && resultCode == Result.Ok)
            {
                Finish();
            }
        }

        protected override void SetupData()
        {
            RemotesFactory = new MainViewModelFactory();
            // RunOnUiThread moves the refresh onto the UI thread, whichever thread raises
            // ModelChanged.
            RemotesFactory.ModelChanged += (sender, e) =>
            {
                RunOnUiThread(() =>
                {
                    UpdateUI();
                });
            };

            ActivePlant = new PlantViewModel();
            ActivePlant.ModelChanged += (sender, e) =>
            {
                RunOnUiThread(() =>
                {
                    UpdateUI();
                });
            };

            // Plants has no change handler; UpdateData refreshes its items and UpdateUI reads them
            // when it builds the chooser header.
            Plants = new PlantsViewModel();            
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            SetTitle(Resource.String.app_creativename, false);

            Toolbar.SetNavigationIcon(Resource.Drawable.ic_action_menu);

            // Reads Plant.Handle at click time. UpdateUI shows toolbar actions only in the running
            // state at the root of the back stack and hides them in every other branch.
            SetToolbarActionSettings(Resource.Drawable.ic_action_settings, () =>
            {
                Intent intent = new Intent(this, typeof(PlantSettingsActivity));
                intent.PutExtra(Constants.PlantHandle, Plant.Handle);
                StartActivity(intent);
            });

            SupportFragmentManager.BackStackChanged += (object sender, EventArgs args) =>
            {
                // The flag keeps UpdateUI from replacing fragments again in reaction to a back
                // stack change, which would change the stack once more.
                isFragmentManagerUpdate = true;
                UpdateUI();
                isFragmentManagerUpdate = false;
            };

            FindViewById<Android.Support.Design.Widget.NavigationView>(Resource.Id.leftmenu).NavigationItemSelected += (sender, e) =>
            {
                var menuItem = e.MenuItem;

                // Pops one entry synchronously before switching state, so the new state's fragment
                // is not shown under a room or focus entry.
                if (SupportFragmentManager.BackStackEntryCount > 0)
                {
                    SupportFragmentManager.PopBackStackImmediate();
                }

                if (menuItem.ItemId == Resource.Id.menuChoosePlant)
                {
                    Plant = null;
                    // Both chooser states map to the same branch in UpdateUI; the header count
                    // comes from Plants.Items.
                    uiState = Plants.HasItems ? UiHasSomePlants : UiHasNoPlants;
                }

                if (menuItem.ItemId == Resource.Id.menuProfile)
                {
                    uiState = UiProfile;
                }

                if (menuItem.ItemId == Resource.Id.menuAbout)
                {
                    uiState = UiAbout;
                }

                UpdateUI();

                DrawerLayout.CloseDrawers();
            };
        }

        protected override async Task UpdateData(bool isCreate = false)
        {            
            // Does nothing until a database exists and the user is signed in.
            if (!App.HasDatabase || !App.Api.IsLoggedIn)
            {
                return;
            }

            // Make sure we're not showing a dead plant

            if (Plant != null)
            {
                // A selected plant that the store no longer returns, or marks as deleted, is
                // dropped so the chooser is shown instead.
                var deadPlant = await App.PlantStore.GetPlant(Plant.Handle);
                if ((deadPlant == null) || (deadPlant.Status == PlantStatus.Deleted))
                {
                    Plant = null;
                }
            }

            // Handle server side issues

            await CheckRemotePlants();

            // Check client site issues

            await Plants.UpdateItems.Execute();

            // When no plant is selected, CheckLocalPlants may reselect the stored active plant,
            // which the next block then loads.
            if (Plant == null)
            {
                uiState = await CheckLocalPlants();
            }

            if (Plant != null)
            {
                // Loads the plant's remotes, its view model and its gateway list; the gateway list
                // is what ResumeMqtt and the discovery handler work from.
                uiState = UiHasSelectedPlant;

                await RemotesFactory.LoadItemsByPlantCommand.Execute(Plant.Handle);

                await ActivePlant.LoadPlantCommand.Execute(Plant.Handle);

                gatewayDevices = await App.PlantStore.GetGateways(Plant.Handle);
            }
		}

        /// <summary>
        /// Returns the number of plants whose ClientKeyIndex is null, for example 1 when 3 plants
        /// come back and one lacks it. Returns -1 after showing a server error when the check
        /// fails, and 0 when it succeeds without a plant list.
        /// </summary>
        private async Task<int> CheckRemotePlants()
        {
            var checkResult = await App.Api.CheckPlantUpdates();
            if (checkResult.IsOk && checkResult.Data.Plants != null)
            {
                return checkResult.Data.Plants.Where(x => x.ClientKeyIndex == null).Count();
            }
            else if (!checkResult.IsOk)
            {
                ShowGenericServerError();

                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Also sets Plant as a side effect: UiHasSelectedPlant when the store has an active plant,
        /// UiHasSomePlants when plants exist without one, UiHasNoPlants otherwise.
        /// </summary>
        private async Task<int> CheckLocalPlants()
        {
            if (await App.PlantStore.HasPlants())
            {
                Plant = await App.PlantStore.GetActivePlant();

                if (Plant != null)
                {
                    return UiHasSelectedPlant;
                }

                return UiHasSomePlants;
            }

            return UiHasNoPlants;
        }

        /// <summary>
        /// Works in two steps. The uiState switch chooses the content fragment, then the back stack
        /// depth chooses the header and toolbar: 0 is the plant overview, 1 is a room or a focused
        /// remote, and 2 is a focused remote opened from inside a room.
        /// </summary>
        protected override void UpdateUI(bool isResume = false)
        {
            if (!CanUpdateUI)
            {
                return;
            }

            UpdateDrawerMenu();

            // Tabs may call UpdateUI as an effect of showing a fragment, so don't let it call it back
            if (!isFragmentManagerUpdate)
            {
                switch (uiState)
                {
                    case UiLoading:

                        ShowLoading();

                        HideToolbarActions(false);

                        break;

                    case UiAbout:

                        ReplaceFragment(Resource.Id.layoutContent, new AboutFragment(), "ABOUT");

                        HideHeader();
                        HideToolbarActions(false);

                        break;

                    case UiProfile:

                        ReplaceFragment(Resource.Id.layoutContent, new ProfileFragment(), "PROFILE");                        

                        SetHeaderText1(Resource.String.profile_title);
                        HideHeaderText2();

                        SetHeaderImage(Resource.Drawable.plant_home, Resource.Color.pelrario);

                        ShowHeader();
                        HideToolbarActions(false);                       

                        break;

                    case UiHasNoPlants:
                    case UiHasSomePlants:

                        ReplaceFragment(Resource.Id.layoutContent, new MainChoosePlantFragment(), "PLANT-CHOOSER");

                        SetHeaderText1(Resource.String.choose_plant_title);

                        // The second header line shows the number of plants, formatted by the
                        // chooser header string.
                        var fullString = UXSupport.GetFormattedText(this, Resource.String.fmt_choose_plant_header, Plants.Items.Count);

                        SetHeaderText2(fullString);

                        SetHeaderImage(Resource.Drawable.plant_noplant, Resource.Color.pelrario);

                        HideToolbarActions(false);
                        HideLoading();

                        ShowHeader();

                        break;

                    case UiHasSelectedPlant:

						// Moves to UiRunning before the fragment is placed, so later calls fall to
						// the default branch and the remotes fragment is not replaced again. The
						// root-depth block below then shows the toolbar actions again.
						uiState = UiRunning;

                        ReplaceFragment(Resource.Id.layoutContent, new MainRemotesFragment(), "REMOTES");

                        HideLoading();

                        ShowHeader();                        

                        break;

                    default:

                        HideToolbarActions(false);

                        break;
                }
            }

            if (isActionGatewayPressed)
            {
                // Queues one pop for each entry on the stack when the loop starts, returning to
                // the plant overview after the status screen.
                for (int index = 0; index < SupportFragmentManager.BackStackEntryCount; ++index)
                {
                    PopBackStack();
                }

                FocusedRoom = null;

                isActionGatewayPressed = false;
            }

            // Update stuff based on stack count

            if (SupportFragmentManager.BackStackEntryCount == 0)
            {
                // The plant header needs a loaded plant item; an exception while building it is
                // logged, not thrown.
                if ((uiState == UiRunning) && (ActivePlant != null) && (ActivePlant.Item != null))
                {
                    try
                    {
                        var text1 = ActivePlant.Item?.UITitle;

                        // An empty room handle asks for counts across the whole plant; the remote
                        // count and scenario count are joined with ", ".
                        var text2 = UXSupport.GetFormattedText(this, Resource.String.fmt_header_caption, RemotesFactory.GetRemotesCount("")) + ", " + UXSupport.GetFormattedText(this, Resource.String.fmt_header_caption2, RemotesFactory.GetScenarioCount(""));

                        // The image resource name is the item's icon name plus "_medium". A lookup
                        // result of 0 or less leaves the current header image as it is.
                        var drawableId = UXSupport.GetDrawableResourceId(this, ActivePlant.Item?.UIIcon + "_medium");
                        if (drawableId > 0)
                        {
                            SetHeaderImage(drawableId, UXSupport.GetColorResourceId(Application.Context, ActivePlant.Item?.UIColor));

                            UXSupport.SetVisible(HeaderImage, true);
                        }

                        SetHeaderText1(text1);
                        SetHeaderText2(text2);

                        Toolbar.SetNavigationIcon(Resource.Drawable.ic_action_menu);

                        ShowToolbarActions();
                    }
                    catch (Exception e)
                    {
                        App.Platform.Error(e, "No active plant", e);
                    }
                }
            }

            if (SupportFragmentManager.BackStackEntryCount == 1)
            {
                // Depth 1 shows either a remote focused from the overview or a room entered
                // through EnterRoom.
                if (uiState == UiRunning)
                {
                    if (FocusedRemote != null)
                    {
                        var drawableId = UXSupport.GetDrawableResourceId(this, FocusedRemote.UIIcon + "_medium");
                        if (drawableId > 0)
                        {
                            SetHeaderImage(drawableId, UXSupport.GetColorResourceId(Application.Context, FocusedRemote.UIColor));

                            UXSupport.SetVisible(HeaderImage, true);
                        }

                        SetHeaderText1(FocusedRemote.UITitle);
                    }
                    else
                    {
                        // Without a focused remote, depth 1 means a room, so the counts are
                        // limited to that room's handle.
                        var roomHandle = FocusedRoom.Room.Handle;

                        var text2 = UXSupport.GetFormattedText(this, Resource.String.fmt_header_caption, RemotesFactory.GetRemotesCount(roomHandle)) + ", " + UXSupport.GetFormattedText(this, Resource.String.fmt_header_caption2, RemotesFactory.GetScenarioCount(roomHandle));

                        var drawableId = UXSupport.GetDrawableResourceId(this, FocusedRoom.UIIcon + "_medium");
                        if (drawableId > 0)
                        {
                            SetHeaderImage(drawableId, UXSupport.GetColorResourceId(Application.Context, FocusedRoom.UIColor));

                            UXSupport.SetVisible(HeaderImage, true);
                        }

                        SetHeaderText1(FocusedRoom.UITitle);
                        SetHeaderText2(text2);
                    }

                    Toolbar.SetNavigationIcon(Resource.Drawable.ic_action_back);

                    HideToolbarActions(true);
                }
            }

            if (SupportFragmentManager.BackStackEntryCount == 2)
            {
                if (uiState == UiRunning)
                {
                    HideToolbarActions(true);
                    Toolbar.SetNavigationIcon(Resource.Drawable.ic_action_back);

                    // At depth 2 only a focused remote changes the header; otherwise the room
                    // header from the earlier call stays.
                    if (FocusedRemote != null)
                    {
                        var drawableId = UXSupport.GetDrawableResourceId(this, FocusedRemote.UIIcon + "_medium");
                        if (drawableId > 0)
                        {
                            SetHeaderImage(drawableId, UXSupport.GetColorResourceId(Application.Context, FocusedRemote.UIColor));

                            UXSupport.SetVisible(HeaderImage, true);
                        }

                        SetHeaderText1(FocusedRemote.UITitle);
                    }

                    HideToolbarActions(true);
                }
            }
        }

        private void ShowLoading()
        {
            var holder = FindViewById<View>(Resource.Id.loading);
            var imageView = FindViewById<ImageView>(Resource.Id.loading_indicator);

            // Starts the loading indicator's frame animation, if it has one, before showing its
            // container.
            var animation = imageView?.Drawable as AnimationDrawable;
            animation?.Run();

            if (holder != null)
            {
                UXSupport.SetVisible(holder, true);
            }
        }

        private void HideLoading()
        {
            var imageView = FindViewById<ImageView>(Resource.Id.loading_indicator);

            var animation = imageView?.Drawable as AnimationDrawable;
            animation?.Stop();

            var holder = FindViewById<View>(Resource.Id.loading);
            // Uses Gone so the hidden loading view takes no layout space.
            UXSupport.SetVisible(holder, false, ViewStates.Gone);
        }

        /// <summary>
        /// Checks the gates in a fixed order: privacy policy, Bluetooth enabled and permitted,
        /// tutorial, and registration when not signed in. Each open gate launches its screen and
        /// returns false, so OnResume skips loading, and the next resume checks again.
        /// </summary>
        private async Task<bool> CheckPermissions()
        {
            if (await App.UserSettings.ShowPrivacyPolicy)
            {
                var privacyActivity = new Intent(Application, typeof(PrivacyActivity));
                StartActivityForResult(privacyActivity, RequestUserExit);
                return false;
            }

            if ((!App.Hardware.IsBluetoothEnabled) || (!App.Hardware.IsBluetoothPermissionGranted))
            {
                var authActivity = new Intent(Application, typeof(AuthorizationActivity));
                StartActivityForResult(authActivity, RequestUserExit);
                return false;
            }

            if (await App.UserSettings.ShowTutorial)
            {
                // The tutorial is started without a request code, so returning from it never
                // closes this screen.
                StartActivity(typeof(TutorialActivity));
                return false;
            }

            if (await App.UserSettings.ShowRegistration)
            {
                if (!App.Api.IsLoggedIn)
                {
                    var registerActivity = new Intent(this, typeof(RegisterActivity));
                    StartActivityForResult(registerActivity, RequestUserExit);
                    return false;
                }
            }

            return true;
        }

        private async Task ResumeBluetooth()
        {
            if (dontUseBle == true)
            {
                return;
            }

            if (scanner == null)
            {
                // The scanner is created and subscribed only once; later calls just resume it.
                scanner = await App.Hardware.CreateBleScanner(this);
                scanner.ScanResultReceived += HandleScanResultReceived;
            }

            scanner.Resume();
        }

        private async Task PauseMqtt()
        {
            // Unsubscribes before pausing so no MQTT message or state change reaches the activity
            // while it is paused.
            App.MqttService.MessageReceived -= HandleMqttMessageReceived;
            App.MqttService.ConnectionStateChanged -= HandleConnectionStateChanged;

            if (nsd != null)
            {
                nsd.Pause();                
            }

            await App.MqttService.Pause();
        }

        /// <summary>
        /// Resets the gateway icon to "none", then gives up early when there is no user handle.
        /// Clears MQTT when the plant has no gateways, and stops if a user certificate is needed
        /// but cannot be generated. Otherwise it connects to every gateway before resubscribing and
        /// resuming discovery and MQTT.
        /// </summary>
        private async Task ResumeMqtt()
        {
            ShowToolbarActionGateway(Resource.Drawable.ic_gateway_none);

            if (App.Configuration.UserHandle == null)
            {
                return;
            }

            if ((gatewayDevices == null) || (gatewayDevices.Count == 0))
            {
                await App.MqttService.Clear();                

                return;
            }

            if ((ActivePlant != null) && (ActivePlant.Item != null))
            {
                // A missing user certificate is generated first; SetIdentity below reads it from
                // App.Configuration.
                if (App.Configuration.UserPfx == null)
                {
                    var pfxResult = await App.Api.GenerateUserPfx();
                    if (pfxResult.IsError)
                    {
                        return;
                    }
                }

                App.MqttService.SetIdentity(App.Configuration.UserHandle, App.Configuration.UserPfx, App.Configuration.ClientId, App.Configuration.CACertificate);

                // Switching to another plant clears the MQTT service so the old plant's
                // connections and commands are gone.
                if (App.MqttService.PlantHandle != ActivePlant.Item.Id)
                {
                    App.MqttService.SetPlantHandle(ActivePlant.Item.Id);

                    await App.MqttService.Clear();
                }

                if (gatewayDevices != null)
                {
                    foreach (var gw in gatewayDevices)
                    {
                        var gatewayResult = await App.Api.GetGatewayInfo(gw.Handle);
                        if ((gatewayResult != null) && (gatewayResult.IsOk))
                        {
                            // Builds the gateway's local host label from its GUID handle. The 16
                            // bytes become 24 base64 characters ending "==". '+' and '/' are made
                            // host-safe as '-' and '_', and the padding is trimmed, leaving 22
                            // characters. HandleNsdServiceResolved reverses these steps.
                            var certHandle = Convert.ToBase64String(System.Guid.Parse(gw.Handle).ToByteArray()).Replace('+', '-').Replace('/', '_').TrimEnd('=');
                            // Each gateway gets both a server route, through the endpoint from the
                            // gateway info, and a local route, through its ".local" name.
                            App.MqttService.ConnectToToolboxServer(gatewayResult.Data.MqttEndpointAddress);
                            App.MqttService.ConnectToGateway(certHandle + ".local", gw.Handle);
                        }
                    }
                }
            }

            // Removing before adding keeps exactly one subscription per handler. This method runs
            // from OnResume, connectivity changes and SetActivePlant.
            App.MqttService.MessageReceived -= HandleMqttMessageReceived;
            App.MqttService.ConnectionStateChanged -= HandleConnectionStateChanged;
            App.MqttService.MessageReceived += HandleMqttMessageReceived;
            App.MqttService.ConnectionStateChanged += HandleConnectionStateChanged;

            if (nsd == null)
            {
                nsd = new NsdHelper(this, "_mqtts._tcp");
                nsd.ServiceResolved += HandleNsdServiceResolved;
            }

            nsd.Resume();

            // Discovery is resumed before the MQTT service, so local gateways found later can
            // still be connected by HandleNsdServiceResolved.
            await App.MqttService.Resume(false);
		}

        private void HandleScanResultReceived(object sender, ScanResultEventArgs e)
        {
			// Updates are dropped while BLE is disabled, the UI cannot update, no factory exists
			// or a remote is pending release.
			if ((dontUseBle) || (!CanUpdateUI) || (RemotesFactory == null) || (PendingReleaseRemote != null))
			{
				return;
			}

			var update = new UIRemoteDeviceUpdate(e.Device.Address, e.Device.Data, false, false, false, false);

			// Waits for the update command to complete before returning to the scanner.
			RemotesFactory.UpdateRemoteFromDeviceCommand.Execute(update).Wait();
		}

		private void HandleMqttMessageReceived(object sender, MQTTnet.MqttApplicationMessageReceivedEventArgs e)
		{
            // These checks run on the MQTT callback thread, so dropped messages never reach the UI
            // thread.
            if ((!CanUpdateUI) || (RemotesFactory == null) || (PendingReleaseRemote != null))
            {
                return;
            }

            var message = e.ApplicationMessage;

            RunOnUiThread(() =>
            {
                // Messages are told apart by topic suffix; a topic ending neither in "adv" nor in
                // "reachability" is ignored.
                if (message.Topic.EndsWith("adv", StringComparison.Ordinal))
                {
                    var advertisement = message.Payload.ToArray();

                    // The device handle is the 36 characters starting at index 81 of the topic, so
                    // a topic shorter than 117 characters makes Substring throw.
                    var deviceHandle = message.Topic.Substring(81, 36);

                    if (advertisement != null)
                    {
                        var update = new UIRemoteDeviceUpdate(deviceHandle, advertisement, true, false, true, true);

                        RemotesFactory.UpdateRemoteFromDeviceCommand.Execute(update).Wait();
                    }
                }

                if (message.Topic.EndsWith("reachability", StringComparison.Ordinal))
                {
                    var reachable = message.Payload.ToArray();

                    var deviceHandle = message.Topic.Substring(81, 36);

                    if ((reachable != null) && (reachable.Length == 1))
                    {                        
                        // Only a payload of exactly one byte is used. 0x00 builds the update with
                        // its second flag set, and any other byte leaves that flag clear.
                        var update = (reachable[0] == 0x00) ?
                            new UIRemoteDeviceUpdate(deviceHandle, null, true, true, false, true) :
                            new UIRemoteDeviceUpdate(deviceHandle, null, true, false, false, true);

                        RemotesFactory.UpdateRemoteFromDeviceCommand.Execute(update).Wait();
                    }
                }
            });
        }

        private async void HandleConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Refreshes the icon right away for the new network state, then reconnects MQTT only
            // if the UI can still update.
            HandleConnectionStateChanged(this, null);

            if (CanUpdateUI)
            {
                await ResumeMqtt();                
            }
		}

        private void HandleToolbarActionGatewayClick(object sender, EventArgs e)
        {
            StartActivity(typeof(StatusDetailsActivity));

            // Setting the flag means the next UpdateUI, typically on return from the status
            // screen, pops to the plant overview.
            isActionGatewayPressed = true;
        }

        private void HandleConnectionStateChanged(object sender, MqttServiceConnectionStateChangedArgs args)
        {
            RunOnUiThread(() =>
            {
                // Update remote state

                if (args?.Connection?.GatewayHandle != null)
                {
                    // With gateway state in the arguments, isGatewayConnected is recomputed from
                    // every gateway and the factory is told whether this gateway reaches the
                    // server.
                    isGatewayConnected = ((gatewayDevices != null) && (gatewayDevices.Count > 0) && (App.MqttService.HasAllGatewayConnections()));

                    RemotesFactory.SetGatewayConnected(args.Connection.GatewayHandle, args.Connection.IsConnectedToToolboxServer);
                }

                // Update toolbar icon

                if (!CanUpdateUI)
                {
                    return;
                }

                // The checks run in priority order. Any network access other than Internet or
                // ConstrainedInternet shows the airplane icon. Next comes all gateways local, then
                // all gateways connected, then only the server. The local check comes before the
                // all-gateways check, so full local coverage shows the local icon.
                if ((Connectivity.NetworkAccess != NetworkAccess.Internet) && (Connectivity.NetworkAccess != NetworkAccess.ConstrainedInternet))
                {
                    ShowToolbarActionGateway(Resource.Drawable.ic_gateway_airplane);
                }
                else if (App.MqttService.HasAllLocalGatewayConnections())
                {
                    ShowToolbarActionGateway(Resource.Drawable.ic_gateway_local);
                }
                else if (App.MqttService.HasAllGatewayConnections())
                {
                    ShowToolbarActionGateway(Resource.Drawable.ic_gateway_both);
                }
                else if (App.MqttService.HasToolboxServerConnection())
                {
                    ShowToolbarActionGateway(Resource.Drawable.ic_gateway_widescreen);
                }
                else
                {
                    ShowToolbarActionGateway(Resource.Drawable.ic_gateway_none);
                }
            });
        }

        private void HandleNsdServiceResolved(object sender, ServiceResolvedEventArgs e)
        {
            var serviceName = e.ServiceInfo.Host.HostName;
            var address = e.ServiceInfo.Host.HostAddress;
            // Reverses the host label built in ResumeMqtt. '-' and '_' go back to '+' and '/', and
            // "==" is appended, so a 22-character name becomes 24 base64 characters.
            var serviceNameBase64 = e.ServiceInfo.ServiceName.Replace('-', '+').Replace('_', '/') + "==";
            var handleBytes = new byte[16];
            // The handle is set only when decoding succeeds with exactly 16 bytes; otherwise it is
            // null.
            var gatewayHandle = Convert.TryFromBase64String(serviceNameBase64, handleBytes, out var length) && length == 16 ? new System.Guid(handleBytes).ToString() : null;

            App.Platform.Debug("Found local gateway {0}: {1} (handle = {2})", e.ServiceInfo.ServiceName, address, gatewayHandle);

            // Only gateways belonging to the selected plant are connected; they are reached by the
            // resolved address instead of the host name.
            if ((gatewayDevices != null) && (gatewayDevices.Any(x => x.Handle == gatewayHandle)))
            {
                App.Platform.Debug("Connecting to local gateway {0}: {1}", e.ServiceInfo.ServiceName, address);

                App.MqttService.ConnectToGateway(address, gatewayHandle);
            }
			else
			{
                App.Platform.Debug("Skipping unknown local gateway {0}: {1}", e.ServiceInfo.ServiceName, address);
			}
        }

        /// <summary>
        /// Refreshes remotes with 12000 and re-posts itself after 12000 ms, so it repeats every 12
        /// seconds while the UI can update and the factory exists. When those conditions fail, the
        /// handler field is set to null and nothing is re-posted, which ends the loop.
        /// </summary>
        private async Task UpdateLazyRemotes()
        {
			if ((CanUpdateUI) && (RemotesFactory != null))
			{
				if (PendingReleaseRemote == null)
				{
					await RemotesFactory.UpdateLazyRemotesCommand.Execute(12000L);
				}

				var handler = updateLazyRemotesHandler ?? new Handler();
				handler.PostDelayed(() => UpdateLazyRemotes(), 12000);
                updateLazyRemotesHandler = handler;
            }
			else
			{
				updateLazyRemotesHandler = null;
			}
		}

        private async Task AwakeRemotes()
        {
            // Runs only while the countdown is armed and no full gateway connection exists;
            // otherwise it clears the shared handler field.
            if ((CanUpdateUI) && (RemotesFactory != null) && (awakeCountdown >= 0) && (!isGatewayConnected))
            {
                var handler = updateLazyRemotesHandler ?? new Handler();

                if (awakeCountdown == 0)
                {
                    awakeCountdown = -1;
                    advertiser = advertiser ?? await App.Hardware.CreateBleAdvertiser(this);

                    // Waits for any send in progress to finish before the awake broadcast.
                    while (advertiser.IsSending)
                    {
                        await advertiser.DelayUntilReady();
                    }

                    await advertiser.SendAwake(null, 130, 5000);                    
                }
                else
                {
                    awakeCountdown -= 1;

                    handler.PostDelayed(() => AwakeRemotes(), 6000);
                }

                updateLazyRemotesHandler = handler;
            }
            else
            {
                updateLazyRemotesHandler = null;
            }
        }

        /// <summary>
        /// Chooses BLE when the device has no gateway handle or MQTT has no connection to its
        /// gateway. For example, a device with a gateway handle and a Local connection gives
        /// (false, true, handle), and the same device with no connection gives (true, false,
        /// handle).
        /// </summary>
        private (bool useBle, bool preferLocalGateway, string gatewayHandle) CheckConnections(Device device)
        {
			var connection = App.MqttService.HasGatewayConnection(device);
			return ((device?.GatewayHandle == null) || (connection == MqttGatewayConnection.None), 
                connection == MqttGatewayConnection.Local,
				device?.GatewayHandle);
        }

        /// <summary>
        /// Virtual buttons have no gateway handle here, so only the MQTT connection state decides
        /// and the handle is always null.
        /// </summary>
        private (bool useBle, bool preferLocalGateway, string gatewayHandle) CheckConnections(VirtualButton virtualButton)
        {
            var connection = App.MqttService.HasGatewayConnection(virtualButton);
            return (connection == MqttGatewayConnection.None,
                connection == MqttGatewayConnection.Local,
                null);
        }

        public async Task SetActivePlant(string plantHandle)
        {
            // Clearing leaves uiState alone; UpdateData then recomputes it through
            // CheckLocalPlants because Plant is null.
            if (plantHandle == null)
            {
                Plant = null;

                await App.PlantStore.SetActivePlant(null);
            }
            else
            {
                Plant = await App.PlantStore.GetPlant(plantHandle);
                uiState = UiHasSelectedPlant;

                await App.PlantStore.SetActivePlant(plantHandle);

                // The MQTT service gets the new plant handle before ResumeMqtt compares it with
                // the active plant.
                App.MqttService.SetPlantHandle(Plant.Handle);
            }

            await UpdateData();

            await ResumeMqtt();

            // Null arguments make this refresh only the gateway icon for the newly selected plant.
            HandleConnectionStateChanged(this, null);

            UpdateUI();
        }

        public void EnterRoom(UIRoom room)
        {
            FocusedRoom = room;

            var remotes = new MainRemotesFragment();

            // The new fragment gets the room handle as an argument and goes on the back stack, so
            // back returns to the plant overview; FocusedRoom drives the depth-1 header.
            remotes.Arguments = remotes.Arguments ?? new Bundle();
            remotes.Arguments.PutString(Constants.RoomHandle, room.Room.Handle);

            ReplaceFragment(Resource.Id.layoutContent, remotes, "REMOTES", "BACKSTACK_ROOM_REMOTES");
        }

		/// <summary>
		/// A tap first checks range and routes virtual buttons elsewhere. It then updates the
		/// remote's UI state and sends a press unless the device is tap-to-stop and the remote is
		/// busy, followed by a release. Over BLE each message waits for the advertiser and is sent
		/// for 500. Over MQTT the commands are queued with a 100 sleep and an activity mask, then
		/// flushed once.
		/// </summary>
		public async Task RemoteClick(IUIRemote remote, int index)
		{
			App.Platform.Debug("RemoteClick({0})", remote);

			if (remote == null)
			{
				throw new ArgumentNullException(nameof(remote));
			}

			if (UIRemoteState.IsOutOfRange(remote, index))
			{
				return;
			}

			if (remote.UIItemType == UIListItemType.VirtualButton)
			{
                await VirtualButtonClick(remote);
                return;
            }

            // A BLE route without an advertiser returns before any UI update or command.
            var (useBle, localGatewayIsConnected, gatewayHandle) = CheckConnections(remote.Device);
            if ((useBle) && (advertiser == null))
            {
                return;
            }

            // The larger of the remote's channel and the tapped index is used; for example channel
            // 0 tapped at index 2 sends on channel 2.
            var channel = Math.Max(remote.Channel, index);
            var deviceDelegate = DeviceControl.GetDeviceDelegate(remote.Device);
            if (deviceDelegate == null)
            {
                return;
            }

            var clientUpdate = new UIRemoteClientUpdate(remote, false, index == 2);
            await RemotesFactory.UpdateRemoteFromClientCommand.Execute(clientUpdate);

            // The press is skipped only when the device is tap-to-stop and UIIsBusy1 is not false;
            // in that case the release alone stops the running action.
            if ((!deviceDelegate.IsTapToStop(remote, index)) || (remote.UIIsBusy1 == false))
            {
                if (useBle)
                {
                    var result = await deviceDelegate.CreateButtonPressAdv(remote.Device, remote.DeviceConfiguration, remote.Key, channel, true);
                    await advertiser.DelayUntilReady();
                    await advertiser.Send(result, 500);
                }
                else
                {
                    var result = deviceDelegate.CreateMqttButtonPress(remote.Device, remote.DeviceConfiguration, remote.Key, channel, true);
                    App.MqttService.AddCommand(remote.Device, result);
                    App.MqttService.AddSleep(100);
                }
            }

            if (useBle)
            {
                var result = await deviceDelegate.CreateButtonPressAdv(remote.Device, remote.DeviceConfiguration, remote.Key, channel, false);
                await advertiser.DelayUntilReady();
                await advertiser.Send(result, 500);
            }
            else
            {
                var result = deviceDelegate.CreateMqttButtonPress(remote.Device, remote.DeviceConfiguration, remote.Key, channel, false);
                App.MqttService.AddCommand(remote.Device, result);

                // Dimmers get a brightness mask; other devices get an on/off mask for the channel
                // used.
                if (deviceDelegate.IsDimmer)
                {
                    App.MqttService.AddBrightnessActivityMask(remote.Device);
                }
                else
                {
                    App.MqttService.AddOnOffActivityMask(remote.Device, channel);
                }

                await App.MqttService.SendCommands(localGatewayIsConnected, gatewayHandle);
            }
		}

		/// <summary>
		/// A long tap on a dimmer opens the dimmer fragment for that remote and sends nothing. This
		/// happens before the connection check, so it works without an advertiser.
		/// </summary>
		public async Task RemoteLongClick(IUIRemote remote, int index)
		{
			App.Platform.Debug("RemoteLongClick({0})", remote);

			if (remote == null)
			{
				throw new ArgumentNullException(nameof(remote));
			}

			if (UIRemoteState.IsOutOfRange(remote, index))
			{
				return;
			}

			if (remote.UIItemType == UIListItemType.VirtualButton)
			{                
                await VirtualButtonClick(remote);
                return;
            }

			var channel = Math.Max(remote.Channel, index);
			var deviceDelegate = DeviceControl.GetDeviceDelegate(remote.Device);
			if (deviceDelegate == null)
			{
				return;
			}

			if (deviceDelegate.IsDimmer)
			{
				FocusedRemote = remote;
				ReplaceFragment(Resource.Id.layoutContent, new MainDimmerFragment(), "FOCUS", "BACKSTACK_FOCUS");
                return;
			}

			var (useBle, localGatewayIsConnected, gatewayHandle) = CheckConnections(remote.Device);
			if ((useBle) && (advertiser == null))
			{
				return;
			}

			// Tap-to-stop devices get only a press, with the client update's hold flag set, and no
			// activity mask. Other devices get a press and release like a tap.
			if (deviceDelegate.IsTapToStop(remote, index))
			{
				var clientUpdate = new UIRemoteClientUpdate(remote, true, index == 2);
				await RemotesFactory.UpdateRemoteFromClientCommand.Execute(clientUpdate);

                if (useBle)
                {
                    var result = await deviceDelegate.CreateButtonPressAdv(remote.Device, remote.DeviceConfiguration, remote.Key, channel, true);
                    await advertiser.DelayUntilReady();
                    await advertiser.Send(result, 500);
                }
                else
                {
                    var result = deviceDelegate.CreateMqttButtonPress(remote.Device, remote.DeviceConfiguration, remote.Key, channel, true);
                    App.MqttService.AddCommand(remote.Device, result);

					await App.MqttService.SendCommands(localGatewayIsConnected, gatewayHandle);
				}
			}
			else
			{
				var clientUpdate = new UIRemoteClientUpdate(remote, false, index == 2);
				await RemotesFactory.UpdateRemoteFromClientCommand.Execute(clientUpdate);

				if (useBle)
				{
					var result = await deviceDelegate.CreateButtonPressAdv(remote.Device, remote.DeviceConfiguration, remote.Key, channel, true);

					await advertiser.DelayUntilReady();
					await advertiser.Send(result, 500);

					result = await deviceDelegate.CreateButtonPressAdv(remote.Device, remote.DeviceConfiguration, remote.Key, channel, false);

					await advertiser.DelayUntilReady();
					await advertiser.Send(result, 500);
				}
				else
				{
					var result = deviceDelegate.CreateMqttButtonPress(remote.Device, remote.DeviceConfiguration, remote.Key, channel, true);
					App.MqttService.AddCommand(remote.Device, result);
					App.MqttService.AddSleep(100);

					result = deviceDelegate.CreateMqttButtonPress(remote.Device, remote.DeviceConfiguration, remote.Key, channel, false);
					App.MqttService.AddCommand(remote.Device, result);
					App.MqttService.AddOnOffActivityMask(remote.Device, channel);

					await App.MqttService.SendCommands(localGatewayIsConnected, gatewayHandle);
				}
			}
		}

        private async Task VirtualButtonClick(IUIRemote remote)
        {
            if (remote == null)
            {
                throw new ArgumentNullException(nameof(remote));
            }

            if (remote.UIItemType == UIListItemType.VirtualButton)
            {
                // The cast relies on the item type check just above.
                var virtualButton = (UIVirtualButton)remote;

                var (useBle, localGatewayIsConnected, gatewayHandle) = CheckConnections(virtualButton.Button);
                if ((useBle) && (advertiser == null))
                {
                    return;
                }

                if (useBle)
                {
                    // A new encoder is created per tap and encodes with the plant's client serial;
                    // the advertisement is sent for 1500.
                    var encoder = await VirtualButtonEncoder.Create(virtualButton.Button);
                    var adv = await encoder.EncodeButton(Plant.ClientSerial);

                    await advertiser.DelayUntilReady();
                    await advertiser.Send(adv, 1500);
                }
                else
                {
                    // The MQTT route is flushed without a gateway handle, since CheckConnections
                    // returns none for virtual buttons.
                    var result = VirtualButtonEncoder.CreateButtonAdv(Plant.ClientSerial);

                    App.MqttService.AddCommand(virtualButton.Button, result);

                    await App.MqttService.SendCommands(localGatewayIsConnected);
                }
            }
        }

        /// <summary>
        /// Returns false without sending when the BLE route has no advertiser or the advertiser is
        /// still sending, so callers can drop or retry the value. Unlike taps it does not wait for
        /// the advertiser, and it always uses the remote's own channel.
        /// </summary>
        public async Task<bool> RemoteSetValue(IUIRemote remote, int value)
        {
            App.Platform.Debug("RemoteSetValue({0},{1})", remote, value);

            if (remote == null)
            {
                throw new ArgumentNullException(nameof(remote));
            }

            var (useBle, localGatewayIsConnected, gatewayHandle) = CheckConnections(remote.Device);
            if ((useBle) && (advertiser == null))
            {
                return false;
            }

            if ((useBle) && (advertiser.IsSending))
            {
                return false;
            }

            var deviceDelegate = DeviceControl.GetDeviceDelegate(remote.Device);

            if (useBle)
            {
                var result = await deviceDelegate.CreateSetBrightnessAdv(remote.Device, remote.DeviceConfiguration, remote.Key, remote.Channel, value);

                await advertiser.Send(result, 500);
            }
            else
            {
                var result = deviceDelegate.CreateMqttSetBrightness(remote.Device, remote.DeviceConfiguration, remote.Key, remote.Channel, value);

                App.MqttService.AddCommand(remote.Device, result);
                App.MqttService.AddBrightnessActivityMask(remote.Device);

                await App.MqttService.SendCommands(localGatewayIsConnected, gatewayHandle);
            }

            return true;
        }

        public void RemoteSetValueText(IUIRemote remote, string optionalTextValue = null)
        {
            App.Platform.Debug("RemoteSetValueText({0},{1})", remote, optionalTextValue);

            if (remote == null)
            {
                throw new ArgumentNullException(nameof(remote));
            }

            // A null text leaves the header's second line unchanged.
            if (optionalTextValue != null)
            {
                SetHeaderText2(optionalTextValue);
            }
        }

        public void StartRegisterActivityAction()
        {
            Intent registerActivity = new Intent(Application, typeof(RegisterActivity));
            // Started without a request code with the toolbar shown, so returning from
            // registration never closes this screen.
            registerActivity.PutExtra(Constants.CommonShowToolbar, true);
            StartActivity(registerActivity);
        }

        public async Task Logout()
        {
            await App.Api.Logout();             
            await App.Platform.Logout(this);

            Plant = null;
            // After logging out of the API and the platform, the selection is cleared.
            // CheckPermissions then runs again and may open registration.
            uiState = UiNotSignedIn;

            await CheckPermissions();
        }

        // IOkCancel

        public async void Ok()
        {
            // Confirming the OkCancel dialog logs the user out.
            await Logout();
        }

        /// <summary>
        /// Cancelling the dialog leaves every state unchanged.
        /// </summary>
        public void Cancel()
        {
        }
    }
}
