/*
 * Shows one plant's rooms as a list, with a header and an empty state built from the plant's data.
 * The plant handle arrives in the launching Intent and is read once in SetupData. From there it
 * feeds both view models and is passed on to the room settings and new-room screens. Every
 * OnResume reloads the plant and then its rooms before redrawing the header, so changes made on
 * those screens appear on return. UIRoomAdapter reads the rooms view model directly and refreshes
 * itself on ModelChanged, while UIRoomViewHolder fills one row and reports taps back through the
 * adapter.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait)]
    public class PlantDetailsActivity : BaseActivity
    {
        RecyclerView list;
        LinearLayoutManager listManager;
        UIRoomAdapter listAdapter;
        /// <summary>
        /// Rooms view model bound to the plant handle when it is constructed; the adapter reads its
        /// Items list directly.
        /// </summary>
        public RoomsViewModel Rooms { get; private set; }
        /// <summary>
        /// Plant handle from the launching Intent, passed on unchanged to every screen this one
        /// starts.
        /// </summary>
        public string plantHandle;

        FloatingActionButton fab;

        public PlantViewModel Plant { get; private set; }

        protected override int LayoutResource => Resource.Layout.activity_list_detail;

        /// <summary>
        /// async void so the lifecycle callback can await loading; the plant and its rooms finish
        /// loading before UpdateUI reads Plant.Item.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();

            await UpdateData();
            UpdateUI(true);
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
            // Read before the view models are built, since RoomsViewModel takes the handle in its
            // constructor.
            plantHandle = this.Intent.GetStringExtra(Constants.PlantHandle);
            Rooms = new RoomsViewModel(plantHandle);
            Plant = new PlantViewModel();
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            Toolbar.SetNavigationIcon(Resource.Drawable.action_back);
            SetTitle(Resource.String.app_room_overview_title);
            listManager = new LinearLayoutManager(this);
            // Rooms from SetupData must already exist here, because the adapter subscribes to its
            // ModelChanged event in its constructor.
            listAdapter = new UIRoomAdapter(this, Rooms);
            listAdapter.ItemClick += (object sender, RecyclerClickEventArgs<IUIListItem> e) =>
            {
                ExecuteMenuAction(e.Item);
            };

            list = FindViewById<RecyclerView>(Resource.Id.list);
            list.HasFixedSize = false;
            list.SetLayoutManager(listManager);
            list.SetAdapter(listAdapter);

            fab = FindViewById<FloatingActionButton>(Resource.Id.fabButton);
            fab.Click += (sender, e) => 
            {
                FabAction();
            };
        }

        protected override async System.Threading.Tasks.Task UpdateData(bool isCreate = false)
        {
            // Plant first, rooms second; no handle is passed to LoadRoomsCommand, because Rooms
            // already holds it from its constructor.
            await this.Plant.LoadPlantCommand.Execute(plantHandle);
            await this.Rooms.LoadRoomsCommand.Execute(false);
        }

        protected override void UpdateUI(bool isResume)
        {
            // Nothing is drawn until the plant has loaded; with a null Item this method leaves the
            // header and empty state as they were.
            if (Plant.Item != null)
            {
                // A plant with zero rooms shows the empty state, and its text depends on whether
                // the user may edit the plant, so a read-only user gets the no_edit wording.
                if (Plant.Item.RoomCount == 0)
                {
                    SetEmptyStateTitle(Resource.String.empty_state_room_overview_title);
                    if(Plant.Item.Plant.UserCanEdit)
                    {
                        SetEmptyStateText(Resource.String.empty_state_room_overview);
                    }
                    else
                    {
                        SetEmptyStateText(Resource.String.empty_state_room_overview_no_edit);
                    }

                    SetEmptyStateVisibility(true);
                    SetEmptyStateIcon(Resource.Drawable.ImageBlankRooms);
                }
                else
                {
                    SetEmptyStateVisibility(false);
                }

                SetTitle(Plant.Item.UITitle);
                SetHeaderImage(Resource.Drawable.ImageOverviewRooms);
                SetHeaderText1(Resource.String.app_room_overview_title);

                // RoomCount is given for both trailing arguments; for 3 rooms the number_of_rooms
                // resource is formatted with 3 and 3.
                string numberOfRooms = UXSupport.GetFormattedText(this, Resource.String.number_of_rooms, Plant.Item.RoomCount, Plant.Item.RoomCount);
                SetHeaderText2(numberOfRooms);
            }
        }

        public void ExecuteMenuAction(IUIListItem menuItem)
        {
            // Opens the settings for the tapped room, passing its Id as the room handle along with
            // the plant handle.
            Intent intent = new Intent(this.Application, typeof(RoomSettingsActivity));
            intent.PutExtra(Constants.RoomHandle, menuItem.Id);
            intent.PutExtra(Constants.PlantHandle, plantHandle);
            StartActivity(intent);
        }

        public void FabAction()
        {
            // The new-room screen gets only the plant handle; the list picks up the new room
            // through OnResume on return.
            Intent intent = new Intent(this.Application, typeof(RoomNewActivity));
            intent.PutExtra(Constants.PlantHandle, plantHandle);
            StartActivity(intent);
        }

        #region Adapters

        // UIRoom
        public class UIRoomAdapter : BaseRecycleViewAdapter<IUIListItem>
        {
            readonly Activity activity;
            readonly RoomsViewModel viewModel;

            /// <summary>
            /// Subscribes to the view model's ModelChanged for the adapter's whole life, and each
            /// change redraws the entire list rather than single rows.
            /// </summary>
            public UIRoomAdapter(Activity activity, RoomsViewModel viewModel)
            {
                this.activity = activity;
                this.viewModel = viewModel;

                this.viewModel.ModelChanged += (sender, args) =>
                {
                    if (activity == null)
                        return;

                    // RecyclerView may only be changed on the UI thread, so the refresh is posted
                    // there in case ModelChanged is raised from another thread.
                    activity.RunOnUiThread(() =>
                    {
                        NotifyDataSetChanged();
                    });
                };
            }

            /// <summary>
            /// Reports 0 rather than throwing while Items is still null before the first load.
            /// </summary>
            public override int ItemCount => viewModel.Items?.Count ?? 0;

            public override IUIListItem GetItem(int position)
            {
                if (position < 0 || position >= viewModel.Items.Count)
                {
                    return null;
                }

                return viewModel.Items[position];
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                return new UIRoomViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.recyclerview_item_simplelist, parent, false), OnClick);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var item = viewModel.Items[position];
                if (holder is IUpdatableViewHolder viewHolder)
                {
                    viewHolder.Update(item);
                }
            }
        }

        public class UIRoomViewHolder : RecyclerView.ViewHolder, BaseRecycleViewAdapter<IUIListItem>.IUpdatableViewHolder
        {
            ImageView action, icon;
            TextView title, text;

            /// <summary>
            /// Makes the whole row clickable and looks up its child views once, so Update only has
            /// to assign values.
            /// </summary>
            public UIRoomViewHolder(View itemView, Action<int> onClick) : base(itemView)
            {
                itemView.Clickable = true;
                itemView.Click += (sender, e) =>
                {
                    // AdapterPosition is negative (NO_POSITION) while the row is detached or its
                    // position is not yet known, so such taps are dropped.
                    if (AdapterPosition >= 0)
                    {
                        onClick(AdapterPosition);
                    }
                };

                icon = itemView.FindViewById<ImageView>(Resource.Id.list_item_icon);
                action = itemView.FindViewById<ImageView>(Resource.Id.list_item_action);
                title = itemView.FindViewById<TextView>(Resource.Id.list_item_title);
                text = itemView.FindViewById<TextView>(Resource.Id.list_item_action_text);
            }

            public void Update(IUIListItem item)
            {
                // Cast with as; DevicesCount comes from the UIRoom, while title, icon and colour
                // come through the list-item interface.
                UIRoom uiRoom = item as UIRoom;

                title.Text = item.UITitle;
                text.Text = UXSupport.GetFormattedText(Application.Context, Resource.String.number_of_devices, uiRoom.DevicesCount, uiRoom.DevicesCount);
                // The drawable is looked up by name with a _small suffix, so an icon named
                // "kitchen" resolves to the drawable "kitchen_small".
                icon.SetImageResource(UXSupport.GetDrawableResourceId(Application.Context, item.UIIcon + "_small"));
                icon.SetColorFilter(UXSupport.GetColorResource(Application.Context, item.UIColor, Resource.Color.tint_color_light));
                UXSupport.SetVisible(icon, true, ViewStates.Gone);
            }
        }
        // End UIRoom

        #endregion

    }
}
