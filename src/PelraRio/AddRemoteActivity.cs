/*
 * Lists the remotes that are not yet linked to the room named in the intent, and links a remote to
 * that room when the user taps it. SetupUI passes Remotes to the adapter, so SetupData must have
 * created it first. Each OnResume reloads the unmatched remotes for the room handle and then
 * redraws the empty-state panel. The adapter shares the same view model and redraws its rows when
 * ModelChanged fires, so the activity itself only switches the empty state on or off.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;
using Extras = PelraRio.Constants;

namespace PelraRio
{
    [Activity(Label="AddDeviceActivity")]
    public class AddRemoteActivity : BaseActivity
    {
        RecyclerView list;
        LinearLayoutManager listManager;
        UIRemoteAdapter listAdapter;
        /// <summary>
        /// Shared with UIRemoteAdapter, which reads Items from it and listens to its ModelChanged
        /// event.
        /// </summary>
        public RemotesViewModel Remotes{get;private set;}

        protected override int LayoutResource
        {
            get
            {
                return Resource.Layout.add_plant_device_activity;
            }
        }

        protected override async void OnResume()
        {
            base.OnResume();
            // UpdateUI runs only after the load has finished, so the empty-state check sees the
            // new item count.
            await UpdateData();
            UpdateUI(true);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home is the toolbar arrow set in SetupUI, and tapping it closes the screen.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void SetupData()
        {
            Remotes = new RemotesViewModel();
        }

        protected override void SetupUI()
        {
            base.SetupUI();
            Toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_left);
            SetTitle(Resource.String.label_remote);

            listManager = new LinearLayoutManager(this);
            listAdapter = new UIRemoteAdapter(this, Remotes);
            listAdapter.ItemClick += (sender, e) => {
                ExecuteMenuAction(e.Item);
            };

            list = FindViewById<RecyclerView>(Resource.Id.list);
            list.HasFixedSize = false;
            list.SetLayoutManager(listManager);
            list.SetAdapter(listAdapter);

            // The empty-state wrapper's title is set once here, while UpdateUI fills its other
            // parts on every refresh.
            FindViewById(Resource.Id.no_items_wrapper).FindViewById<TextView>(Resource.Id.title).SetText(Resource.String.no_remotes_button);
        }

        /// <summary>
        /// isCreate is ignored. The room handle is read from the intent on each call and is null if
        /// the extra is missing.
        /// </summary>
        protected override async System.Threading.Tasks.Task UpdateData(bool isCreate = false)
        {
            var roomHandle = Intent.GetStringExtra(Extras.RoomHandle);
            await Remotes.LoadUnmatchedRemotesCommand.Execute(roomHandle);
        }

        protected override void UpdateUI(bool isResume)
        {
            base.UpdateUI(isResume);

            // Only an empty list shows the no-remotes panel; any item hides it.
            if (Remotes.Items.Count == 0)
            {
                SetEmptyStateTitle(Resource.String.no_remotes_title);
                SetEmptyStateText(Resource.String.no_remotes_message);
                SetEmptyStateIcon(Resource.Drawable.ic_remote);
                SetEmptyStateVisibility(true);
            }
            else
            {
                SetEmptyStateVisibility(false);
            }
        }

        /// <summary>
        /// Builds the link from the tapped remote's handle and the intent's room handle, and
        /// inserts it through the view model. It then loads the active plant and sends it to the
        /// API as a plant update. UpdateUI(false) refreshes only the empty state; the rows follow
        /// ModelChanged.
        /// </summary>
        public async void ExecuteMenuAction(IUIRemote menuItem)
        {
            var roomRemote = new RoomRemote
            {
                RemoteHandle = menuItem.Remote.Handle, 
                RoomHandle = Intent.GetStringExtra(Extras.RoomHandle),
            };
            await Remotes.InsertRemoteInRoomCommand.Execute(roomRemote);

            var plant = await App.PlantStore.GetActivePlant();
            await App.Api.UpdatePlant(PlantUpdateInfo.CreateForYesly(plant, null));

            UpdateUI(false);
        }

        public class UIRemoteAdapter : BaseRecycleViewAdapter<IUIRemote>
        {
            private readonly Activity activity;
            private readonly RemotesViewModel viewModel;

            public UIRemoteAdapter(Activity activity, RemotesViewModel viewModel)
            {
                this.activity = activity;
                this.viewModel = viewModel;

                // ModelChanged can be raised off the UI thread, so the redraw is posted to the UI
                // thread through the activity.
                this.viewModel.ModelChanged += (sender, args) =>
                {
                    this.activity?.RunOnUiThread(() => { NotifyDataSetChanged(); });
                };
            }

            public override int ItemCount
            {
                get
                {
                    // A null Items list counts as zero rows instead of throwing.
                    return viewModel.Items?.Count ?? 0;
                }
            }

            public override IUIRemote GetItem(int position)
            {
                // Out-of-range positions, including -1, return null instead of throwing.
                if (position < 0 || position >= viewModel.Items.Count)
                {
                    return null;
                }
                return viewModel.Items[position];
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // OnClick is passed to the holder as a position callback, so clicks reach
                // ItemClick and then ExecuteMenuAction.
                return new UIRemoteViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_item_remote, parent, false), OnClick);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // The RecyclerView binds only positions below ItemCount, so this index needs no
                // bounds check.
                var item = viewModel.Items[position];
                if (holder is UIRemoteViewHolder remoteHolder)
                {
                    remoteHolder.Update(item);
                }
            }

            public class UIRemoteViewHolder : RecyclerView.ViewHolder, IUpdatableViewHolder
            {
                private ImageView icon;
                private TextView title;

                public UIRemoteViewHolder(View itemView, Action<int> onClick)
                    : base(itemView)
                {
                    itemView.Clickable = true;
                    // AdapterPosition is -1 while the row is being removed or the data has changed
                    // but is not yet laid out, and the guard keeps that stale index from being
                    // reported.
                    itemView.Click += (sender, e) => { if (AdapterPosition >= 0) { onClick(AdapterPosition); } };

                    this.icon = itemView.FindViewById<ImageView>(Resource.Id.icon);
                    this.title = itemView.FindViewById<TextView>(Resource.Id.title);
                }

                public void Update(IUIRemote item)
                {
                    // Two-channel remotes that are not shutters show both names, so channels
                    // "Lamp" and "Fan" give "Lamp / Fan". Shutters and one-channel remotes show
                    // only UITitle1.
                    title.Text = item.UIChannelsCount == 2 && !item.IsShutter(0)
                        ? item.UITitle1 + " / " + item?.UITitle2
                        : item.UITitle1;
                    // A shutter gets the shutter icon. Otherwise the drawable named UIIcon1 plus
                    // "_small" is used, so "light" becomes "light_small". With no icon the image
                    // is cleared, so a recycled row does not keep the previous remote's picture.
                    if (item.IsShutter(0))
                    {
                        icon.SetImageResource(Resource.Drawable.ic_shutter);
                    }
                    else if (item.UIIcon1 != null)
                    {
                        icon.SetImageResource(UXSupport.GetDrawableResourceId(Android.App.Application.Context, item.UIIcon1 + "_small"));
                    }
                    else
                    {
                        icon.SetImageDrawable(null);
                    }
                    // The black tint is applied in every case, whichever icon was chosen.
                    icon.SetColorFilter(UXSupport.GetColorResource(Android.App.Application.Context, Resource.Color.black));
                }
            }
        }
    }
}
