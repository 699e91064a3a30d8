/*
 * Lists the users of one plant with their access policy and opens an edit screen for the tapped
 * user. SetupData reads the plant handle from the launching intent and creates the view model, and
 * SetupUI hands that view model to the list adapter, so the view model must exist before the
 * adapter is built. Each OnResume awaits UpdateData, which refreshes users and the plant name, and
 * then runs UpdateUI, which shows either an empty state or a header with the user count. A row tap
 * travels from the view holder's position callback through the adapter's ItemClick event into
 * ExecuteMenuAction.
 */
using System;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Graphics;
using GarlaVia;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class PermissionsListActivity : BaseActivity
    {
        /// <summary>
        /// Shared with UITechAdapter, whose ModelChanged subscription redraws the list, and read by
        /// UpdateUI for the header count.
        /// </summary>
        private UsersViewModel Techs;
        private RecyclerView list;
        private LinearLayoutManager listManager;
        private UITechAdapter listAdapter;
        /// <summary>
        /// Taken from the intent extra, then passed to the API check, the view model, the plant
        /// store and the edit screen.
        /// </summary>
        public string plantHandle;
        private string plantName;

        protected override int LayoutResource => Resource.Layout.ProductSelector;

        /// <summary>
        /// UpdateUI runs only after the awaited refresh finishes, so the header and empty state
        /// reflect the new data rather than the previous one.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();

            await UpdateData();
            UpdateUI(true);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The home item is the back arrow set as the toolbar navigation icon in SetupUI.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        #region UI
        #region Data
        protected override void SetupData()
        {
            plantHandle = Intent.GetStringExtra(Constants.PlantHandle);
            Techs = new UsersViewModel();
        }
        #endregion

        #region UI
        protected override void SetupUI()
        {
            base.SetupUI();

            Toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_back_white);

            listManager = new LinearLayoutManager(this);
            listAdapter = new UITechAdapter(this, Techs);
            // e.Item is the PlantUser for the tapped row and becomes the user whose permissions
            // are edited.
            listAdapter.ItemClick += (sender, e) => ExecuteMenuAction(e.Item);

            list = FindViewById<RecyclerView>(Resource.Id.ContactList);
            list.HasFixedSize = false;
            list.SetLayoutManager(listManager);
            list.SetAdapter(listAdapter);
        }
        #endregion
        #endregion

        #region Data
        /// <summary>
        /// The API check, the view model update and the plant lookup are awaited one after another,
        /// so plantName is set before OnResume calls UpdateUI.
        /// </summary>
        protected override async System.Threading.Tasks.Task UpdateData(bool isCreate = false)
        {
            await App.Api.CheckPlantUsersUpdate(plantHandle);
            await Techs.UpdateItemsTech.Execute(plantHandle);

            var plant = await App.PlantStore.GetPlant(plantHandle);
            plantName = plant.Name;
        }

        protected override void UpdateUI(bool isResume)
        {
            base.UpdateUI(isResume);

            // While Items is null, nothing is changed, including the title and header.
            if (Techs.Items != null)
            {
                // With zero users, the empty-state text, icon and visibility are set; otherwise
                // only the empty state is hidden.
                if (Techs.Items.Count == 0)
                {
                    SetEmptyStateTitle(Resource.String.SettingsProductsLabelNoProductTypes);
                    SetEmptyStateText(Resource.String.SettingsProductsLabelAddFirst);
                    SetEmptyStateVisibility(true);
                    SetEmptyStateIcon(Resource.Drawable.ic_inventory_gray);
                }
                else
                {
                    SetEmptyStateVisibility(false);
                }

                SetTitle(plantName, true);
                SetHeaderImage(Resource.Drawable.techup_key_small, null);
                SetHeaderText1(Resource.String.PlantLabelAccess);
                // The same Items.Count drives the list's ItemCount, so the header and the row
                // count match.
                SetHeaderText2(UXSupport.GetFormattedText(this, Resource.String.PlantLabelAccessCount, Techs.Items.Count));
            }
        }
        #endregion

        #region actions
        public class UITechAdapter : BaseRecycleViewAdapter<PlantUser>
        {
            private readonly Activity activity;
            private readonly UsersViewModel viewModel;

            public UITechAdapter(Activity activity, UsersViewModel viewModel)
            {
                this.activity = activity;
                this.viewModel = viewModel;
                // The notification is routed through RunOnUiThread, so the RecyclerView is redrawn
                // on the UI thread whichever thread raises ModelChanged.
                this.viewModel.ModelChanged += (sender, args) =>
                {
                    if (activity != null)
                        activity.RunOnUiThread(() => NotifyDataSetChanged());
                };
            }

            /// <summary>
            /// A null Items list yields zero rows instead of throwing.
            /// </summary>
            public override int ItemCount => viewModel.Items?.Count ?? 0;

            public override PlantUser GetItem(int position)
            {
                // Positions outside the list return null instead of throwing, for example position
                // 5 when there are 5 users.
                if ((position < 0) || (position >= viewModel.Items.Count))
                    return null;

                return viewModel.Items[position];
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PermissionsItem, parent, false);
                return new UITechViewHolder(view, OnClick);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var item = viewModel.Items[position];
                // The as cast with ?. skips binding for any holder that is not a UITechViewHolder.
                var uiHolder = holder as UITechViewHolder;
                uiHolder?.Update(item, activity);
            }

        }

        public class UITechViewHolder : RecyclerView.ViewHolder
        {
            private View statusIndicator;

            private ImageView action;
            private ImageView statusIcon;

            private TextView name;
            private TextView email;
            private TextView accessPolicy;

            public UITechViewHolder(View itemView, Action<int> onClick)
            : base(itemView)
            {
                itemView.Clickable = true;
                itemView.Click += (sender, e) =>
                {
                    // AdapterPosition is negative while the holder has no current position, so
                    // such taps are dropped instead of reporting an invalid index.
                    if (AdapterPosition >= 0) 
                        onClick(AdapterPosition);
                };

                statusIndicator = itemView.FindViewById<View>(Resource.Id.StatusIndicator);
                statusIcon = itemView.FindViewById<ImageView>(Resource.Id.StatusIcon);

                action = itemView.FindViewById<ImageView>(Resource.Id.Action);

                name = itemView.FindViewById<TextView>(Resource.Id.Name);
                email = itemView.FindViewById<TextView>(Resource.Id.EMail);
                accessPolicy = itemView.FindViewById<TextView>(Resource.Id.AccessPolicy);
            }

            public void Update(PlantUser item, Context context)
            {
                // Only the exact string "no-access" gets the outline icon and turquoise strip;
                // every other value gets the filled icon and green strip.
                if (item.AccessPolicy == "no-access")
                {
                    statusIcon.SetImageResource(Resource.Drawable.ic_profile_stroke);
                    statusIndicator.SetBackgroundColor(UXSupport.GetColorResource(context, Resource.Color.colorAppTurquoisLight));
                }
                else
                {
                    statusIcon.SetImageResource(Resource.Drawable.ic_profile);
                    statusIndicator.SetBackgroundColor(UXSupport.GetColorResource(context, Resource.Color.colorLeafGreen));
                }

                // Missing names become empty strings in concatenation, so with no first or last
                // name fullName is " ", which counts as whitespace; the email then becomes the
                // main line and the second line is cleared.
                string fullName = item.FirstName + " " + item.LastName;
                if (string.IsNullOrWhiteSpace(fullName))
                {
                    name.Text = item.Email;
                    email.Text = "";
                }
                else
                {
                    name.Text = fullName;
                    email.Text = item.Email;
                }

                string accessPolicyText = "";
                // Policy strings other than the four cases leave the label empty.
                switch (item.AccessPolicy)
                {
                    case "no-access":
                        // Indexes 0 and 1 of access_policy_options are the labels for "no-access"
                        // and "forever".
                        accessPolicyText = context.Resources.GetStringArray(Resource.Array.access_policy_options)[0];
                        break;
                    case "forever":
                        accessPolicyText = context.Resources.GetStringArray(Resource.Array.access_policy_options)[1];
                        break;
                    case "one-day":
                        // "one-day" reads AccessFrom.Value directly, so it requires AccessFrom to
                        // be set.
                        accessPolicyText = UXSupport.GetFormattedText(context, Resource.String.PermissionsLableAccessSingle, item.AccessFrom.Value.ToShortDateString());
                        break;
                    case "custom":
                        // For "custom", each missing date is replaced by the policy_period_not_set
                        // text, for example From set and To null gives the date and then the
                        // not-set text.
                        accessPolicyText = UXSupport.GetFormattedText(context, Resource.String.PermissionsLableAccessMultiple, item.AccessFrom?.ToShortDateString() ?? context.GetString(Resource.String.policy_period_not_set), item.AccessTo?.ToShortDateString() ?? context.GetString(Resource.String.policy_period_not_set));
                        break;
                    default: break;
                }

                accessPolicy.Text = accessPolicyText;
            }
        }
        #endregion
        /// <summary>
        /// Passes the plant handle and the user's Id to the edit screen; on return, OnResume
        /// reloads the list.
        /// </summary>
        public void ExecuteMenuAction(PlantUser menuItem)
        {
            var intent = new Intent(Application, typeof(PermissionsEditActivity));
            intent.PutExtra(Constants.PlantHandle, plantHandle);
            intent.PutExtra(Constants.Id, menuItem.Id);
            StartActivity(intent);
        }

        public void FabAction()
        {            
        }
    }
}
