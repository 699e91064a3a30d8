/*
 * Shows a four-column grid of colors for a room, highlights the room's current color, and saves
 * the color the user taps. Two intent extras identify the room and its plant. The room handle
 * drives loading, while the plant handle keys the update payload and fetches the plant for
 * App.Api.UpdatePlant. Each resume loads the room and then marks its color active. A tap marks the
 * item active, stores its color, runs the room update command, reads the plant from
 * App.PlantStore, sends it to the API and closes the screen.
 */
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;
using PelraRio.ViewModel;
using System;

namespace PelraRio
{
    [Activity(Label = "RoomEditColorActivity")]
    public class RoomEditColorActivity : BaseActivity
    {
        /// <summary>
        /// Read from the Constants.RoomHandle extra; it selects the room that UpdateData loads.
        /// </summary>
        private string roomHandle;
        /// <summary>
        /// Read from the Constants.PlantHandle extra; it builds the payload and fetches the plant
        /// at save time.
        /// </summary>
        private string plantHandle;
        private RecyclerView colorRecyclerView;
        private GridLayoutManager colorGridLayoutMng;
        private ColorGridAdapter colorGridAdapter;
        /// <summary>
        /// Carries both handles from SetupData onward; Color is filled in only when an item is
        /// tapped.
        /// </summary>
        private RoomUpdateData roomData;

        public RoomViewModel Room { get; private set; }

        public ColorViewModel ColorViewModel { get; private set; }

        #region Lifecycle

        /// <summary>
        /// Generic recycler-view layout; SetupUI looks up its RecyclerView by
        /// Resource.Id.RecyclerView.
        /// </summary>
        protected override int LayoutResource => Resource.Layout.FragmentRecyclerView;

        /// <summary>
        /// UpdateUI reads Room.Item, so it waits until LoadRoomData has completed.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            await UpdateData();
            UpdateUI();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The back arrow from SetupUI closes the screen without saving.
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
            ColorViewModel = new ColorViewModel();
            // The payload is constructed from the plant handle, and the room handle is set
            // alongside it in the initializer.
            roomData = new RoomUpdateData(this.plantHandle)
            {
                RoomHandle = this.roomHandle
            };
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            Toolbar.SetNavigationIcon(Resource.Drawable.ic_back);
            SetTitle(Resource.String.room_colors, true);

            // --- RecyclerView Setup ---
            this.colorGridLayoutMng = new GridLayoutManager(this, 4);
            // The adapter subscribes to ColorViewModel.ModelChanged in its constructor, so
            // ColorViewModel must be created first, which SetupData does.
            this.colorGridAdapter = new ColorGridAdapter(this, ColorViewModel);
            // Each tap passes the tapped UIColorItem to ExecuteColorSelectedAction.
            this.colorGridAdapter.ItemClick += (sender, e) =>
            {
                ExecuteColorSelectedAction(e.Item);
            };

            this.colorRecyclerView = FindViewById<RecyclerView>(Resource.Id.RecyclerView);
            this.colorRecyclerView.SetLayoutManager(this.colorGridLayoutMng);
            this.colorRecyclerView.SetAdapter(this.colorGridAdapter);
        }

        /// <summary>
        /// Only the room is loaded here; the plant is fetched later, at save time.
        /// </summary>
        protected override async System.Threading.Tasks.Task UpdateData(bool isCreate = false)
        {
            await Room.LoadRoomData.Execute(this.roomHandle);
        }

        protected override void UpdateUI(bool isResume = false)
        {
            base.UpdateUI(isResume);
            // Wraps the room's current color in an active UIColorItem so that its cell gets the
            // selected background.
            ColorViewModel.SetActive(new UIColorItem(Room.Item.UIColor, true));
        }
        #endregion

        #region Actions

        /// <summary>
        /// Takes the color straight from menuItem and not from the view model. The plant is fetched
        /// from App.PlantStore only after the room update has finished, then sent to the API, and
        /// Finish runs last.
        /// </summary>
        public async void ExecuteColorSelectedAction(UIColorItem menuItem)
        {
            ColorViewModel.SetActive(menuItem);
            roomData.Color = menuItem.Color;
            await Room.UpdateRoomData.Execute(roomData);
            Plant plant = await App.PlantStore.GetPlant(this.plantHandle);
            await App.Api.UpdatePlant(PlantUpdateInfo.CreateForYesly(plant, null));
            Finish();
        }
        #endregion

        #region Internal adapters
        /// <summary>
        /// Reads ColorViewModel.Items directly, so ItemCount, GetItem and binding all use the same
        /// list.
        /// </summary>
        private class ColorGridAdapter : BaseRecycleViewAdapter<UIColorItem>
        {
            // internals
            private readonly Activity activity;
            /// <summary>
            /// The same instance the activity marks active items on.
            /// </summary>
            private readonly ColorViewModel colorViewModel;

            // Construction
            public ColorGridAdapter(Activity activity, ColorViewModel colorViewModel)
            {
                this.activity = activity;
                this.colorViewModel = colorViewModel;
                this.colorViewModel.ModelChanged += (sender, args) =>
                {
                    // NotifyDataSetChanged must run on the UI thread, so it is posted there; the
                    // null-conditional skips it when no activity was given.
                    this.activity?.RunOnUiThread(() => NotifyDataSetChanged());
                };
            }

            // Adapter overrides
            public override UIColorItem GetItem(int position)
            {
                // Positions outside 0 to Count-1, such as -1, return null.
                if (position < 0 || position >= this.colorViewModel.Items.Count)
                {
                    return null;
                }
                return this.colorViewModel.Items[position];
            }

            public override int ItemCount => this.colorViewModel.Items.Count;

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var itemView = LayoutInflater.From(parent.Context).
                    Inflate(Resource.Layout.CircleRecyclerItem, parent, false);
                // Inflates the circle item layout and hands the base adapter's OnClick to the
                // holder.
                return new ColorViewHolder(itemView, OnClick);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // Unchecked index; RecyclerView binds only positions below ItemCount.
                var item = this.colorViewModel.Items[position];
                ((ColorViewHolder)holder).Update(item);
            }
        }

        // Internal color view items in the recyclerview
        private class ColorViewHolder : RecyclerView.ViewHolder
        {
            // Internals
            private ImageView color;
            /// <summary>
            /// Square cell whose background marks the selected color.
            /// </summary>
            private SquareConstraintLayout colorContainer;

            // Construction
            public ColorViewHolder(View itemView, Action<int> onClick)
                : base(itemView)
            {
                // Setup so that the item is clickable
                itemView.Click += (sender, e) =>
                {
                    // Clicks at AdapterPosition -1 (no current adapter position) are ignored.
                    if (AdapterPosition >= 0)
                    {
                        onClick(AdapterPosition);
                    }
                };

                // Get internals
                this.colorContainer = itemView.FindViewById<SquareConstraintLayout>(Resource.Id.colorContainer);
                this.color = itemView.FindViewById<ImageView>(Resource.Id.color);
            }

            public void Update(UIColorItem item)
            {
                // Looks up the color for item.Color and tints the image with it through a color
                // filter.
                this.color.SetColorFilter(UXSupport.GetColorResource(Application.Context, item.Color, Resource.Id.color));

                // Setup the active state of the color
                if (item.IsActive)
                {
                    // Both branches set a background, so a recycled cell never keeps a highlight
                    // from an earlier item.
                    this.colorContainer.SetBackgroundResource(Resource.Drawable.selectedback);
                }
                else
                {
                    this.colorContainer.SetBackgroundResource(Android.Resource.Color.Transparent);
                }
            }
        }
        #endregion
    }
}
