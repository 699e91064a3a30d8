/*
 * Shows a four-column grid of room icons, highlights the room's current icon, and saves the icon
 * the user taps. A room handle and a plant handle arrive as intent extras. The room handle is used
 * to load the room, and the plant handle is used to build the update payload and to fetch the
 * plant sent to App.Api.UpdatePlant. Each resume loads the room and then marks its icon active. A
 * tap marks the item active, stores its icon, runs the room update command, reads the plant from
 * App.PlantStore, sends it to the API and closes the screen.
 */
using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;
using PelraRio.ViewModel;
using System;

namespace PelraRio
{
    [Activity(Label = "RoomEditIconActivity")]
    public class RoomEditIconActivity : BaseActivity
    {
        /// <summary>
        /// From the Constants.RoomHandle extra; UpdateData loads the room it names.
        /// </summary>
        private string roomHandle;
        /// <summary>
        /// From the Constants.PlantHandle extra; it builds the payload and fetches the plant when
        /// an icon is saved.
        /// </summary>
        private string plantHandle;
        private RecyclerView iconRecyclerView;
        private GridLayoutManager iconGridLayoutMng;
        private IconGridAdapter iconGridAdapter;
        /// <summary>
        /// Carries both handles; Icon is set only when an item is tapped.
        /// </summary>
        private RoomUpdateData roomData;

        public RoomViewModel Room { get; private set; }

        public IconViewModel IconViewModel { get; private set; }

        #region Lifecycle

        /// <summary>
        /// Generic recycler-view layout, whose RecyclerView SetupUI finds by
        /// Resource.Id.RecyclerView.
        /// </summary>
        protected override int LayoutResource => Resource.Layout.FragmentRecyclerView;

        /// <summary>
        /// UpdateUI reads Room.Item, so it runs only after LoadRoomData has completed.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            await UpdateData();
            UpdateUI();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The back arrow closes the screen and leaves the room unchanged.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        #endregion

        #region Initial Data & UI

        protected override void SetupData()
        {
            this.roomHandle = Intent.GetStringExtra(Constants.RoomHandle);
            this.plantHandle = Intent.GetStringExtra(Constants.PlantHandle);
            Room = new RoomViewModel();
            // Constructed with "room"; the plant icon screen passes "plant".
            IconViewModel = new IconViewModel("room");
            roomData = new RoomUpdateData(this.plantHandle);
            // RoomHandle is set after construction, while the plant handle goes through the
            // constructor.
            roomData.RoomHandle = this.roomHandle;
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            Toolbar.SetNavigationIcon(Resource.Drawable.ic_back);
            SetTitle(Resource.String.CapPickRoomIcon, true);

            // --- RecyclerView Setup ---
            this.iconGridLayoutMng = new GridLayoutManager(this, 4);
            // The adapter subscribes to IconViewModel.ModelChanged in its constructor, so
            // SetupData must have created IconViewModel first.
            this.iconGridAdapter = new IconGridAdapter(this, IconViewModel);
            // Each tap passes the tapped UIIconItem to ExecuteIconSelectedAction.
            this.iconGridAdapter.ItemClick += (sender, e) =>
            {
                this.ExecuteIconSelectedAction(e.Item);
            };

            this.iconRecyclerView = FindViewById<RecyclerView>(Resource.Id.RecyclerView);
            this.iconRecyclerView.SetLayoutManager(this.iconGridLayoutMng);
            this.iconRecyclerView.SetAdapter(this.iconGridAdapter);
        }

        /// <summary>
        /// Loads only the room; the plant is fetched later, at save time.
        /// </summary>
        protected override async System.Threading.Tasks.Task UpdateData(bool isCreate = false)
        {
            await Room.LoadRoomData.Execute(this.roomHandle);
        }

        protected override void UpdateUI(bool isResume = false)
        {
            base.UpdateUI(isResume);

            // Wraps the room's current icon in an active UIIconItem so that its cell is drawn as
            // selected.
            IconViewModel.SetActive(new UIIconItem(Room.Item.UIIcon, true));
        }
        #endregion

        #region Actions

