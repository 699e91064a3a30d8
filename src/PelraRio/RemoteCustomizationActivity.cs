/*
 * Shows a plant's remotes grouped under room and label rows, with a header counting its remotes
 * and scenarios, and opens a settings screen for a tapped remote. Each resume reads the plant
 * handle from the intent and loads the plant, whose name and role are kept. It also loads the room
 * remotes into the view model, then refreshes the empty state, the title and the header counts.
 * The adapter picks one of three row layouts from each item's UIItemType and redraws on the view
 * model's ModelChanged event. Only remote rows get a click handler.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;
using Plugin.CurrentActivity;
using System.Linq;
using Extras = PelraRio.Constants;

namespace PelraRio
{
    [Activity(Label="RemoteCustomizationActivity", ScreenOrientation=ScreenOrientation.Portrait)]
    public class RemoteCustomizationActivity : BaseActivity
    {
        RecyclerView list;
        LinearLayoutManager listManager;
        RemoteListAdapter listAdapter;

        /// <summary>
        /// Model, plant and plantName are filled by UpdateData. ExecuteMenuAction reads plant.Role,
        /// so a tap requires a finished load.
        /// </summary>
        RemotesViewModel Model;
        Plant plant;
        string plantHandle;
        string plantName;
     
        protected override int LayoutResource
        {
            get
            {
                return Resource.Layout.remote_customization_activity;
            }
        }

        protected override async void OnResume()
        {
            base.OnResume();
            // UpdateUI waits for the load, so the title and counts are not read from fields that
            // are still empty.
            await UpdateData();
            UpdateUI(false);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void SetupData()
        {
            Model = new RemotesViewModel();
        }

        protected override void SetupUI()
        {
            base.SetupUI();
            SetHeaderText1(Resource.String.remote_cust_title);
            SetHeaderImage(Resource.Drawable.ic_remotes);
            Toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_left);

            listManager = new LinearLayoutManager(this);
            listAdapter = new RemoteListAdapter(this, Model);
            listAdapter.ItemClick += (sender, e) => {
                ExecuteMenuAction(e.Item);
            };

            list = FindViewById<RecyclerView>(Resource.Id.list);
            list.HasFixedSize = false;
            list.SetLayoutManager(listManager);
            list.SetAdapter(listAdapter);
        }

        protected override async System.Threading.Tasks.Task UpdateData(bool isCreate = false)
        {
            plantHandle = Intent.GetStringExtra(Extras.PlantHandle);
            plant = await App.PlantStore.GetPlant(plantHandle);
            plantName = plant.Name;

            // The command is keyed by the plant handle, not a room handle, and loads the rows for
            // every room of the plant.
            await Model.LoadRoomRemotesCommand.Execute(plantHandle);
        }

        protected override void UpdateUI(bool isResume)
        {
            base.UpdateUI(isResume);

            // RoomRemotes holds the room and label rows as well as the remotes, so the panel shows
            // only when there are no rows at all.
            if (Model.RoomRemotes.Count == 0)
            {
                SetEmptyStateTitle(Resource.String.no_remotes_empty_title);
                SetEmptyStateText(Resource.String.no_remotes_empty_message);
                SetEmptyStateIcon(Resource.Drawable.ic_remote);
                SetEmptyStateVisibility(true);
            }
            else
            {
                SetEmptyStateVisibility(false);
            }
            SetTitle(plantName);

            // The header counts come from separate view-model totals rather than from
            // RoomRemotes.Count, which would include the title rows.
            var remotesCount = Model.RoomRemotesDeviceCount;
            var remotesLabel = UXSupport.GetFormattedText(this, Resource.Plurals.remotes, remotesCount, remotesCount);
            var scenariosCount = Model.RoomRemotesScenariosCount;
            var scenariosLabel = UXSupport.GetFormattedText(this, Resource.Plurals.scenarios, scenariosCount, scenariosCount);
            // The two plural labels are joined with a comma, giving the remotes label followed by
            // the scenarios label.
            SetHeaderText2(remotesLabel + ", " + scenariosLabel);
        }

        /// <summary>
        /// Starts RemoteSettingsActivity with the plant role, the room handle (null when the item
        /// has no room), the room colour under the literal key "roomColor" and the remote's own
        /// handle. Only remote rows can call this, because title rows attach no click.
        /// </summary>
        public void ExecuteMenuAction(RoomRemoteItem menuItem)
        {
            var intent = new Intent(Application, typeof(RemoteSettingsActivity));
            intent.PutExtra(Extras.UserRole, this.plant.Role);
            intent.PutExtra(Extras.RoomHandle, menuItem.Room?.Handle);
            intent.PutExtra("roomColor", menuItem.Color);
            intent.PutExtra(Extras.RemoteHandle, menuItem.Remote.Remote.Handle);

            StartActivity(intent);
        }

        private class RemoteListAdapter : BaseRecycleViewAdapter<RoomRemoteItem>
        {
            /// <summary>
            /// These values are returned as view types, and the RecyclerView keeps a separate pool
            /// of recycled holders for each one.
            /// </summary>
            private const int ItemTypeTitle = 0;
            private const int ItemTypeTitleNoColor = 1;
            private const int ItemTypeRemote = 2;

            private readonly Activity activity;
            private readonly RemotesViewModel viewModel;

            public RemoteListAdapter(Activity activity, RemotesViewModel viewModel)
            {
                this.activity = activity;
                this.viewModel = viewModel;

                this.viewModel.ModelChanged += (sender, args) =>
                {
                    this.activity?.RunOnUiThread(() => { NotifyDataSetChanged(); });
                };
            }

            public override int ItemCount
            {
                get
                {
                    // A null list reports zero rows.
                    return viewModel.RoomRemotes?.Count ?? 0;
                }
            }

            public override int GetItemViewType(int position)
            {
                // Room rows map to the coloured title layout and localizable headers to the plain
                // label layout. Any other type falls back to the title layout.
                switch (GetItem(position).UIItemType){
                    case UIListItemType.Room:
                        return ItemTypeTitle;
                    case UIListItemType.LocalizableHeader:
                        return ItemTypeTitleNoColor;
                    case UIListItemType.Remote:
                        return ItemTypeRemote;
                    default:
                        return ItemTypeTitle;
                }
            }

            public override RoomRemoteItem GetItem(int position)
            {
                if (position < 0 || position >= viewModel.RoomRemotes.Count)
                {
                    return null;
                }
                return viewModel.RoomRemotes[position];
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                switch (viewType)
                {
                    case ItemTypeTitle:
                        return new UITitleViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.remote_customization_title, parent, false));
                    case ItemTypeTitleNoColor:
                        return new UITitleViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.remote_customization_title_label, parent, false));
                    case ItemTypeRemote:
                        return new UIRemoteViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.remote_customization_list_item, parent, false), OnClick);
                    default:
                        // GetItemViewType only returns the three constants, so this throw is
                        // reached only if a new constant is added without a layout here.
                        throw new NotSupportedException("Unknown viewType: " + viewType);
                }
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var item = viewModel.RoomRemotes[position];
                // Both holder classes implement IUpdatableViewHolder, so this one call binds title
                // rows and remote rows alike.
                if (holder is IUpdatableViewHolder updatable)
                {
                    updatable.Update(item);
                }
            }

            public class UIRemoteViewHolder : RecyclerView.ViewHolder, IUpdatableViewHolder
            {
                private readonly ImageView icon;
                private readonly TextView title;
                private readonly ImageView action;

                public UIRemoteViewHolder(View itemView, Action<int> onClick)
                    : base(itemView)
                {
                    itemView.Clickable = true;
                    // The -1 position of a row being removed or rebound is never passed to the
                    // click callback.
                    itemView.Click += (sender, e) => { if (AdapterPosition >= 0) { onClick(AdapterPosition); } };

                    this.icon = itemView.FindViewById<ImageView>(Resource.Id.icon);
                    this.title = itemView.FindViewById<TextView>(Resource.Id.title);
                    this.action = itemView.FindViewById<ImageView>(Resource.Id.action);

                }

                public void Update(RoomRemoteItem item)
                {
                    // The row shows the room-remote item's own title, not the remote's channel
                    // names.
                    title.Text = item.UITitle;
                    // A shutter gets the shutter icon. Otherwise the drawable named by the
                    // remote's UIIcon1 plus "_small" is used when UIIcon1 is set.
                    if (item.Remote.IsShutter(0))
                    {
                        icon.SetImageResource(Resource.Drawable.ic_shutter);
                    }
                    else if (item.Remote.UIIcon1 != null)
                    {
                        icon.SetImageResource(UXSupport.GetDrawableResourceId(Android.App.Application.Context, item.Remote.UIIcon1 + "_small"));
                    }
                    // The tint comes from the item's room colour, with colorPrimary also passed to
                    // the helper.
                    icon.SetColorFilter(UXSupport.GetColorResource(Android.App.Application.Context, item.Color, Resource.Color.colorPrimary));
                }
            }

            public class UITitleViewHolder : RecyclerView.ViewHolder, IUpdatableViewHolder
            {
                private readonly TextView title;
                private ImageView icon;

                public UITitleViewHolder(View itemView) : base(itemView)
                {
                    this.title = itemView.FindViewById<TextView>(Resource.Id.title);
                    this.icon = itemView.FindViewById<ImageView>(Resource.Id.icon);
                }

                public void Update(RoomRemoteItem item)
                {
                    // UITitle is passed both as the string name to look up and as the fallback
                    // text, so one field serves the localizable headers and the room names.
                    title.Text = UXSupport.GetStringResource(this.ItemView.Context, item.UITitle, item.UITitle);
                    // Without a colour the icon tint is left as it was.
                    if (item.Color != null)
                    {
                        icon.SetColorFilter(UXSupport.GetColorResource(Android.App.Application.Context, item.Color, Resource.Color.colorPrimary));
                    }
                }
            }

        }
    }
}
