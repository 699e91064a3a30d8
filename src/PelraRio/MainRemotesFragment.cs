/*
 * Shows a grid of rooms, virtual buttons and remotes taken from a MainViewModel, and turns taps on
 * them into calls on the hosting MainActivity. OnAttach gets the view model for the room handle in
 * the fragment arguments. OnCreateView builds a two-column RecyclerView whose span lookup and
 * adapter both read the view model's Items. OnResume and OnPause attach and detach the click
 * handlers. The adapter picks a view type per item, each holder fills its layout in Update, and
 * holders report taps as a position plus a channel index of 1 or 2.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using GarlaVia;
using ColorStateList = Android.Content.Res.ColorStateList;

namespace PelraRio
{
    public class MainRemotesFragment : BaseFragment
    {
        RecyclerView list;
        GridLayoutManager listManager;
        RemoteListAdapter listAdapter;

        /// <summary>
        /// Set in OnAttach and read by both the span lookup and the adapter; the adapter takes
        /// whatever value this holds when OnCreateView runs.
        /// </summary>
        MainViewModel viewModel;

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            // Only a MainActivity host is accepted, because both the view model factory and the
            // click targets are members of it.
            var mainActivity = context as MainActivity;
            if (mainActivity == null)
                throw new NotSupportedException("MainRemotesFragment should be attached to MainActivity");

            // Arguments may be null when the fragment was created without a bundle; the
            // null-conditional then gives null, and the else branch asks the factory with an empty
            // handle.
            var roomHandle = Arguments?.GetString(Constants.RoomHandle);
            if (roomHandle != null)
                viewModel = mainActivity.RemotesFactory.GetMainViewModel(roomHandle);
            else
                viewModel = mainActivity.RemotesFactory.GetMainViewModel("");
        }

        public override void OnDetach()
        {
            base.OnDetach();

            // The view model is disposed on detach rather than when the view is destroyed, so a
            // view recreated during the same attachment is built on the same view model.
            viewModel?.Dispose();
        }

        public override void OnResume()
        {
            base.OnResume();

            // Handlers are attached only while the fragment is resumed and removed in OnPause, so
            // each subscription is paired. listAdapter already exists here because OnCreateView
            // runs before OnResume.
            listAdapter.ItemClick += HandleRemoteClick;
            listAdapter.ItemLongClick += HandleRemoteLongClick;
        }

        public override void OnPause()
        {
            base.OnPause();

            listAdapter.ItemClick -= HandleRemoteClick;
            listAdapter.ItemLongClick -= HandleRemoteLongClick;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var listPadding = Resources.GetDimensionPixelSize(Resource.Dimension.recycleview_padding);
            var listGridSpacing = Resources.GetDimensionPixelSize(Resource.Dimension.recycleview_grid_spacing);

            var view = new RecyclerView(Context);
            view.SetBackgroundColor(Color.White);
            // With clipping to padding turned off, items scroll through the padded area instead of
            // being cut off at its edge.
            view.SetClipToPadding(false);
            view.SetPadding(listPadding, listPadding,listPadding, listPadding);

            // The grid has two columns; this count must agree with the 2 passed to
            // GridSpacingItemDecoration and with the span sizes returned by RemoteListSpanLookup.
            listManager = new GridLayoutManager(Activity, 2);
            listManager.SetSpanSizeLookup(new RemoteListSpanLookup(this));
            listAdapter = new RemoteListAdapter(this, viewModel);

            list = view;
            list.HasFixedSize = false;
            list.SetLayoutManager(listManager);
            list.SetAdapter(listAdapter);
            list.AddItemDecoration(new GridSpacingItemDecoration(2, listGridSpacing));

            return view;
        }

        /// <summary>
        /// The item is tested against IUIRemote and UIRoom separately, so an item that is both
        /// would trigger both calls. e.Data is cast to int and passed on as the channel index.
        /// </summary>
        async void HandleRemoteClick(object sender, RecyclerClickEventArgs<IUIListItem> e)
        {
            // Activity is null once the fragment is detached, so a tap that arrives then is
            // dropped.
            if (this.Activity is MainActivity activity)
            {
                if (e.Item is IUIRemote remote)
                    await activity.RemoteClick(remote, (int)e.Data);
                if (e.Item is UIRoom room)
                    activity.EnterRoom(room);
            }
        }

        /// <summary>
        /// Long presses reach only remotes; room and virtual-button holders are built without a
        /// long-click callback.
        /// </summary>
        async void HandleRemoteLongClick(object sender, RecyclerClickEventArgs<IUIListItem> e)
        {
            if (this.Activity is MainActivity activity)
            {
                if (e.Item is IUIRemote remote)
                    await activity.RemoteLongClick(remote, (int)e.Data);
            }
        }

        /// <summary>
        /// Maps each adapter position to the number of columns, out of two, that the item occupies.
        /// </summary>
        private class RemoteListSpanLookup : GridLayoutManager.SpanSizeLookup
        {
            readonly MainRemotesFragment fragment;

            public RemoteListSpanLookup(MainRemotesFragment fragment)
            {
                this.fragment = fragment;
            }

            /// <summary>
            /// Example: Items = header, room, room, two-channel remote gives spans 2, 1, 1, 2. The
            /// header and the remote each fill a row, and the two rooms share one. A missing or
            /// empty list returns 0 before any indexing.
            /// </summary>
            public override int GetSpanSize(int position)
            {
                if (fragment.viewModel == null || fragment.viewModel.Items.Count == 0)
                    return 0;

                var item = fragment.viewModel.Items[position];
                switch (item.UIItemType)
                {
                    case UIListItemType.LocalizableHeader:
                        return 2;
                    case UIListItemType.Room:
                        return 1;
                    case UIListItemType.VirtualButton:
                        return 1;
                    default:
                        // Any other item spans both columns only when it is a remote reporting two
                        // channels. This matches the double layout that the adapter chooses.
                        return item is IUIRemote remote && remote.UIChannelsCount == 2
                            ? 2
                            : 1;
                }
            }
        }

        /// <summary>
        /// Adapts viewModel.Items to holders and chooses a layout per item. Holder clicks are
        /// forwarded to the base adapter's OnClick and OnLongClick.
        /// </summary>
        private class RemoteListAdapter : BaseRecycleViewAdapter<IUIListItem>
        {
            private readonly MainRemotesFragment fragment;
            private readonly MainViewModel viewModel;

            /// <summary>
            /// View type codes returned by GetItemViewType and switched on in OnCreateViewHolder.
            /// The value 0 is returned for items that match none of them, and it has no layout.
            /// </summary>
            const int ItemTypeVirtualButton = 1;
            const int ItemTypeRoom = 2;
            const int ItemType13xxSingle = 10;
            const int ItemType13xxDouble = 11;
            const int ItemType13xxShutter = 12;
            const int ItemType15xx = 20;

            public RemoteListAdapter(MainRemotesFragment fragment, MainViewModel viewModel)
            {
                this.fragment = fragment;
                this.viewModel = viewModel;

                // Notifications go through RunOnUiThread, so they run on the UI thread whichever
                // thread raises the event. When the fragment has no activity, the notification is
                // skipped.
                this.viewModel.ModelChanged += (sender, args) =>
                    fragment.Activity?.RunOnUiThread(() => NotifyDataSetChanged());

                // Only the row at args.Position is rebound; the rest of the list is left as it is.
                this.viewModel.ItemChanged += (sender, args) =>
                    fragment.Activity?.RunOnUiThread(() => NotifyItemChanged(args.Position));
            }

            public override int ItemCount => viewModel.Items.Count;

            /// <summary>
            /// Positions outside the list return null instead of throwing. In GetItemViewType a
            /// null item matches no case and yields 0.
            /// </summary>
            public override IUIListItem GetItem(int position)
            {
                return position < 0 || position >= viewModel.Items.Count
                    ? null
                    : viewModel.Items[position];
            }

            /// <summary>
            /// Checks run in this order: virtual-button item type, room item type, then device tag.
            /// Example: a two-channel remote with one of the first three tags that is not a shutter
            /// on channel 1 gets ItemType13xxDouble.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                var item = GetItem(position);

                switch (item)
                {
                    case IUIRemote remote:
                        if (remote.UIItemType == UIListItemType.VirtualButton)
                          return ItemTypeVirtualButton;
                        
                        if (remote.UIItemType == UIListItemType.Room)
                          return ItemTypeRoom;

                        // Tags not listed here fall through to the break and end at 0.
                        switch (remote.Device.Tag)
                        {
                            // 13xx
                            case DeviceInfo.Finder1372:
                            case DeviceInfo.Finder1322:
                            case DeviceInfo.Finder13S2:
                                // The shutter check comes first, so a shutter keeps its own layout
                                // whatever its channel count. The count here is read from
                                // remote.Remote.ChannelsCount, while the span lookup and
                                // RemoteViewHolderBase.Update read UIChannelsCount.
                                if (remote.IsShutter(1)) return ItemType13xxShutter;
                                if (remote.Remote.ChannelsCount != 2) return ItemType13xxSingle;
                                return ItemType13xxDouble;

                            // 15xx
                            case DeviceInfo.Finder1571:
                            case DeviceInfo.Finder1521:
                            case DeviceInfo.Finder1521Led:
                                return ItemType15xx;
                        }

                        break;
                    // A UIRoom counts as a room only when its item type is Room.
                    case UIRoom room:
                        if (room.UIItemType == UIListItemType.Room) return ItemTypeRoom;
                        break;
                }

                // OnCreateViewHolder has no case for 0, so an item that reaches this line ends in
                // NotSupportedException when a holder is created for it.
                return 0;
            }

            /// <summary>
            /// Room, virtual-button and 15xx holders reuse the single-remote layout; only the
            /// double and shutter types inflate other layouts. attachToRoot is false because
            /// RecyclerView attaches item views itself.
            /// </summary>
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                switch (viewType)
                {
                    case ItemTypeRoom:
                        return new RoomViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.home_remote_1372, parent, false), HandleClick);
                    case ItemTypeVirtualButton:
                        return new VirtualButtonViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.home_remote_1372, parent, false), HandleClick);
                    case ItemType13xxSingle:
                        return new Remote1372ViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.home_remote_1372, parent, false), HandleClick, HandleLongClick);
                    case ItemType13xxDouble:
                        return new Remote1372ViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.home_remote_1372_2, parent, false), HandleClick, HandleLongClick);
                    case ItemType13xxShutter:
                        return new Remote1372ShutterViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.home_remote_1372_shutter, parent, false), HandleClick, HandleLongClick);
                    case ItemType15xx:
                        return new Remote1571ViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.home_remote_1372, parent, false), HandleClick, HandleLongClick);
                }

                throw new NotSupportedException($"Unknown viewType: {viewType}");
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // Reads Items directly, so the position must be in range. A holder that does not
                // implement IUpdatableViewHolder is left as it was created.
                var item = viewModel.Items[position];
                if (holder is IUpdatableViewHolder updatable)
                    updatable.Update(item);
            }

            /// <summary>
            /// index is 1 or 2, set by the region of the holder that was tapped.
            /// </summary>
            private void HandleClick(int position, int index)
            {
                OnClick(position, index);
            }
            
            private void HandleLongClick(int position, int index)
            {
                OnLongClick(position, index);
            }
        }

        /// <summary>
        /// Shows the fixed tap-to-enter prompt instead of a status. Clicks use the shared base
        /// wiring, with no long-click callback.
        /// </summary>
        private class VirtualButtonViewHolder : RemoteViewHolderBase
        {
            public VirtualButtonViewHolder(View itemView, Action<int, int> onClick) : base(itemView, onClick, null)
            { }
            
            public override void SetText(TextView textView, IUIRemote remote, int index)
            {
                textView.SetText(Resource.String.tap_to_enter);
            }
        }
        
        /// <summary>
        /// Fills a room tile: the icon name gets the _big_fill suffix, the background uses the room
        /// colour drawn as on, the title is white, and a second line joins the formatted device and
        /// scene counts with a comma.
        /// </summary>
        private class RoomViewHolder : ViewHolderBase
        {
            public RoomViewHolder(View itemView, Action<int, int> onClick) : base(itemView, onClick, null)
            { }

            public override void Update(IUIListItem item)
            {
                // The item is cast with as, so Update expects a UIRoom to read DevicesCount and
                // ScenariosCount from.
                var room = item as UIRoom;
                var icon = item.UIIcon + "_big_fill";
                UpdateIcon(this.icon1, icon, false);
                UpdateBackground(ItemView, item.UIColor, true, false);
                this.title1.Text = item.UITitle;
                this.title1.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Android.Resource.Color.White));
                var devices = UXSupport.GetFormattedText(ItemView.Context, Resource.String.__devices, room.DevicesCount);
                var scenes = UXSupport.GetFormattedText(ItemView.Context,  Resource.String.__scenes, room.ScenariosCount);
                this.text1.Text = devices + ", " + scenes;
                this.text1.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Android.Resource.Color.White));
            }
        }

        /// <summary>
        /// Gives the status text for 13xx single and double remotes, one channel at a time.
        /// </summary>
        private class Remote1372ViewHolder : RemoteViewHolderBase
        {
            public Remote1372ViewHolder(View itemView, Action<int, int> onClick, Action<int, int> onLongClick) : base(itemView, onClick, onLongClick)
            { }

            public override void SetText(TextView textView, IUIRemote remote, int index)
            {
                // Any index other than 2 reads channel 1's busy flag.
                var isBusy = index == 2 ? remote.UIIsBusy2 : remote.UIIsBusy1;
                var message = remote.GetUIRemoteTapMessage(index);

                // Precedence is busy, then on, then off; only when none of these holds is the
                // channel shown as out of range. Example: a busy tap-to-stop channel shows the
                // remote's tap message, while any other busy channel shows the working status.
                if (isBusy)
                {
                    if (remote.IsTapToStop(index))
                    {
                        // The tap message from GetUIRemoteTapMessage is looked up through
                        // UXSupport to get a string resource id before it is set.
                        textView.SetText(UXSupport.GetStringResourceId(ItemView.Context, message));
                        return;
                    }
                    
                    textView.SetText(Resource.String.__status_working);
                    return;
                }

                // An on channel shows the on status whether or not it is tap-to-stop.
                if (remote.IsOn(index))
                {
                    if (remote.IsTapToStop(index))
                    {
                        textView.SetText(Resource.String.__status_on);
                        return;
                    }
                    
                    textView.SetText(Resource.String.__status_on);
                    return;
                }

                if (remote.IsOff(index))
                {
                    textView.SetText(Resource.String.__status_off);
                    return;
                }
             
                textView.SetText(Resource.String.__status_out_of_range);
            }
        }

        /// <summary>
        /// Shutter tile: channel 1 drives the opening text and channel 2 the closing text. The view
        /// found by the text id shows the current movement, and the icon1 and icon2 backgrounds are
        /// tinted per channel.
        /// </summary>
        private class Remote1372ShutterViewHolder : ViewHolderBase
        {
            private TextView text;
            private TextView title;
            private ImageView icon;
            private string opening;
            private string closing;

            public Remote1372ShutterViewHolder(View itemView, Action<int, int> onClick, Action<int, int> onLongClick) : base(itemView, onClick, onLongClick)
            {
                // title1 already falls back to the title id in the base constructor, so title
                // refers to the view the base found.
                title = title1;
                text = itemView.FindViewById<TextView>(Resource.Id.text);
                icon = itemView.FindViewById<ImageView>(Resource.Id.icon);
                opening = itemView.Context.Resources.GetString(Resource.String.__shutter_action_opening);
                closing = itemView.Context.GetString(Resource.String.__shutter_action_closing);
            }

            public override void Update(IUIListItem item)
            {
                // The item is cast with as, so an IUIRemote is expected.
                var remote = item as IUIRemote;

                title.Text = remote.UITitle;
                text1.SetText(Resource.String.__status_busy);
                text2.SetText(Resource.String.__status_off);

                // Channel 1 is checked first, so if both channels report on, the opening text is
                // shown. A busy channel appends its tap message after " - ".
                if (remote.IsOn(1))
                {
                    var txt = opening;
                    if (remote.UIIsBusy1)
                        txt += " - " + this.ItemView.Context.GetString(UXSupport.GetStringResourceId(this.ItemView.Context, remote.GetUIRemoteTapMessage(1)));
                    this.text.Text = txt;
                }
                else if (remote.IsOn(2))
                {
                    var txt = closing;
                    if (remote.UIIsBusy2)
                        txt += " - " + this.ItemView.Context.GetString(UXSupport.GetStringResourceId(this.ItemView.Context, remote.GetUIRemoteTapMessage(2)));
                    this.text.Text = txt;
                }
                else
                {
                    this.text.Text = "";
                }

                // Channel 1 being out of range replaces the movement text set above and greys the
                // icons and texts; channel 2's range is not checked here.
                if (remote.IsOutOfRange(1))
                {
                    this.text.SetText(Resource.String.__status_out_of_range);
                    this.icon.ImageTintList = ViewHolderBase.IconDisabledColorList.Value;
                    this.icon1.ImageTintList = ViewHolderBase.IconDisabledColorList.Value;
                    this.icon2.ImageTintList = ViewHolderBase.IconDisabledColorList.Value;
                    ItemView.SetBackgroundResource(Resource.Drawable.oval_transparent_24dp);
                    this.title.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Resource.Color.disabledColor));
                    this.text.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Resource.Color.disabledColor));
                    this.text1.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Resource.Color.disabledColor));
                    this.text2.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Resource.Color.disabledColor));
                }
                else
                {
                    this.ItemView.SetBackgroundResource(Resource.Color.disabledBgColor);
                    this.icon.ImageTintList = ViewHolderBase.IconEnabledColorList.Value;
                    this.icon1.ImageTintList = ViewHolderBase.IconEnabledColorList.Value;
                    this.icon2.ImageTintList = ViewHolderBase.IconEnabledColorList.Value;
                    this.title.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Android.Resource.Color.White));
                    this.text.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Android.Resource.Color.White));
                    this.text1.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Android.Resource.Color.White));
                    this.text2.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Android.Resource.Color.White));
                }

                // The colour int is resolved once from the item's colour name and reused for
                // whichever channel is on.
                var colorRes = ContextCompat.GetColor(this.ItemView.Context, UXSupport.GetColorResourceId(this.ItemView.Context, item.UIColor));
                // For each channel: on gets the item colour at full alpha, off gets
                // BackgroundOffColorList, and any other state gets BackgroundDisabledColorList.
                if (remote.IsOn(1))
                {
                    var colorStateList = new ColorStateList(new int[][] { new int[]{} }, new int[] { colorRes }).WithAlpha(255);
                    icon1.BackgroundTintList = colorStateList;
                }
                else if (remote.IsOff(1))
                {
                    icon1.BackgroundTintList = BackgroundOffColorList.Value;
                }
                else
                {
                    icon1.BackgroundTintList = BackgroundDisabledColorList.Value;
                }

                if (remote.IsOn(2))
                {
                    var colorStateList = new ColorStateList(new int[][] { new int[]{} }, new int[] { colorRes }).WithAlpha(255);
                    icon2.BackgroundTintList = colorStateList;
                }
                else if (remote.IsOff(2))
                {
                    icon2.BackgroundTintList = BackgroundOffColorList.Value;
                }
                else
                {
                    icon2.BackgroundTintList = BackgroundDisabledColorList.Value;
                }
            }

            /// <summary>
            /// Built on first use and shared by all shutter holders. The single empty state set
            /// applies the colour in every view state, here at alpha 12 out of 255.
            /// </summary>
            public static Lazy<ColorStateList> BackgroundOffColorList = new Lazy<ColorStateList>(() =>
            {
                return new ColorStateList(new int[][] { new int[]{} }, new int[]{ Color.Black.ToArgb() }).WithAlpha(12);
            });
            
            public static Lazy<ColorStateList> BackgroundDisabledColorList = new Lazy<ColorStateList>(() =>
            {
                return new ColorStateList(new int[][] { new int[]{} }, new int[]{ Color.White.ToArgb() }).WithAlpha(255);
            });
        }

        /// <summary>
        /// Status for 15xx remotes; SetText reads only channel 1, whatever index is passed.
        /// </summary>
        private class Remote1571ViewHolder : RemoteViewHolderBase
        {
            private string valueFmt;

            public Remote1571ViewHolder(View itemView, Action<int, int> onClick, Action<int, int> onLongClick) : base(itemView, onClick, onLongClick)
            {
                // The format string is read once per holder; SetText passes it to string.Format
                // with UIValue1.
                valueFmt = itemView.Resources.GetString(Resource.String.__current_value);
            }

            public override void SetText(TextView textView, IUIRemote remote, int index)
            {
                // Busy takes precedence over out of range, so only an idle remote that is in range
                // shows its value.
                if (remote.UIIsBusy1)
                {
                    textView.SetText(Resource.String.__status_read);
                    return;
                }
                
                if (remote.IsOutOfRange(1))
                {
                    textView.SetText(Resource.String.__status_out_of_range);
                    return;
                }

                textView.Text = string.Format(valueFmt, remote.UIValue1);
            }
        }

        /// <summary>
        /// Shared holder base: looks up views by id, wires clicks once at construction, and offers
        /// icon and background helpers. Subclasses fill the views in Update.
        /// </summary>
        private abstract class ViewHolderBase : RecyclerView.ViewHolder, BaseRecycleViewAdapter<IUIListItem>.IUpdatableViewHolder
        {
            /// <summary>
            /// Any of these fields is null when the inflated layout has no view with that id.
            /// </summary>
            protected readonly ImageView icon1;
            protected readonly ImageView icon2;
            protected readonly TextView title1;
            protected readonly TextView title2;
            protected readonly TextView text1;
            protected readonly TextView text2;

            protected readonly View rippleOverlay;
            protected readonly View bg1;
            protected readonly View bg2;

            public abstract void Update(IUIListItem item);

            protected ViewHolderBase(View itemView, Action<int, int> onClick, Action<int, int> onLongClick) : base(itemView)
            {
                // Falls back to the plain icon, title and text ids, so layouts using either naming
                // fill the same fields.
                icon1 = itemView.FindViewById<ImageView>(Resource.Id.icon1) ?? itemView.FindViewById<ImageView>(Resource.Id.icon);
                icon2 = itemView.FindViewById<ImageView>(Resource.Id.icon2);
                title1 = itemView.FindViewById<TextView>(Resource.Id.title1) ?? itemView.FindViewById<TextView>(Resource.Id.title);
                title2 = itemView.FindViewById<TextView>(Resource.Id.title2);
                text1 = itemView.FindViewById<TextView>(Resource.Id.text1) ?? itemView.FindViewById<TextView>(Resource.Id.text);
                text2 = itemView.FindViewById<TextView>(Resource.Id.text2);

                bg1 = itemView.FindViewById<View>(Resource.Id.bg1);
                bg2 = itemView.FindViewById<View>(Resource.Id.bg2);
                rippleOverlay = itemView.FindViewById<View>(Resource.Id.ripple_overlay);

                // When both halves exist, each half reports its own channel and the overlay
                // reports channel 1. The return skips the handlers below, so the item view itself
                // gets no click handler.
                if (bg1 != null && bg2 != null)
                {
                    if (rippleOverlay != null)
                        rippleOverlay.Click += (sender, e) => { if (AdapterPosition >= 0) onClick(AdapterPosition, 1); };

                    bg1.Click += (sender, e) => { if (AdapterPosition >= 0) onClick(AdapterPosition, 1); };
                    bg2.Click += (sender, e) => { if (AdapterPosition >= 0) onClick(AdapterPosition, 2); };

                    if (onLongClick != null)
                    {
                        if (rippleOverlay != null)
                            rippleOverlay.LongClick += (sender, e) => { if (AdapterPosition >= 0) onLongClick(AdapterPosition, 1); };

                        bg1.LongClick += (sender, e) => { if (AdapterPosition >= 0) onLongClick(AdapterPosition, 1); };
                        bg2.LongClick += (sender, e) => { if (AdapterPosition >= 0) onLongClick(AdapterPosition, 2); };
                    }

                    return;
                }

                // In single-region layouts, the whole item reports channel 1.
                itemView.Click += (sender, e) => { if (AdapterPosition >= 0) onClick(AdapterPosition, 1); };
                if (onLongClick != null)
                    itemView.LongClick += (sender, e) => { if (AdapterPosition >= 0) onLongClick(AdapterPosition, 1); };
            }

            protected void UpdateIcon(ImageView icon, string iconName, bool isOutOfRange)
            {
                var resourceId = UXSupport.GetDrawableResourceId(ItemView.Context, iconName);
                // A resource id above 0 means a drawable with that name was found; otherwise the
                // icon is hidden.
                if (resourceId > 0)
                {
                    icon.SetImageResource(resourceId);
                    UXSupport.SetVisible(icon, true, ViewStates.Invisible);

                    if (isOutOfRange)
                    {
                        icon.ImageTintList = IconDisabledColorList.Value;
                    }
                    else
                    {
                        icon.ImageTintList = IconEnabledColorList.Value;
                    }
                }
                else
                {
                    UXSupport.SetVisible(icon, false, ViewStates.Invisible);
                }
            }

            /// <summary>
            /// Out of range gives the transparent oval with no ripple. Otherwise a rectangle is
            /// tinted with the item colour when on, or with disabledBgColor when off, and wrapped
            /// in a RippleDrawable that uses rippleColor for touch feedback.
            /// </summary>
            protected void UpdateBackground(View background, string itemColor, bool isOn, bool isOutOfRange)
            {
                if (isOutOfRange)
                {
                    background.SetBackgroundResource(Resource.Drawable.oval_transparent_24dp);
                    return;
                }

                var rippleColor = new ColorStateList(new int[][] { new int[]{} }, new int[] { ContextCompat.GetColor(ItemView.Context, Resource.Color.rippleColor) });

                var resId = isOn ?
                    UXSupport.GetColorResourceId(ItemView.Context, itemColor)
                    : Resource.Color.disabledBgColor;

                var background1color = new ShapeDrawable(new RectShape());
                background1color.SetTint(ContextCompat.GetColor(ItemView.Context, resId));
                background.Background = new RippleDrawable(rippleColor, background1color, null);
                // Alpha is set back to fully opaque on every call that reaches this line.
                background.Alpha = 1f;
            }

            /// <summary>
            /// Icon tint lists are built lazily once and shared by every holder.
            /// </summary>
            public static Lazy<ColorStateList> IconEnabledColorList = new Lazy<ColorStateList>(() =>
            {
                return new ColorStateList(new int[][] { new int[]{} }, new int[]{ Color.White.ToArgb() }).WithAlpha(255);
            });
            
            public static Lazy<ColorStateList> IconDisabledColorList = new Lazy<ColorStateList>(() =>
            {
                return new ColorStateList(new int[][] { new int[]{} }, new int[]{ 0xCFD8DC }).WithAlpha(255);
            });
        }

        /// <summary>
        /// Remote holders: Update chooses single or double filling from UIChannelsCount, and
        /// subclasses supply only the status text through SetText.
        /// </summary>
        private abstract class RemoteViewHolderBase : ViewHolderBase
        {
            public abstract void SetText(TextView textView, IUIRemote remote, int index);
            
            protected RemoteViewHolderBase(View itemView, Action<int, int> onClick, Action<int, int> onLongClick) : base(itemView, onClick, onLongClick)
            { }

            public override void Update(IUIListItem item)
            {
                // The item is cast with as, so an IUIRemote is expected.
                var remote = item as IUIRemote;
                if (remote.UIChannelsCount == 2)
                {
                    UpdateDouble(remote);
                }
                else
                {
                    UpdateSingle(remote);
                }
            }

            public void UpdateSingle(IUIRemote item)
            {
                UpdateIcon1(item);
                // In the single layout, the whole item view is the background.
                UpdateBackground(ItemView, item.UIColor, item.IsOn(1), item.IsOutOfRange(1));
                SetTitles(title1, title2, item);
                SetText(text1, item, 1);
        
                if (item.IsOutOfRange(1))
                {
                    title1.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Resource.Color.disabledColor));
                    text1.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Resource.Color.disabledColor));
                }
                else
                {
                    title1.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Android.Resource.Color.White));
                    text1.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Android.Resource.Color.White));
                }
            }

            /// <summary>
            /// Calls UpdateBackground on bg1 and bg2, so the holder's layout must contain both ids.
            /// </summary>
            public void UpdateDouble(IUIRemote item)
            {
                UpdateIcon1(item);
                UpdateIcon2(item);

                if (item.UIDevicesCount == 1)
                {
                    // The overlay, whose taps report channel 1, is set Gone when the remote
                    // reports exactly one device.
                    UXSupport.SetVisible(rippleOverlay, false, ViewStates.Gone);
                }
                else
                {
                    UXSupport.SetVisible(rippleOverlay, true, ViewStates.Invisible);
                }

                // The tile turns transparent only when both channels are out of range. If just one
                // is, both halves get normal backgrounds, each drawn as on or off.
                if (item.IsOutOfRange(1) && item.IsOutOfRange(2))
                {
                    ItemView.SetBackgroundResource(Resource.Drawable.oval_transparent_24dp);
                    bg1.SetBackgroundResource(Resource.Drawable.oval_transparent_24dp);
                    bg2.SetBackgroundResource(Resource.Drawable.oval_transparent_24dp);
                }
                else
                {
                    ItemView.Alpha = 1f;
                    // The item view gets disabledBgColor behind the two halves.
                    ItemView.SetBackgroundResource(Resource.Color.disabledBgColor);
                    UpdateBackground(bg1, item.UIColor, item.IsOn(1), false);
                    UpdateBackground(bg2, item.UIColor, item.IsOn(2), false);
                }

                SetTitles(title1, title2, item);
                SetText(text1, item, 1);
                SetText(text2, item, 2);

                if (item.IsOutOfRange(1))
                {
                    title1.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Resource.Color.disabledColor));
                    text1.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Resource.Color.disabledColor));
                }
                else
                {
                    title1.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Android.Resource.Color.White));
                    text1.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Android.Resource.Color.White));
                }

                if (item.IsOutOfRange(2))
                {
                    title2.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Resource.Color.disabledColor));
                    text2.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Resource.Color.disabledColor));
                }
                else
                {
                    title2.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Android.Resource.Color.White));
                    text2.SetTextColor(UXSupport.GetColorResource(ItemView.Context, Android.Resource.Color.White));
                }
            }

            /// <summary>
            /// Null titles become empty strings; textView2 is null in layouts without a second
            /// title.
            /// </summary>
            public virtual void SetTitles(TextView textView1, TextView textView2, IUIRemote remote)
            {
                textView1.Text = remote.UITitle ?? "";
                if (textView2 != null)
                    textView2.Text = remote.UITitle2 ?? "";
            }

            private void UpdateIcon1(IUIRemote item)
            {
                // Example: with UIIcon "lamp", an on channel resolves "lamp_big_fill_active" and
                // an off channel resolves "lamp_big_fill". UpdateIcon hides the icon if no
                // drawable has that name.
                var iconName = item.IsOn(1)
                    ? item.UIIcon + "_big_fill_active"
                    : item.UIIcon + "_big_fill";

                UpdateIcon(icon1, iconName, item.IsOutOfRange(1));
            }

            private void UpdateIcon2(IUIRemote item)
            {
                // Channel 2 takes its icon base name from UIIcon2.
                var iconName = item.IsOn(2)
                    ? item.UIIcon2 + "_big_fill_active"
                    : item.UIIcon2 + "_big_fill";

                UpdateIcon(icon2, iconName, item.IsOutOfRange(2));
            }
        }
    }
}