        /// <summary>
        /// Copies the icon from menuItem itself. The room update is awaited before the plant is
        /// read from App.PlantStore and sent to the API, and Finish runs only after all three
        /// awaits have completed.
        /// </summary>
        public async void ExecuteIconSelectedAction(UIIconItem menuItem)
        {
            IconViewModel.SetActive(menuItem);
            roomData.Icon = menuItem.Icon;
            await Room.UpdateRoomData.Execute(this.roomData);
            Plant plant = await App.PlantStore.GetPlant(this.plantHandle);
            await App.Api.UpdatePlant(PlantUpdateInfo.CreateForYesly(plant, null));
            Finish();
        }
        #endregion

        #region Internal adapters
        /// <summary>
        /// Reads IconViewModel.Items directly and keeps no copy of the list.
        /// </summary>
        private class IconGridAdapter : BaseRecycleViewAdapter<UIIconItem>
        {
            // internals
            private readonly Activity activity;
            /// <summary>
            /// The same view model the activity changes when an icon is tapped.
            /// </summary>
            private IconViewModel iconViewModel;

            // Construction
            public IconGridAdapter(Activity activity, IconViewModel iconViewModel)
            {
                this.activity = activity;
                this.iconViewModel = iconViewModel;
                this.iconViewModel.ModelChanged += (sender, args) =>
                {
                    // NotifyDataSetChanged must run on the UI thread, so it is posted there; it is
                    // skipped if no activity was given.
                    this.activity?.RunOnUiThread(() => NotifyDataSetChanged());
                };
            }

            // Adapter overrides
            public override UIIconItem GetItem(int position)
            {
                // Positions below 0 or at or past Count, e.g. -1, return null instead of throwing.
                if (position < 0 || position >= this.iconViewModel.Items.Count)
                {
                    return null;
                }
                return this.iconViewModel.Items[position];
            }

            /// <summary>
            /// Counts the same list that GetItem and OnBindViewHolder index.
            /// </summary>
            public override int ItemCount => this.iconViewModel.Items.Count;

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var itemView = LayoutInflater.From(parent.Context).
                    Inflate(Resource.Layout.HomeIconItem, parent, false);
                // Hands the base adapter's OnClick to the holder so that a click reports its
                // position.
                return new IconViewHolder(itemView, OnClick);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // No bounds check here; RecyclerView binds only positions below ItemCount.
                var item = this.iconViewModel.Items[position];
                ((IconViewHolder)holder).Update(item);
            }
        }

        /// <summary>
        /// Holds one grid cell and calls back with its position when the cell is clicked.
        /// </summary>
        private class IconViewHolder : RecyclerView.ViewHolder
        {
            // Internals
            private ImageView icon;
            /// <summary>
            /// Square cell whose background shows the selection.
            /// </summary>
            private SquareConstraintLayout iconContainer;

            // Construction
            public IconViewHolder(View itemView, Action<int> onClick)
                : base(itemView)
            {
                // Setup so that the item is clickable
                itemView.Click += (sender, e) =>
                {
                    // A position of -1 means the holder has no current adapter position, and such
                    // clicks are dropped.
                    if (AdapterPosition >= 0)
                    {
                        onClick(AdapterPosition);
                    }
                };

                // Get internals
                this.iconContainer = itemView.FindViewById<SquareConstraintLayout>(Resource.Id.iconContainer);
                this.icon = itemView.FindViewById<ImageView>(Resource.Id.icon);
            }

            /// <summary>
            /// Looks up the drawable by name with "_medium" appended, e.g. an Icon of "sofa"
            /// resolves "sofa_medium".
            /// </summary>
            public void Update(UIIconItem item)
            {
                // Setup the icons picture
                this.icon.SetImageResource(UXSupport.GetDrawableResourceId(Application.Context, item.Icon + "_medium"));

                // Setup the active state of the icon
                if (item.IsActive)
                {
                    // Both branches set a background, because recycled holders could otherwise
                    // keep an earlier highlight.
                    this.iconContainer.SetBackgroundResource(Resource.Drawable.selectedback);
                }
                else
                {
                    this.iconContainer.SetBackgroundResource(Android.Resource.Color.Transparent);
                }
            }
        }
        #endregion
    }
}
