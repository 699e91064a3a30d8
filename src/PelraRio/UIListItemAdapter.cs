/*
 * Binds the list items of an IUIListItemViewModel to a RecyclerView for the menu. Each item's
 * UIItemType, and for one plain item its Id, selects one of five view types. Each view type has
 * its own layout and holder class. The adapter redraws everything whenever the view model raises
 * ModelChanged. Holders that implement IUpdatableViewHolder fill themselves in Update, and
 * clickable holders report their adapter position to the adapter's OnClick.
 */
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;
using System;
using static Android.Support.V7.Widget.RecyclerView;

namespace PelraRio
{
    public class UIListItemAdapter : BaseRecycleViewAdapter<IUIListItem>
    {
        /// <summary>
        /// Private view type codes; any item mapped to 0 by GetItemViewType matches none of them.
        /// </summary>
        private const int ItemTypeHeader = 10;
        private const int ItemTypeSpacer = 11;
        private const int ItemTypeItem = 12;
        private const int ItemTypeLogout = 13;
        private const int ItemTypeItemDelete = 14;

        private readonly Activity activity;
        private readonly IUIListItemViewModel viewModel;

        // ------------------------------------------------------------------------

        public UIListItemAdapter(Activity activity, IUIListItemViewModel viewModel)
        {
            this.activity = activity;
            this.viewModel = viewModel;

            this.viewModel.ModelChanged +=
                (object sender, ModelChangedEventArgs args) =>
                {
                        // RunOnUiThread keeps NotifyDataSetChanged on the UI thread whichever
                        // thread raises ModelChanged; nothing happens if the activity is null.
                        this.activity?.RunOnUiThread(() => {
                             NotifyDataSetChanged();                          
                        });
                    
                };
        }

        // ------------------------------------------------------------------------

        public override int ItemCount => viewModel.Items?.Count ?? 0;

        public override IUIListItem GetItem(int position)
        {
            // Out-of-range positions yield null instead of throwing.
            if (position < 0 || position >= viewModel.Items.Count)
            {
                return null;
            }
            return viewModel.Items[position];
        }

        public override int GetItemViewType(int position)
        {
            var item = GetItem(position);
            switch (item.UIItemType)
            {
                case UIListItemType.LocalizableHeader:
                    return ItemTypeHeader;
                case UIListItemType.LocalizableItem:
                    // The logout entry is recognised by its Id "logout" and gets its own layout
                    // and holder.
                    if (item.Id == "logout")
                        return ItemTypeLogout;
                    return ItemTypeItem;
                case UIListItemType.LocalizableItemDelete:
                    return ItemTypeItemDelete;
                case UIListItemType.Spacer:
                    return ItemTypeSpacer;
            }
            // An unlisted item type maps to 0, which OnCreateViewHolder rejects with
            // NotSupportedException.
            return 0;
        }


        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case ItemTypeHeader:
                    return new MenuHeaderViewHolder(LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.MenuHeader, parent, false));

