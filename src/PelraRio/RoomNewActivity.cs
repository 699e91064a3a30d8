/*
 * Creates a room in a plant: the user types a name, picks an icon and a color from two four-column
 * grids, then saves from the toolbar. The room and plant handles come from the intent, and every
 * resume reloads the room data and the plant. Defaults for name, color and icon are applied only
 * while no color is active. A grid tap only marks an item active in its view model, whose change
 * event redraws that grid. The save action gathers the name and both active items into one update,
 * saves it, uploads the plant and closes the screen.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;
using PelraRio.ViewModel;

using GarlaVia.Model;

namespace PelraRio
{
    [Activity(Label = "RoomNewActivity")]
    public class RoomNewActivity : BaseActivity
    {
        private string roomHandle;
        private string plantHandle;
        private string plantName;

        public RoomViewModel Room { get; private set; }
        public ColorViewModel ColorViewModel { get; private set; }
        public IconViewModel IconViewModel { get; private set; }

        private RecyclerView colorRecyclerView;
        private RecyclerView iconRecyclerView;

        private GridLayoutManager colorGridLayoutMng;
        private GridLayoutManager iconGridLayoutMng;

        private IconGridAdapter iconGridAdapter;
        private ColorGridAdapter colorGridAdapter;

        private TextInputLayout roomName;


        /// <summary>
        /// Fetched on each data update and reused by the save action for the plant upload.
        /// </summary>
        private Plant plant;

        protected override int LayoutResource => Resource.Layout.RoomEditIconActivity;

        protected override async void OnResume()
        {
            base.OnResume();

            // Awaits the room and plant loads, so UpdateUI and later saves see current data.
            await UpdateData();
            UpdateUI();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void SetupData()
        {
            roomHandle = Intent.GetStringExtra(Constants.RoomHandle);
            plantHandle = Intent.GetStringExtra(Constants.PlantHandle);
            Room = new RoomViewModel();
            ColorViewModel = new ColorViewModel();
            IconViewModel = new IconViewModel("room");
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            Toolbar.SetNavigationIcon(Resource.Mipmap.ic_back);
            SetTitle(Resource.String.EditIconTitle, true);

            // Edit texts
            roomName = FindViewById<TextInputLayout>(Resource.Id.roomName);

            // The three section headers share one label id, so each label is found inside its own
            // container before its text is set.
            FindViewById<LinearLayout>(Resource.Id.edit_name).FindViewById<TextView>(Resource.Id.Text).SetText(Resource.String.EditRoomTitleTitle);
            FindViewById<LinearLayout>(Resource.Id.edit_icon).FindViewById<TextView>(Resource.Id.Text).SetText(Resource.String.EditRoomIconTitle);
            FindViewById<LinearLayout>(Resource.Id.edit_color).FindViewById<TextView>(Resource.Id.Text).SetText(Resource.String.EditRoomColorTitle);

            // This replaces the back icon set above, so the toolbar ends up with the clear icon.
            Toolbar.SetNavigationIcon(Resource.Drawable.ic_clear_black_24dp);
            SetToolbarActionSettings(Resource.Mipmap.ic_toolbar_save, ToolbarSaveAction);

            // Each grid needs its own layout manager, because one layout manager cannot be
            // attached to two RecyclerViews.
            colorGridLayoutMng = new GridLayoutManager(this, 4);
            iconGridLayoutMng = new GridLayoutManager(this, 4);

            iconGridAdapter = new IconGridAdapter(this, IconViewModel);
            colorGridAdapter = new ColorGridAdapter(this, ColorViewModel);

            // Taps only mark items active; nothing is stored until the toolbar save.
            iconGridAdapter.ItemClick += (sender, e) => ExecuteIconSelectedAction(e.Item);
            colorGridAdapter.ItemClick += (sender, e) => ExecuteColorSelectedAction(e.Item);   

            colorRecyclerView = FindViewById<RecyclerView>(Resource.Id.colorRecyclerView);
            iconRecyclerView = FindViewById<RecyclerView>(Resource.Id.imageRecyclerView);

            colorRecyclerView.SetLayoutManager(colorGridLayoutMng);
            iconRecyclerView.SetLayoutManager(iconGridLayoutMng);

            colorRecyclerView.SetAdapter(colorGridAdapter);
            iconRecyclerView.SetAdapter(iconGridAdapter);
        }

        protected override async Task UpdateData(bool isCreate = false)
        {
            await Room.LoadRoomData.Execute(roomHandle);

            // The plant is fetched after the room data and replaces any plant kept from an earlier
            // resume.
            plant = await App.PlantStore.GetPlant(plantHandle);
            plantName = plant.Name;
        }

        protected override void UpdateUI(bool isResume = false)
        {
            base.UpdateUI(isResume);

            // Defaults on the first resume only: a later one keeps the user's choices
            if (ColorViewModel.GetActiveColor() == null)
            {
                // Name
                roomName.EditText.SetText(Resource.String.YourRoom, TextView.BufferType.Normal);
                // The cursor goes after the default name, so typing appends to it.
                roomName.EditText.SetSelection(roomName.EditText.Text.Length);

                // Setting a color is what makes the check above fail later, so "blue" and
                // "room_generic" become the starting picks only once.
                ColorViewModel.SetActive(new UIColorItem("blue", true));
                IconViewModel.SetActive(new UIIconItem("room_generic", true));
            }
        }

        public void ExecuteColorSelectedAction(UIColorItem menuItem)
        {
            // Selecting a color fires the model change that redraws the color grid with the new
            // highlight.
            ColorViewModel.SetActive(menuItem);
        }

        public void ExecuteIconSelectedAction(UIIconItem menuItem)
        {
            IconViewModel.SetActive(menuItem);
        }

        /// <summary>
        /// Reads the active icon and color without null checks, relying on the defaults set by the
        /// first UpdateUI. The screen closes only after the room save and the plant upload finish.
        /// </summary>
        public async void ToolbarSaveAction()
        {
            // The update carries the plant handle passed to its constructor, plus the room handle,
            // name, icon and color.
            RoomUpdateData roomUpdateData = new RoomUpdateData(plantHandle)
            {
                RoomHandle = roomHandle,
                Name = roomName.EditText.Text,
                Icon = IconViewModel.GetActiveIcon().Icon,
                Color = ColorViewModel.GetActiveColor().Color
            };

            await Room.UpdateRoomData.Execute(roomUpdateData);

            // Uploads the plant fetched for the intent's plant handle rather than looking up the
            // active plant.
            await App.Api.UpdatePlant(PlantUpdateInfo.CreateForYesly(plant));

            Finish();
        }

        /// <summary>
        /// Serves the icon view model's items to the icon grid and redraws the grid on the UI
        /// thread on every model change.
        /// </summary>
        private class IconGridAdapter : BaseRecycleViewAdapter<UIIconItem>
        {
            private readonly Activity activity;
            private IconViewModel iconViewModel;

            public IconGridAdapter(Activity activity, IconViewModel iconViewModel)
                : base()
            {
                this.activity = activity;
                this.iconViewModel = iconViewModel;
                this.iconViewModel.ModelChanged += (object sender, ModelChangedEventArgs args) =>
                {
                    if (null != this.activity)
                    {
                        this.activity.RunOnUiThread(() =>
                        {
                            NotifyDataSetChanged();
                        });
                    }
                };
            }

            public override UIIconItem GetItem(int position)
            {
                // Positions outside the list return null instead of throwing.
                if ( position < 0 || position >= iconViewModel.Items.Count )
                {
                    return null;
                }

                return iconViewModel.Items[position];
            }

            public override int ItemCount => iconViewModel.Items.Count;

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
                => new IconViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.EditIconItem, parent, false), OnClick);

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // Binding indexes the list directly and trusts the RecyclerView to pass a position
                // below ItemCount.
                var item = iconViewModel.Items[position];
                var itemHolder = (IconViewHolder)holder;
                itemHolder.Update(item);
            }
        }

        private class IconViewHolder : RecyclerView.ViewHolder
        {
            private ImageView icon;
            private SquareConstraintLayout iconContainer;

            public IconViewHolder(View itemView, Action<int> onClick) : base(itemView)
            {
                itemView.Click += (sender, e) =>
                {
                    // AdapterPosition is -1 while the holder is being removed or rebound, so those
                    // clicks are ignored.
                    if (AdapterPosition >= 0)
                    {
                        onClick(AdapterPosition);
                    }
                };

                iconContainer = itemView.FindViewById<SquareConstraintLayout>(Resource.Id.iconContainer);
                icon = itemView.FindViewById<ImageView>(Resource.Id.icon);
            }

            public void Update(UIIconItem item)
            {
                // The default icon "room_generic" resolves to the drawable named
                // "room_generic_medium".
                icon.SetImageResource(UXSupport.GetDrawableResourceId(
                    Application.Context,
                    item.Icon + "_medium"));

                if (item.IsActive)
                {
                    iconContainer.SetBackgroundResource(Resource.Drawable.rounded_shape);
                }
                else
                {
                    // Recycled holders reset their background so an earlier item's highlight does
                    // not carry over.
                    iconContainer.SetBackgroundResource(Android.Resource.Color.Transparent);
                }
            }
        }

        /// <summary>
        /// Same shape as the icon adapter, but built on the color view model and the color item
        /// layout.
        /// </summary>
        private class ColorGridAdapter : BaseRecycleViewAdapter<UIColorItem>
        {
            private readonly Activity activity;
            private ColorViewModel colorViewModel;

            public ColorGridAdapter(Activity activity, ColorViewModel colorViewModel)
                : base()
            {
                this.activity = activity;
                this.colorViewModel = colorViewModel;
                this.colorViewModel.ModelChanged += (object sender, ModelChangedEventArgs args) =>
                {
                    if (null != this.activity)
                    {
                        // RecyclerView adapters must be notified on the UI thread, hence the post.
                        this.activity.RunOnUiThread(() =>
                        {
                            NotifyDataSetChanged();
                        });
                    }
                };
            }

            public override UIColorItem GetItem(int position)
            {
                if ( position < 0 || position >= colorViewModel.Items.Count )
                {
                    // Positions outside the list return null.
                    return null;
                }

                return colorViewModel.Items[position];
            }

            public override int ItemCount => colorViewModel.Items.Count;

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
                => new ColorViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.EditColorItem, parent, false), OnClick);

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var item = colorViewModel.Items[position];
                var itemHolder = (ColorViewHolder)holder;
                itemHolder.Update(item);
            }
        }

        private class ColorViewHolder : RecyclerView.ViewHolder
        {
            private ImageView colorCircle;
            private SquareConstraintLayout colorContainer;

            /// <summary>
            /// The click callback is the base adapter's OnClick, passed in by OnCreateViewHolder.
            /// </summary>
            public ColorViewHolder(View itemView, Action<int> onClick) : base(itemView)
            {
                itemView.Click += (sender, e) =>
                {
                    // Clicks with no valid position (-1) are dropped.
                    if (AdapterPosition >= 0)
                    {
                        onClick(AdapterPosition);
                    }
                };

                colorContainer = itemView.FindViewById<SquareConstraintLayout>(Resource.Id.colorContainer);
                colorCircle = itemView.FindViewById<ImageView>(Resource.Id.circle);
            }

            public void Update(UIColorItem item)
            {
                // Tints the circle with the color resource found for the item's color name, such
                // as "blue" for the default.
                colorCircle.SetColorFilter(UXSupport.GetColorResource(
                    Application.Context,
                    item.Color,
                    Resource.Id.circle
                ));

                if (item.IsActive)
                {
                    colorContainer.SetBackgroundResource(Resource.Drawable.rounded_shape);
                }
                else
                {
                    // Inactive colors get a transparent background, so a recycled holder loses any
                    // earlier highlight.
                    colorContainer.SetBackgroundResource(Android.Resource.Color.Transparent);
                }
            }
        }
    }

}
