/*
 * Lists the plant shares the user has sent; each row shows the recipient, a status line with the
 * last update date and a status icon. The data comes from the host ShareListActivity's Shares view
 * model, which the nested UIShareAdapter reads directly. The fragment watches that model only
 * while resumed and redraws the empty state and the list on the UI thread when it changes. The
 * nested UIShareViewHolder is a separate class from the top-level one used for incoming shares,
 * and it is the one this adapter creates.
 */
using System;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio
{
    public class ShareSentListFragment : BaseFragment
    {
        private RecyclerView list;
        private Android.Support.V7.Widget.LinearLayoutManager listManager;
        private UIShareAdapter listAdapter;
        private ScrollView emptyState;
        private ShareListActivity activity;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // OnCreateView, OnResume and OnPause all use this host reference, so the host must be
            // a ShareListActivity.
            activity = Activity as ShareListActivity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_share_sent_list, container, false);
            emptyState = view.FindViewById<ScrollView>(Resource.Id.emptyStateLayout);
            listManager = new Android.Support.V7.Widget.LinearLayoutManager(Activity);
            listAdapter = new UIShareAdapter(Activity, activity.Shares);
            list = view.FindViewById<RecyclerView>(Resource.Id.list);
            list.HasFixedSize = false;
            list.SetLayoutManager(listManager);
            list.SetAdapter(listAdapter);
            return view;
        }

        public override void OnPause()
        {
            base.OnPause();
            // Paired with the subscription in OnResume, so handlers do not pile up over repeated
            // resumes and no redraw is attempted while paused.
            activity.Shares.ModelChanged -= HandleSharesModelChanged;
        }

        public override void OnResume()
        {
            base.OnResume();
            UpdateUI();
            activity.Shares.ModelChanged += HandleSharesModelChanged;
        }

        private void HandleSharesModelChanged(object sender, ModelChangedEventArgs e)
        {
            // The redraw is posted to the UI thread because Android views may only be touched
            // there.
            activity.RunOnUiThread(UpdateUI);
        }

        protected void UpdateUI()
        {
            SetEmptyStateTitle(emptyState, Resource.String.empty_state_sent_shares_title);
            SetEmptyStateText(emptyState, Resource.String.empty_state_sent_shares_text);
            SetEmptyStateIcon(emptyState, Resource.Drawable.ic_shareview_not_shared);
            // The empty state is shown exactly when the model holds no items.
            SetEmptyStateVisibility(emptyState, activity.Shares.Items.Count == 0);

            // Null-conditional, so the list is left alone if the adapter has not been created.
            listAdapter?.NotifyDataSetChanged();
        }

        public class UIShareAdapter : BaseRecycleViewAdapter<IUIListItem>
        {
            private readonly Android.App.Activity activity;
            private readonly PlantSentListViewModel viewModel;

            public UIShareAdapter(Android.App.Activity activity, PlantSentListViewModel viewModel)
            {
                this.activity = activity;
                this.viewModel = viewModel;
                // The adapter also refreshes itself on each model change, whether or not the
                // fragment is resumed.
                this.viewModel.ModelChanged += (sender, args) =>
                {
                    this.activity?.RunOnUiThread(() =>
                    {
                        NotifyDataSetChanged();
                    });
                };
            }

            /// <summary>
            /// A null Items list counts as zero rows rather than throwing.
            /// </summary>
            public override int ItemCount => viewModel.Items?.Count ?? 0;

            public override IUIListItem GetItem(int position)
            {
                // Out-of-range positions return null instead of throwing.
                if (position < 0 || position >= viewModel.Items.Count)
                {
                    return null;
                }
                return viewModel.Items[position];
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // OnClick from the base adapter is handed to each holder, which reports its
                // adapter position through it.
                return new UIShareViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.cardview_share_list_row, parent, false), OnClick);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                IUIListItem item = viewModel.Items[position];
                if (holder is IUpdatableViewHolder updatableHolder)
                {
                    updatableHolder.Update(item);
                }
            }
        }

        public class UIShareViewHolder : RecyclerView.ViewHolder, BaseRecycleViewAdapter<IUIListItem>.IUpdatableViewHolder
        {
            private ImageView icon;
            private TextView title;
            private TextView text;

            public UIShareViewHolder(View itemView, Action<int> onClick) : base(itemView)
            {
                itemView.Clickable = true;
                // AdapterPosition is negative (NoPosition) while the holder is not bound, for
                // example during removal, so such clicks are dropped.
                itemView.Click += (sender, e) => { if (AdapterPosition >= 0) { onClick(AdapterPosition); } };
                this.icon = itemView.FindViewById<ImageView>(Resource.Id.icon);
                this.title = itemView.FindViewById<TextView>(Resource.Id.title);
                this.text = itemView.FindViewById<TextView>(Resource.Id.text);
            }

            public void Update(IUIListItem item)
            {
                UIPlantShared plantShared = item as UIPlantShared;
                // The title reads as given name, last name, then " - " and the email.
                title.Text = plantShared.PlantShared.RecipientGivenName + " " + plantShared.PlantShared.RecipientLastName + " - " + plantShared.PlantShared.RecipientEmail;
                // LastUpdate is read with Value and no check, so every listed share must have it
                // set.
                string lastUpdateDate = plantShared.PlantShared.LastUpdate.Value.ToShortDateString();
                string listText = "";
                string iconName = null;
                switch (plantShared.PlantShared.Status)
                {
                    // Pending and Disabled share the same text and icon; any status not listed
                    // leaves the text blank and the icon unchanged.
                    case PlantSharedStatus.Pending:
                    case PlantSharedStatus.Disabled:
                        listText = UXSupport.GetFormattedText(ItemView.Context, Resource.String.list_pending_item_text, lastUpdateDate);
                        iconName = "ic_status_new";
                        break;
                    case PlantSharedStatus.Accepted:
                        listText = UXSupport.GetFormattedText(ItemView.Context, Resource.String.list_accepted_item_text, lastUpdateDate);
                        iconName = "ic_status_check";
                        break;
                    case PlantSharedStatus.Rejected:
                        listText = UXSupport.GetFormattedText(ItemView.Context, Resource.String.list_rejected_item_text, lastUpdateDate);
                        iconName = "ic_status_error";
                        break;
                }
                text.Text = listText;
                if (iconName != null)
                {
                    int resourceId = UXSupport.GetDrawableResourceId(ItemView.Context, iconName);
                    // A non-positive id means no drawable with that name was found, so the icon is
                    // hidden instead.
                    if (resourceId > 0)
                    {
                        icon.SetImageResource(resourceId);
                        UXSupport.SetVisible(icon, true, ViewStates.Invisible);
                    }
                    else
                    {
                        UXSupport.SetVisible(icon, false, ViewStates.Invisible);
                    }
                }
            }
        }
    }
}
