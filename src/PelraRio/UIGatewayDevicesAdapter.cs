/*
 * Renders a GatewayViewModel's Items as one mixed list of room and gateway headers, device rows
 * and an empty-list message. Each item's ItemType, plus OutOfRange for device rows, maps to one of
 * six view-type constants. That constant picks the layout and the holder class, and binding then
 * calls the holder's Update. Device rows report taps by adapter position through the base OnClick.
 * Every ModelChanged event from the view model triggers a full NotifyDataSetChanged on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using GarlaVia;
using GarlaVia.Model;

namespace PelraRio
{
    class UIGatewayDevicesAdapter : BaseRecycleViewAdapter<GatewayRemoteItem>
    {
        /// <summary>
        /// View-type ids that only need to differ from each other; GetItemViewType produces them
        /// and OnCreateViewHolder consumes them.
        /// </summary>
        const int ItemTypeRoomHeader = 0;
        const int ItemTypeNoRoomHeader = 1;
        const int ItemTypeGatewayHeader = 2;
        const int ItemTypeRemote = 3;
        const int ItemTypeOutOfRange = 4;
        const int ItemTypeEmpty = 5;

        private readonly Activity activity;

        private readonly GatewayViewModel viewModel;

        public UIGatewayDevicesAdapter(Activity activity, GatewayViewModel viewModel)
        {
            this.activity = activity;
            this.viewModel = viewModel;

            // Subscribed once per adapter and redraws the whole list on every change; the notify
            // call goes through the UI thread as RecyclerView requires.
            this.viewModel.ModelChanged += (sender, args) =>
            {
                if (this.activity != null)
                {
                    this.activity.RunOnUiThread(() =>
                    {
                        this.NotifyDataSetChanged();
                    });
                }
            };
        }

        /// <summary>
        /// A null Items list counts as zero rows.
        /// </summary>
        public override int ItemCount => viewModel.Items?.Count ?? 0;

        /// <summary>
        /// An out-of-range position returns null instead of throwing.
        /// </summary>
        public override GatewayRemoteItem GetItem(int position)
        {
            if (position < 0 || position >= viewModel.Items.Count)
                return null;

            return viewModel.Items[position];
        }

        /// <summary>
        /// Every header kind for assigned, unassigned and other-gateway devices shares one layout.
        /// Types not listed fall back to the base value, and OnCreateViewHolder throws
        /// NotSupportedException for any value outside the six constants.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var item = GetItem(position);
            switch (item.ItemType)
            {
                case UIListItemType.LocalizableHeader:
                    return ItemTypeNoRoomHeader;
                case UIListItemType.Room:
                    return ItemTypeRoomHeader;
                case UIListItemType.Remote:
                    // Out-of-range devices use the same holder class with a different layout.
                    if (item.OutOfRange)
                        return ItemTypeOutOfRange;
                    return ItemTypeRemote;
                case UIListItemType.GatewayAssignedDevicesHeader:
                case UIListItemType.GatewayUnassignedDevicesHeader:
                case UIListItemType.OtherGatewayDevicesHeader:
                    return ItemTypeGatewayHeader;
                case UIListItemType.Empty:
                    return ItemTypeEmpty;
                default:
                    return base.GetItemViewType(position);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case ItemTypeNoRoomHeader:
                    return new UITitleViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_simple_title, parent, false));

                case ItemTypeRoomHeader:
                    return new UITitleViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_device_title, parent, false));

                case ItemTypeRemote:
                    return new UIRemoteViewHolder(
                        LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_gateway_device, parent, false),
                        OnClick
                    );
                case ItemTypeOutOfRange:
                    return new UIRemoteViewHolder(
                        LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_gateway_device_out_of_range, parent, false),
                        OnClick
                    );
                case ItemTypeGatewayHeader:
                    return new UITitleViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_gateway_title, parent, false));
                
                case ItemTypeEmpty:
                    return new UITitleViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_gateway_empty_message, parent, false));

                default:
                    throw new NotSupportedException("Unknown viewType: " + viewType);
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Holders that don't implement IUpdatableViewHolder are left as inflated; both holders
            // here implement it.
            var item = viewModel.Items[position];

            if (holder is IUpdatableViewHolder vh)
            {
                vh.Update(item);
            }
        }

        public class UIRemoteViewHolder : RecyclerView.ViewHolder, IUpdatableViewHolder
        {
            readonly ImageView icon;
            readonly TextView title;
            readonly ImageView action;

            /// <summary>
            /// AdapterPosition is negative while a row is being removed or isn't laid out yet, so
            /// taps at that moment are dropped rather than sent with a bad index.
            /// </summary>
            public UIRemoteViewHolder(View itemView, Action<int> onClick) : base(itemView)
            {
                itemView.Clickable = true;
                itemView.Click += (sender, e) =>
                {
                    if (AdapterPosition >= 0)
                    {
                        onClick(AdapterPosition);
                    }
                };
                icon = itemView.FindViewById<ImageView>(Resource.Id.Icon);
                title = itemView.FindViewById<TextView>(Resource.Id.Title);
                action = itemView.FindViewById<ImageView>(Resource.Id.ActionIcon);
            }

            public void Update(GatewayRemoteItem item)
            {
                // The Add icon marks rows a tap would assign and Remove marks rows it would
                // unassign, matching the branches in HandleItemClick. Any other state leaves
                // whatever icon a recycled row already had.
                switch (item.Assigned)
                {
                    case GatewayRemoteItem.AssignmentState.AssignedToOtherGateway:
                    case GatewayRemoteItem.AssignmentState.NotAssigned:
                        action.SetImageResource(Resource.Drawable.Add);
                        break;
                    case GatewayRemoteItem.AssignmentState.Assigned:
                        action.SetImageResource(Resource.Drawable.Remove);
                        break;
                    default:
                        break;
                }

                this.title.Text = item.UIRemote.GetFullName();

                // The drawable name is Icon1 with "_small" appended, e.g. "lamp" becomes
                // "lamp_small", tinted by item.Color with colorAccent passed as the fallback.
                if (item.Remote.Icon1 != null)
                {
                    this.icon.SetImageResource(
                        UXSupport.GetDrawableResourceId(
                            Application.Context,
                            item.Remote.Icon1 + "_small"));

                    this.icon.SetColorFilter(
                        UXSupport.GetColorResource(
                            Application.Context,
                            item.Color,
                            Resource.Color.colorAccent));
                }
                else
                {
                    // Cleared so a recycled row doesn't keep another device's icon.
                    this.icon.SetImageDrawable(null);
                }
            }
        }

        public class UITitleViewHolder : RecyclerView.ViewHolder, IUpdatableViewHolder
        {
            readonly TextView title;
            readonly ImageView littleColoredDot;

            public UITitleViewHolder(View itemView) : base(itemView)
            {
                this.title = itemView.FindViewById<TextView>(Resource.Id.Title);
                // The small color dot used in the device list
                this.littleColoredDot = itemView.FindViewById<ImageView>(Resource.Id.Icon);
            }

            public void Update(GatewayRemoteItem item)
            {
                // The room's Name is looked up as a string resource key, with the raw name as
                // fallback. The branches test distinct ItemType values, so at most one of them
                // sets the title.
                if (item.ItemType == UIListItemType.Room)
                {
                    this.littleColoredDot.SetColorFilter(
                    UXSupport.GetColorResource(
                        Application.Context,
                        item.Color,
                        Resource.Color.colorAccent));

                    this.title.Text =
                        UXSupport.GetStringResource(this.ItemView.Context, item.Room.Name, item.Room.Name);
                }
                // The last element when the device list is empty
                else if (item.ItemType == UIListItemType.Empty)
                {
                    this.title.Text = this.ItemView.Resources.GetText(Resource.String.gateway_no_devices_in_range_msg);
                }
                else if (item.ItemType == UIListItemType.LocalizableHeader)
                {
                    // Localizable headers also read their text key from item.Room.
                    this.title.Text =
                        UXSupport.GetStringResource(this.ItemView.Context, item.Room.Name, item.Room.Name);

                }
                if (item.ItemType == UIListItemType.GatewayAssignedDevicesHeader ||
                    item.ItemType == UIListItemType.GatewayUnassignedDevicesHeader)
                {
                    // The gateway name is tried as a resource key and falls back to the name
                    // itself.
                    this.title.Text = UXSupport.GetStringResource(this.ItemView.Context, item.GatewayName, item.GatewayName);
                }
                if (item.ItemType == UIListItemType.OtherGatewayDevicesHeader)
                {
                    // Devices belonging to another gateway get a header with that gateway's name
                    // formatted into it.
                    this.title.Text = this.ItemView.Context.GetFormattedText(Resource.String.gateway_remote_title_part_of_another_gateway, item.GatewayName);
                }
            }
        }
    }
}
