/*
 * Lists the remotes in one room and leads either to a remote's settings or to adding a remote. The
 * room handle comes from the launching Intent. Each OnResume loads the room with its remotes, then
 * the room's plant, then attaches the adapter, and only afterwards builds the header and empty
 * state. The plant is loaded only for its edit permission, which picks the empty-state wording.
 * UIDeviceAdapter reads Remotes and UIRoom straight from the view model and tints rows with the
 * room's colour.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio
{
    [Activity(Label = "RoomDetailsActivity")]
    public class RoomDetailsActivity : BaseActivity
    {
        RecyclerView list;
        LinearLayoutManager listManager;
        UIDeviceAdapter listAdapter;
        FloatingActionButton fab;

        string roomHandle;

        public RoomDetailsViewModel Model { get; private set; }
        /// <summary>
        /// Plant that owns this room, set in UpdateData from the room's PlantHandle and read by
        /// UpdateUI for UserCanEdit.
        /// </summary>
        public Plant Plant;

        protected override int LayoutResource => Resource.Layout.activity_list_detail;

        protected override async void OnResume()
        {
            base.OnResume();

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
            roomHandle = this.Intent.GetStringExtra(Constants.RoomHandle);
            Model = new RoomDetailsViewModel();
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            Toolbar.SetNavigationIcon(Resource.Drawable.action_back);

            listManager = new LinearLayoutManager(this);
            // Model from SetupData must exist here, since the adapter subscribes to its
            // ModelChanged event.
            listAdapter = new UIDeviceAdapter(this, Model);
            listAdapter.ItemClick += (object sender, RecyclerClickEventArgs<IUIRemote> e) =>
            {
                ExecuteMenuAction(e.Item);
            };

            list = FindViewById<RecyclerView>(Resource.Id.list);
            list.HasFixedSize = false;
            // No adapter is set here; UpdateData attaches it after loading.
            list.SetLayoutManager(listManager);

            fab = FindViewById<FloatingActionButton>(Resource.Id.fabButton);
            fab.Click += (sender, e) =>
            {
                FabAction();
            };
        }

        protected override async Task UpdateData(bool isCreate = false)
        {
            // Room and remotes come first, because the plant to load is found through the loaded
            // room's PlantHandle.
            await this.Model.LoadRoomAndRemotesCommand.Execute(roomHandle);

            var plantVM = new PlantViewModel();
            await plantVM.LoadPlantCommand.Execute(this.Model.UIRoom.Room.PlantHandle);
            this.Plant = plantVM.Item.Plant;

            // Attaching the adapter after loading means the list first asks for ItemCount once
            // Remotes is filled; setting it again on each resume makes the list rebind all rows.
            list.SetAdapter(listAdapter);
        }

        protected override void UpdateUI(bool isResume)
        {
            base.UpdateUI(isResume);

            // An empty room shows the empty state, worded by whether the user may edit the plant;
            // otherwise the empty state is hidden.
            if (Model.Remotes.Count == 0)
            {
                SetEmptyStateTitle(Resource.String.empty_state_room_details_title);
                if (Plant.UserCanEdit)
                {
                    SetEmptyStateText(Resource.String.empty_state_room_details);
                }
                else
                {
                    SetEmptyStateText(Resource.String.empty_state_room_details_no_edit);
                }

                SetEmptyStateVisibility(true);
                SetEmptyStateIcon(Resource.Drawable.ImageBlankRooms);
            }
            else
            {
                SetEmptyStateVisibility(false);
            }

            SetTitle(Model.UIRoom.UITitle);
            SetHeaderImage(Resource.Drawable.ImageRoom);
            SetHeaderText1(Resource.String.header_details_room);

            // Device and scenario counts are formatted separately and joined with ", " into the
            // second header line.
            string devices = UXSupport.GetFormattedText(this, Resource.String.header_devices_count, Model.UIRoom.DevicesCount);
            string scenarios = UXSupport.GetFormattedText(this, Resource.String.header_scenarios_count, Model.UIRoom.ScenariosCount);
            SetHeaderText2(devices + ", " + scenarios);
        }

        #region private functions

        public void ExecuteMenuAction(IUIRemote menuItem)
        {
            // Passes both the current room handle and the tapped remote's handle to the settings
            // screen.
            Intent intent = new Intent(this, typeof(RemoteSettingsActivity));
            intent.PutExtra(Constants.RoomHandle, this.roomHandle);
            intent.PutExtra(Constants.RemoteHandle, menuItem.Remote.Handle);

            StartActivity(intent);
        }

        public void FabAction()
        {
            Intent intent = new Intent(this.Application, typeof(AddRemoteActivity));
            // The room handle is read again from the Intent; it is the same extra that SetupData
            // stored in roomHandle.
            intent.PutExtra(Constants.RoomHandle, this.Intent.GetStringExtra(Constants.RoomHandle));
            StartActivity(intent);
        }

        #endregion

        #region Adapters
        public class UIDeviceAdapter : BaseRecycleViewAdapter<IUIRemote>
        {
            readonly Activity activity;
            readonly RoomDetailsViewModel viewModel;

            public UIDeviceAdapter(Activity activity, RoomDetailsViewModel viewModel)
            {
                this.activity = activity;
                this.viewModel = viewModel;

                // Any model change redraws the whole list on the UI thread; with no activity the
                // event is ignored.
                this.viewModel.ModelChanged += (sender, args) =>
                {
                    if (activity == null)
                        return;

                    activity.RunOnUiThread(() =>
                    {
                        NotifyDataSetChanged();
                    });
                };
            }

            /// <summary>
            /// Unlike GetItem this makes no checks, so Remotes has to exist whenever the list asks
            /// for the count.
            /// </summary>
            public override int ItemCount => viewModel.Remotes.Count;

            public override IUIRemote GetItem(int position)
            {
                // Positions outside Remotes yield null rather than an exception.
                if (position < 0 || position >= viewModel.Remotes.Count)
                {
                    return null;
                }

                return viewModel.Remotes[position];
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                return new UIDeviceViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.recyclerview_item_simplelist, parent, false), OnClick);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {

                // Only UIDeviceViewHolder rows are filled, and the room colour is applied after
                // Update so rows share it when UIRoom is set. When UIRoom is null the tint is not
                // touched, so a recycled row keeps the colour from its previous binding.
                if (holder is UIDeviceViewHolder viewHolder)
                {
                    viewHolder.Update(GetItem(position));
                    if (viewModel.UIRoom != null)
                    {
                        viewHolder.setIconColor(viewModel.UIRoom.UIColor);
                    }
                }
            }

            public class UIDeviceViewHolder : RecyclerView.ViewHolder, IUpdatableViewHolder
            {
                ImageView icon;
                TextView title;

                public UIDeviceViewHolder(View itemView, Action<int> onClick) : base(itemView)
                {
                    itemView.Clickable = true;
                    // AdapterPosition is negative while the row has no valid position, so such
                    // taps are ignored.
                    itemView.Click += (sender, e) =>
                    {
                        if (AdapterPosition >= 0)
                        {
                            onClick(AdapterPosition);
                        }
                    };

                    icon = itemView.FindViewById<ImageView>(Resource.Id.list_item_icon);
                    title = itemView.FindViewById<TextView>(Resource.Id.list_item_title);
                }

                public void Update(IUIRemote item)
                {
                    // Two-channel remotes show both names, so "Lamp" and "Fan" give "Lamp / Fan";
                    // shutters show only the first name even with two channels.
                    if (item.UIChannelsCount == 2 && !item.IsShutter())
                    {
                        title.Text = item.UITitle1 + " / " + item?.UITitle2;
                    }
                    else
                    {
                        title.Text = item.UITitle1;
                    }

                    // Shutters use one fixed drawable; other remotes use their first icon name
                    // plus _small.
                    if (item.IsShutter())
                    {
                        icon.SetImageResource(UXSupport.GetDrawableResourceId(Application.Context, "device_roller_shutter_small"));
                    }
                    else
                    {
                        icon.SetImageResource(UXSupport.GetDrawableResourceId(Application.Context, item.UIIcon1 + "_small"));
                    }
                }

                /// <summary>
                /// Tints the row icon with the named colour; tint_color_light is also passed to the
                /// lookup.
                /// </summary>
                public void setIconColor(string color)
                {
                    icon.SetColorFilter(UXSupport.GetColorResource(Application.Context, color, Resource.Color.tint_color_light));
                }
            }

        }
    }
    #endregion
}