                case ItemTypeItem:
                    return new MenuItemViewHolder(LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.MenuItem, parent, false), OnClick);

                // Delete items reuse MenuItemViewHolder with a different layout; its Update
                // branches on UIItemType.
                case ItemTypeItemDelete:
                    return new MenuItemViewHolder(LayoutInflater.From(parent.Context)
                       .Inflate(Resource.Layout.MenuItemDelete, parent, false), OnClick);

                case ItemTypeLogout:
                    return new MenuLogoutViewHolder(LayoutInflater.From(parent.Context)
                       .Inflate(Resource.Layout.MenuItemLogout, parent, false), OnClick);

                case ItemTypeSpacer:
                    return new MenuSpacerViewHolder(LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.MenuSpacer, parent, false));
            }
            throw new NotSupportedException("Unknown viewType: " + viewType);
        }

        public override void OnBindViewHolder(ViewHolder holder, int position)
        {
            var item = viewModel.Items[position];
            // Spacer holders do not implement IUpdatableViewHolder and are left as inflated.
            if (holder is IUpdatableViewHolder updatable) updatable.Update(item);
        }
    }

    // ----------------------------------------------------------------------------

    public class MenuHeaderViewHolder : ViewHolder, BaseRecycleViewAdapter<IUIListItem>.IUpdatableViewHolder
    {
        private ImageView icon;
        private TextView title;

        public MenuHeaderViewHolder(View itemView) : base(itemView)
        {
            icon = itemView.FindViewById<ImageView>(Resource.Id.icon);
            title = itemView.FindViewById<TextView>(Resource.Id.title);
        }

        /// <summary>
        /// Every field is rewritten on each call because RecyclerView reuses holders for different
        /// items.
        /// </summary>
        public void Update(IUIListItem item)
        {
            if (item.UITitle != null)
            {
                // The title is treated as a string resource name; when the lookup returns null,
                // the raw text is shown.
                var titleText = UXSupport.GetStringResource(ItemView.Context, item.UITitle);
                title.Text = titleText ?? item.UITitle;
            }
            else
            {
                title.Text = "";
            }

            if (icon != null)
            {
                int resourceId = 0;
                if (item.UIIcon != null)
                {
                    // Header icons are looked up with an "ic_" prefix, for example UIIcon "home"
                    // becomes "ic_home".
                    resourceId = UXSupport.GetDrawableResourceId(ItemView.Context, "ic_" + item.UIIcon);
                }
                // A result of 0 or less, including no UIIcon at all, hides the icon.
                if (resourceId > 0)
                {
                    this.icon.SetImageResource(resourceId);
                    UXSupport.SetVisible(icon, true, ViewStates.Invisible);
                }
                else
                {
                    UXSupport.SetVisible(icon, false, ViewStates.Invisible);
                }
            }
        }
    }

    // ----------------------------------------------------------------------------

    public class MenuItemViewHolder : ViewHolder, BaseRecycleViewAdapter<IUIListItem>.IUpdatableViewHolder
    {
        private ImageView action;
        private ImageView icon;
        private TextView title;
        private TextView subtitle;

        public MenuItemViewHolder(View itemView, Action<int> onClick) : base(itemView)
        {
            itemView.Click += (sender, e) =>
            {
                // AdapterPosition is -1 (NO_POSITION) while the holder is being removed or
                // rebound, so such clicks are dropped.
                if (AdapterPosition >= 0)
                {
                    onClick(AdapterPosition);
                }
            };

            icon = itemView.FindViewById<ImageView>(Resource.Id.icon);
            action = itemView.FindViewById<ImageView>(Resource.Id.action);
            title = itemView.FindViewById<TextView>(Resource.Id.title);
            subtitle = itemView.FindViewById<TextView>(Resource.Id.subtitle);
        }

        public void Update(IUIListItem item)
        {

            if (item.UIItemType == UIListItemType.LocalizableItemDelete) {
                // Delete items only set their title and use the resource lookup result without the
                // raw-text fallback used below.
                title.Text = UXSupport.GetStringResource(ItemView.Context, item.UITitle);
                
            }  else {

                if (item.UITitle != null)
                {
                    var titleText = UXSupport.GetStringResource(ItemView.Context, item.UITitle);
                    title.Text = titleText ?? item.UITitle;
                }
                else
                {
                    title.Text = "";
                }

                if (subtitle != null)
                {
                    if (item.UIText != null)
                    {                        
                        var subtitleText = UXSupport.GetStringResource(ItemView.Context, item.UIText);
                        subtitle.Text = subtitleText ?? item.UIText;
                    }
                    else
                    {
                        subtitle.Text = "";
                    }
                }

                if (icon != null)
                {
                    int resourceId = 0;
                    if (item.UIIcon != null)
                    {
                        // Unlike the header holder, item icons use UIIcon as the drawable name
                        // without a prefix.
                        resourceId = UXSupport.GetDrawableResourceId(ItemView.Context, item.UIIcon);
                    }
                    if (resourceId > 0)
                    {                                          
                        this.icon.SetImageResource(resourceId);
                        UXSupport.SetVisible(icon, true, ViewStates.Invisible);
                    }
                    else
                    {
                        UXSupport.SetVisible(icon, false, ViewStates.Invisible);
                    }
                }
            }

            ItemView.Clickable = true;
        }
    }

    // ----------------------------------------------------------------------------

    public class MenuLogoutViewHolder : ViewHolder, BaseRecycleViewAdapter<IUIListItem>.IUpdatableViewHolder
    {
        private TextView title;
        private TextView action;

        public MenuLogoutViewHolder(View itemView, Action<int> onClick) : base(itemView)
        {
            itemView.Click += (sender, e) =>
            {
                if (AdapterPosition >= 0)
                {
                    onClick(AdapterPosition);
                }
            };

            title = itemView.FindViewById<TextView>(Resource.Id.title);
            action = itemView.FindViewById<TextView>(Resource.Id.action);
        }

        public void Update(IUIListItem item)
        {
            // The logout row shows the logged-in user's email from App.Api rather than anything
            // from the bound item.
            title.Text = App.Api.LoggedUserProfile.Email;
           
            ItemView.Clickable = true;
        }
    }
    // ----------------------------------------------------------------------------

    public class MenuSpacerViewHolder : ViewHolder
    {
        public MenuSpacerViewHolder(View itemView) : base(itemView)
        {
        }
    }
}
