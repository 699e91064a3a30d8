/*
 * Lets the user change the icon of one channel of a remote, chosen by the handle and the
 * channel-two flag in the intent. SetupData builds the view models and a reusable update payload;
 * SetupUI relies on them and places the icon choices in a four-column grid. Each resume reloads
 * the remote, marks its current channel icon active and sets the title. A tap writes the chosen
 * icon into the payload, saves the remote, sends the active plant to the API and closes the
 * screen.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using GarlaVia;
using GarlaVia.Model;
using PelraRio.ViewModel;
using Android.Graphics;

namespace PelraRio
{
    [Activity(Label = "RemoteEditIconActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class RemoteEditIconActivity : BaseActivity
    {
        private string remoteHandle;
        private bool isChannel2;
        /// <summary>
        /// One payload, made in SetupData for this remote, is reused by every icon choice.
        /// </summary>
        private RemoteUpdateData remoteData;

        public RemoteViewModel Remote { get; private set; }
        public IconViewModel IconViewModel { get; private set; }
        
        private RecyclerView iconRecyclerView;
        
        private GridLayoutManager iconGridLayoutMng;
        
        private IconGridAdapter iconGridAdapter;
        
        protected override int LayoutResource => Resource.Layout.RemoteEditIconActivity;

        protected override async void OnResume()
        {
            base.OnResume();

            // The UI refreshes only after the reload completes, so UpdateUI reads the freshly
            // loaded Remote.Item.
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
            remoteHandle = Intent.GetStringExtra(Constants.RemoteHandle);
            // A missing flag means channel one.
            isChannel2 = Intent.GetBooleanExtra(Constants.RemoteChannel2, false);
  
            Remote = new RemoteViewModel();
            IconViewModel = new IconViewModel("device");
            remoteData = new RemoteUpdateData(remoteHandle);
        }

        protected override void SetupUI()
        {
            base.SetupUI();
            Toolbar.SetNavigationIcon(Resource.Mipmap.ic_back);

            iconGridLayoutMng = new GridLayoutManager(this, 4);

            iconGridAdapter = new IconGridAdapter(this, IconViewModel);

            // A grid tap hands the tapped icon item to ExecuteIconSelectedAction.
            iconGridAdapter.ItemClick += (sender, e) => ExecuteIconSelectedAction(e.Item);

            iconRecyclerView = FindViewById<RecyclerView>(Resource.Id.imageRecyclerView);

            iconRecyclerView.SetLayoutManager(iconGridLayoutMng);

            iconRecyclerView.SetAdapter(iconGridAdapter);
        }

        protected override async Task UpdateData(bool isCreate = false)
        {
            await Remote.Load.Execute(remoteHandle);
        }

        /// <summary>
        /// The title suffix names the channel: "2" for channel two, "1" for channel one of a
        /// two-channel remote, and empty for a remote with any other channel count.
        /// </summary>
        protected override void UpdateUI(bool isResume = false)
        {
            base.UpdateUI(isResume);

            if (isChannel2)
            {
                // Marking the current icon active makes the grid highlight it, through the view
                // model's change event.
                IconViewModel.SetActive(new UIIconItem(Remote.Item.UIIcon2, true));
                SetTitle(GetIconTitle("2"), true);
            }
            else
            {
                IconViewModel.SetActive(new UIIconItem(Remote.Item.UIIcon1, true));

                if (Remote.Item.UIChannelsCount == 2)
                {
                    SetTitle(GetIconTitle("1"), true);
                }
                else
                {
                    SetTitle(GetIconTitle(""), true);
                }
            }
        }

        /// <summary>
        /// This is called from a tap without being awaited. The remote save, the active plant fetch
        /// and the plant upload run in sequence, and the screen closes only after all three finish.
        /// </summary>
        public async void ExecuteIconSelectedAction(UIIconItem menuItem)
        {
            if (isChannel2)
            {
                // Only the edited channel's icon is written to the payload.
                remoteData.Icon2 = menuItem.Icon;
            }
            else
            {
                remoteData.Icon1 = menuItem.Icon;
            }

            await Remote.Update.Execute(remoteData);

            var activePlant = await App.PlantStore.GetActivePlant();
            await App.Api.UpdatePlant(PlantUpdateInfo.CreateForYesly(activePlant));

            Finish();
        }

        private string GetNameTitle(string param)
        {
            return UXSupport.GetFormattedText(this, Resource.String.SetRemoteChannelNameTitle, param);
        }

        private string GetIconTitle(string param)
        {
            return UXSupport.GetFormattedText(this, Resource.String.SetRemoteChannelIconTitle, param);
        }

        /// <summary>
        /// Feeds the icon view model's items to the grid and redraws the whole grid on every model
        /// change.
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
                        // The redraw is posted to the UI thread because RecyclerView adapters must
                        // be notified there.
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
                if (position < 0 || position >= iconViewModel.Items.Count)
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
                    // AdapterPosition is -1 while the holder is being removed or rebound, so
                    // clicks at that point are dropped.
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
                // The drawable is looked up by the icon value plus "_medium", so an icon stored as
                // x uses the drawable x_medium.
                icon.SetImageResource(UXSupport.GetDrawableResourceId(
                    Application.Context,
                    item.Icon + "_medium"));

                if (item.IsActive)
                {
                    iconContainer.SetBackgroundResource(Resource.Drawable.rounded_shape);
                }
                else
                {
                    // A recycled holder must reset its background, or it would keep the highlight
                    // of the item it showed before.
                    iconContainer.SetBackgroundResource(Android.Resource.Color.Transparent);
                }
            }
        }
    }

}
