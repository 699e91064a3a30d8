/*
 * Gives activities a shared setup sequence. OnCreate inflates the subclass's LayoutResource, and
 * the overridden SetContentView then calls SetupCommonViews, where the subclass fills the view
 * properties. SetupData and SetupUI run after that, so the helpers below find their views already
 * assigned. Each helper reaches its views through null checks, so a layout without a toolbar,
 * header, busy overlay or empty state makes the matching calls do nothing. CanUpdateUI follows the
 * lifecycle: it is true after creation and resume and false after pause, so subclasses can skip
 * view work while paused.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Support.Constraints;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using PelraRio;

namespace GarlaVia
{
    public abstract class BaseActivity : AppCompatActivity
    {
        /// <summary>
        /// Starts at MinValue, so the first back press always lies far outside any interval.
        /// </summary>
        private DateTime backPressedAt = DateTime.MinValue;
        /// <summary>
        /// Read when the settings button is clicked, not when its handler is attached, so replacing
        /// this field changes what the existing handler runs.
        /// </summary>
        private Action toolbarSettingsAction;

        protected abstract int LayoutResource { get; }

        protected bool CanUpdateUI { get; private set; }

        public Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
        public TextView ToolbarText { get; set; }
        public ViewGroup ToolbarActions { get; set; }
        public View BusyOverlay { get; set; }
        public ImageView HeaderImage { get; set; }
        public TextView HeaderText1 { get; set; }
        public TextView HeaderText2 { get; set; }
        public ConstraintLayout Header { get; set; }
        public LinearLayout HeaderDark { get; set; }
        public View EmptyState { get; set; }
        public DrawerLayout DrawerLayout { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A zero LayoutResource skips inflation and both setup steps, but the UI is still
            // marked updatable.
            if (LayoutResource != 0)
            {
                SetContentView(LayoutResource);
                SetupData();
                SetupUI();
            }

            CanUpdateUI = true;
        }

        protected override void OnResume()
        {
            base.OnResume();
            CanUpdateUI = true;
        }

        protected override void OnPause()
        {
            base.OnPause();
            CanUpdateUI = false;
        }

        public override void SetContentView(int layoutResID)
        {
            base.SetContentView(layoutResID);
            // Runs on every SetContentView call, including later ones a subclass makes, so
            // SetupCommonViews runs again for each new layout.
            SetupCommonViews();
        }

        protected abstract void SetupCommonViews();

        protected abstract void CheckHardware();

        protected virtual void SetupData()
        {
        }

        protected virtual void SetupUI()
        {
            if (Toolbar != null)
            {
                // Toolbar is already assigned here because SetupCommonViews ran first. The
                // built-in title is hidden, so the title appears only through ToolbarText, which
                // SetTitle fills.
                SetSupportActionBar(Toolbar);
                SupportActionBar.SetDisplayShowTitleEnabled(false);
            }
        }

        protected virtual Task UpdateData(bool isCreate = false)
        {
            return Task.CompletedTask;
        }

        protected virtual void UpdateUI(bool isResume = false)
        {
        }

        // Toolbar

        protected void SetTitle(int titleId, bool showHomeAsUp = true)
        {
            SetTitle(GetString(titleId), showHomeAsUp);
        }

        protected void SetTitle(string title, bool showHomeAsUp = true)
        {
            Title = title;
            if (ToolbarText != null)
            {
                ToolbarText.Text = title;
            }
            SupportActionBar?.SetDisplayHomeAsUpEnabled(showHomeAsUp);
        }

        protected void SetToolbarActionSettings(int iconId, Action action)
        {
            var button = ToolbarActions?.FindViewById<ImageButton>(Resource.Id.toolbar_action_settings);
            if (button == null)
            {
                return;
            }

            // The click handler is subscribed only while no action is stored. When an action is
            // already stored, a later call just swaps the action and does not subscribe again.
            if (toolbarSettingsAction == null)
            {
                button.Click += (sender, e) => toolbarSettingsAction?.Invoke();
            }

            toolbarSettingsAction = action;
            button.SetImageResource(iconId);
            ShowToolbarActions();
        }

        protected void ShowToolbarActions()
        {
            ToolbarActions?.SetVisible(true);
            // The group is shown, but the settings button inside it stays hidden unless an action
            // has been stored.
            ToolbarActions?.FindViewById(Resource.Id.toolbar_action_settings)?.SetVisible(toolbarSettingsAction != null, ViewStates.Gone);
        }

        protected void HideToolbarActions(bool keepGateway)
        {
            ToolbarActions?.FindViewById(Resource.Id.toolbar_action_settings)?.SetVisible(false, ViewStates.Gone);
            // With keepGateway true the group stays visible and only the settings button is
            // hidden.
            if (!keepGateway)
            {
                ToolbarActions?.SetVisible(false, ViewStates.Gone);
            }
        }

        // Fragments

        protected bool ReplaceFragment(int containerId, Fragment fragment, string tag = null, string backStack = null)
        {
            // A finishing activity gets no transaction, and the caller sees false.
            if (IsFinishing)
            {
                return false;
            }

            var transaction = SupportFragmentManager.BeginTransaction().Replace(containerId, fragment, tag);
            if (backStack != null)
            {
                transaction.AddToBackStack(backStack);
            }
            // Commit schedules the transaction on the main thread, so the new fragment is not yet
            // attached when this returns true.
            transaction.Commit();
            return true;
        }

        // Header

        protected void ShowHeader()
        {
            Header?.SetVisible(true);
        }

        protected void HideHeader()
        {
            Header?.SetVisible(false, ViewStates.Gone);
        }

        protected void SetHeaderText1(int textId)
        {
            SetHeaderText1(GetString(textId));
        }

        protected void SetHeaderText1(string text)
        {
            if (HeaderText1 != null)
            {
                HeaderText1.Text = text;
            }
        }

        protected void SetHeaderText2(int textId)
        {
            SetHeaderText2(GetString(textId));
        }

        protected void SetHeaderText2(string text)
        {
            if (HeaderText2 != null)
            {
                HeaderText2.Text = text;
                HeaderText2.SetVisible(true);
            }
        }

        protected void HideHeaderText2()
        {
            HeaderText2?.SetVisible(false, ViewStates.Gone);
        }

        protected void SetHeaderImage(int imageId, int? colorId = null)
        {
            if (HeaderImage == null)
            {
                return;
            }

            HeaderImage.SetImageResource(imageId);
            // This is a lifted comparison on int?, and a null colorId compares as false. So null,
            // zero and negative ids leave the image untinted; only a positive resource id reaches
            // GetColor.
            if (colorId > 0)
            {
                // ContextCompat resolves the color resource id to its ARGB value before it becomes
                // the filter.
                HeaderImage.SetColorFilter(new Color(ContextCompat.GetColor(this, colorId.Value)));
            }
        }

        protected void SetHeaderColor(int colorId)
        {
            if (Header != null && colorId > 0)
            {
                Header.SetBackgroundColor(new Color(ContextCompat.GetColor(this, colorId)));
            }
        }

        protected void SetHeaderBackground(int drawableId)
        {
            Header?.SetBackgroundResource(drawableId);
        }

        // Busy overlay, toasts, input

        protected void ShowBusyOverlay(int textId = 0)
        {
            // Passing 0 keeps whatever text the overlay already shows.
            if (textId != 0)
            {
                BusyOverlay?.FindViewById<TextView>(Resource.Id.busyOverlay_text)?.SetText(textId);
            }
            BusyOverlay?.SetVisible(true);
        }

        protected void HideBusyOverlay()
        {
            BusyOverlay?.SetVisible(false, ViewStates.Gone);
        }

        protected void ShowToast(int textId, params object[] args)
        {
            // Without args the string is shown as is, so braces in it are not parsed as format
            // items. With args, for example "{0} left" and 3, it shows "3 left".
            Toast.MakeText(this, args.Length > 0 ? string.Format(GetString(textId), args) : GetString(textId), ToastLength.Long).Show();
        }

        protected bool IsDoubleBackPressed(int textId, int interval)
        {
            var now = DateTime.UtcNow;
            // Measured from the last press that returned false, not from the previous press.
            if ((now - backPressedAt).TotalMilliseconds < interval)
            {
                return true;
            }

            // Only a press outside the interval moves the mark. For example, with interval 2000: a
            // press at 0 ms gives false and a toast, one at 1500 ms gives true, and one at 2500 ms
            // is 2500 ms after the mark, so it gives false and a new toast.
            backPressedAt = now;
            ShowToast(textId);
            return false;
        }

        protected bool IsEmailValid(string email)
        {
            return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        // Empty state

        protected void SetEmptyStateTitle(int textId)
        {
            EmptyState?.FindViewById<TextView>(Resource.Id.title)?.SetText(textId);
        }

        protected void SetEmptyStateText(int textId)
        {
            EmptyState?.FindViewById<TextView>(Resource.Id.text)?.SetText(textId);
        }

        protected void SetEmptyStateIcon(int imageId)
        {
            EmptyState?.FindViewById<ImageView>(Resource.Id.icon)?.SetImageResource(imageId);
        }

        protected void SetEmptyStateVisibility(bool isVisible)
        {
            EmptyState?.SetVisible(isVisible, ViewStates.Gone);
        }
    }
}
