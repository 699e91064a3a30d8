/*
 * Lists the plant's remotes under room headers so the user can pick which devices to share. The
 * hosting ShareNewActivity owns the RemotesViewModel. This fragment's adapter reads its rows from
 * that model and redraws whenever the model raises ModelChanged. Each row tap goes to the
 * activity, which toggles the selection and enables or disables its next button. An empty-state
 * panel is shown when the model has no remotes.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
    public class ShareDevicesFragment : BaseFragment
    {
        private RecyclerView list;
        private LinearLayoutManager listManager;
        private UIShareDevicesAdapter listAdapter;

        private ScrollView emptyState;

        /// <summary>
        /// Host activity, captured in OnCreate; OnCreateView and UpdateUI read its Model, so this
        /// fragment only works inside ShareNewActivity.
        /// </summary>
        private ShareNewActivity activity;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Fragment OnCreate runs before OnCreateView, so this field is already set when the
            // adapter is built from its Model.
            activity = Activity as ShareNewActivity;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Refreshes the empty state each time the fragment comes back to the foreground, after
            // OnCreateView has found the panel.
            UpdateUI(true);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.frag_list, container, false);

            emptyState = view.FindViewById<ScrollView>(Resource.Id.empty_state);

            listManager = new LinearLayoutManager(Activity);
            listAdapter = new UIShareDevicesAdapter(Activity, activity.Model);
            listAdapter.ItemClick += (sender, e) => HandleDeviceClicked(e.Item);

            list = view.FindViewById<RecyclerView>(Resource.Id.list);
            list.HasFixedSize = false;
            list.SetLayoutManager(listManager);
            list.SetAdapter(listAdapter);

            view.FindViewById<TextView>(Resource.Id.title).Text = GetString(Resource.String.share_summary_you_are_sharing);
            return view;
        }

        protected void UpdateUI(bool isResume)
        {
            //List empty state

            SetEmptyStateVisibility(emptyState, activity.Model.RemotesCount == 0);
            // Title, text and icon are set every time; only the visibility depends on RemotesCount
            // being zero.
            SetEmptyStateTitle(emptyState, Resource.String.share_new_select_device_title);
            SetEmptyStateText(emptyState, Resource.String.share_new_select_device_txt);
            SetEmptyStateIcon(emptyState, Resource.Drawable.ic_smartphone_4);
        }

        /// <summary>
        /// Selection is kept in the activity's model, not here; the activity toggles the item and
        /// updates its next button.
        /// </summary>
        public void HandleDeviceClicked(RoomRemoteItem item)
        {
            activity.DeviceSelected(item);
        }

        /// <summary>
        /// Mixes three row kinds over viewModel.RoomRemotes: room headers, a localizable header and
        /// selectable remote rows. Each row's kind comes from the item's UIItemType.
        /// </summary>
        public class UIShareDevicesAdapter : GarlaVia.BaseRecycleViewAdapter<RoomRemoteItem>
        {
            private const int ItemTypeRoomHeader = 0; 
            private const int ItemTypeNoRoomHeader = 1;
            private const int ItemTypeRemote = 2;

            private readonly Activity activity;

            private readonly RemotesViewModel viewModel;

            public UIShareDevicesAdapter(Activity activity, RemotesViewModel viewModel)
            {
                this.activity = activity;
                this.viewModel = viewModel;
                // The refresh is posted to the activity's UI thread, where RecyclerView must be
                // notified, whatever thread raises ModelChanged; with no activity it is skipped.
                this.viewModel.ModelChanged += (sender, args) => this.activity?.RunOnUiThread(() => NotifyDataSetChanged());
            }

            /// <summary>
            /// A null RoomRemotes list counts as zero rows rather than throwing.
            /// </summary>
            public override int ItemCount =>  viewModel.RoomRemotes?.Count ?? 0;

            public override int GetItemViewType(int position)
            {
                var item = GetItem(position);

                // For example, a Room item gives 0 and a LocalizableHeader gives 1; Remote and any
                // unknown UIItemType fall through to 2.
                switch (item.UIItemType)
                {
                    case UIListItemType.Room: return ItemTypeRoomHeader;
                    case UIListItemType.LocalizableHeader: return ItemTypeNoRoomHeader;
                    case UIListItemType.Remote:
                    default: return ItemTypeRemote;
                }
            }

            public override RoomRemoteItem GetItem(int position)
            {
                // Out-of-range positions, such as -1 or Count, return null instead of throwing.
                if (position < 0 || position >= viewModel.RoomRemotes.Count) return null;
                return viewModel.RoomRemotes[position];
            }

            public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // Both header kinds use UITitleViewHolder and differ only in layout; only remote
                // rows get the click callback.
                switch (viewType)
                {
                    case ItemTypeRoomHeader:
                        return new UITitleViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ir_title, parent, false));
                    case ItemTypeNoRoomHeader:
                        return new UITitleViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ir_info_title, parent, false));
                    case ItemTypeRemote:
                    default:
                        return new UIShareRoomViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ir_share_devices, parent, false), OnClick);
                }
            }

            public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
            {
                // Binding reads the list directly rather than through GetItem; holders that do not
                // implement IUpdatableViewHolder are left as they are.
                var item = viewModel.RoomRemotes[position];
                var holderBase = holder as BaseRecycleViewAdapter<RoomRemoteItem>.IUpdatableViewHolder;
                holderBase?.Update(item);
            }

            public class UIShareRoomViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder, BaseRecycleViewAdapter<RoomRemoteItem>.IUpdatableViewHolder
            {
                private ImageView icon;
                private TextView title;
                private CheckBox checkBox;

                public UIShareRoomViewHolder(Android.Views.View itemView, Action<int> onClick) : base(itemView)
                {
                    itemView.Clickable = true;
                    // AdapterPosition is -1 while the holder is unbound or being removed, so taps
                    // in that window are dropped instead of passing an invalid index.
                    itemView.Click += (sender, e) => { if (AdapterPosition >= 0) onClick(AdapterPosition); };

                    icon = itemView.FindViewById<ImageView>(Resource.Id.icon);
                    title = itemView.FindViewById<TextView>(Resource.Id.title);
                    checkBox = itemView.FindViewById<CheckBox>(Resource.Id.checkbox);
                }

                public void Update(RoomRemoteItem item)
                {
                    // A two-channel remote that is not a shutter shows both channel titles, so
                    // "Lamp" and "Fan" become "Lamp / Fan"; every other remote shows only the
                    // first title.
                    title.Text = item.Remote.UIChannelsCount == 2 && !item.Remote.IsShutter() ? item.Remote.UITitle1 + " / " + item.Remote.UITitle2 : item.Remote.UITitle1;

                    if (item.Remote.UIIcon1 != null)
                    {
                        // The drawable is looked up by name, adding "_small" to UIIcon1, and
                        // tinted through GetColorResource from the item's Color and gray_05.
                        icon.SetImageResource(GarlaVia.UXSupport.GetDrawableResourceId(global::Android.App.Application.Context, item.Remote.UIIcon1 + "_small"));
                        icon.SetColorFilter(GarlaVia.UXSupport.GetColorResource(global::Android.App.Application.Context, item.Color, Resource.Color.gray_05));
                    }

                    // The checkbox only mirrors UISelectedState; the selection is changed through
                    // the row click.
                    checkBox.Checked = item.UISelectedState;
                }
            }

            public class UITitleViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder, BaseRecycleViewAdapter<RoomRemoteItem>.IUpdatableViewHolder
            {
                private readonly TextView title;
                private ImageView icon;

                public UITitleViewHolder(View itemView) : base(itemView)
                {
                    title = itemView.FindViewById<TextView>(Resource.Id.title);
                    icon = itemView.FindViewById<ImageView>(Resource.Id.icon);
                }

                public void Update(RoomRemoteItem item)
                {
                    // The title is resolved through GetStringResource, with UITitle passed for
                    // both arguments.
                    title.Text = GarlaVia.UXSupport.GetStringResource(ItemView.Context, item.UITitle, item.UITitle);
                    // The icon is tinted only when the item has a Color; otherwise its tint is
                    // left as it is.
                    if (item.Color != null)
                    {
                        icon.SetColorFilter(GarlaVia.UXSupport.GetColorResource(global::Android.App.Application.Context, item.Color, Resource.Color.gray_05));
                    }
                }
            }
        }
    }
}
