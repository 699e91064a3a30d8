/*
 * Binds a GatewaysViewModel's gateways to a RecyclerView, with each row showing whether the
 * gateway is configured and offering either a setup button or an edit button. Which button a row
 * shows is fixed when its holder is created: setup mode applies if an ItemSetup handler is
 * attached at that moment. Taps travel from the holder's buttons through OnSetup or OnEdit, which
 * raise ItemSetup or ItemEdit with the gateway at that position.
 */
using System;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
    public class UIGatewayAdapter : RecyclerView.Adapter
    {
        private readonly Activity activity;
        private readonly GatewaysViewModel viewModel;

        /// <summary>
        /// The ItemSetup subscription also switches rows into setup mode, so it should be attached
        /// before the list first creates rows.
        /// </summary>
        public event EventHandler<RecyclerClickEventArgs<UIGateway>> ItemSetup;
        public event EventHandler<RecyclerClickEventArgs<UIGateway>> ItemEdit;

        public UIGatewayAdapter(Activity activity, GatewaysViewModel viewModel)
        {
            this.activity = activity;
            this.viewModel = viewModel;

            this.viewModel.ModelChanged += (sender, args) =>
            {
                // The redraw is posted to the UI thread because ModelChanged may come from another
                // thread.
                this.activity?.RunOnUiThread(NotifyDataSetChanged);
            };
        }

        public override int ItemCount
        {
            get
            {
                return viewModel.Items?.Count ?? 0;
            }
        }

        public UIGateway GetItem(int position)
        {
            // Stale or negative positions return null instead of throwing.
            if (position < 0 || position >= viewModel.Items.Count)
            {
                return null;
            }
            return viewModel.Items[position];
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The mode is checked for each new holder. Recycled holders keep the mode they were
            // created with, so later subscription changes affect only newly created rows.
            var isSetup = ItemSetup != null;
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_item_gateway, parent, false);
            return new UIGatewayViewHolder(itemView, OnSetup, OnEdit, isSetup);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = viewModel.Items[position];
            if (holder is UIGatewayViewHolder gatewayHolder)
            {
                gatewayHolder.Update(item);
            }
        }

        protected void OnSetup(int position)
        {
            // The item comes from GetItem, so a stale position yields a null item rather than an
            // exception.
            ItemSetup?.Invoke(this, new RecyclerClickEventArgs<UIGateway>(GetItem(position), position, null));
        }

        protected void OnEdit(int position)
        {
            ItemEdit?.Invoke(this, new RecyclerClickEventArgs<UIGateway>(GetItem(position), position, null));
        }

        public class UIGatewayViewHolder : RecyclerView.ViewHolder
        {
            private ImageView icon;
            private ImageView statusIcon;
            private TextView name;
            private TextView statusSetup;
            private TextView statusText;
            private Button setupButton;
            private Button editButton;
            private View statusConfigured;
            /// <summary>
            /// Fixed for the holder's lifetime and used on every bind to choose the visible button.
            /// </summary>
            private bool isSetup;

            public UIGatewayViewHolder(View itemView, Action<int> onSetup, Action<int> onEdit, bool isSetup)
                : base(itemView)
            {
                this.icon = itemView.FindViewById<ImageView>(Resource.Id.icon);
                this.name = itemView.FindViewById<TextView>(Resource.Id.name);
                this.statusIcon = itemView.FindViewById<ImageView>(Resource.Id.status_icon);
                this.statusSetup = itemView.FindViewById<TextView>(Resource.Id.status_setup);
                this.statusText = itemView.FindViewById<TextView>(Resource.Id.status_text);
                this.statusConfigured = itemView.FindViewById<View>(Resource.Id.status_configured);
                this.isSetup = isSetup;

                this.setupButton = itemView.FindViewById<Button>(Resource.Id.button_setup);
                // Both buttons skip the -1 position of a row that is being removed or rebound.
                setupButton.Click += (sender, e) => { if (AdapterPosition >= 0) { onSetup(AdapterPosition); } };

                this.editButton = itemView.FindViewById<Button>(Resource.Id.button_edit);
                editButton.Click += (sender, e) => { if (AdapterPosition >= 0) { onEdit(AdapterPosition); } };
            }

            public void Update(UIGateway item)
            {
                name.Text = item.UITitle;
                // The configured badge and the setup status text are mutually exclusive, as are
                // the edit and setup buttons. For example, a configured gateway in setup mode
                // shows the badge and the setup button only.
                UXSupport.SetVisible(statusConfigured, item.IsConfigured, ViewStates.Gone);
                UXSupport.SetVisible(editButton, !isSetup, ViewStates.Gone);
                UXSupport.SetVisible(statusSetup, !item.IsConfigured, ViewStates.Gone);
                UXSupport.SetVisible(setupButton, isSetup, ViewStates.Gone);
            }
        }
    }
}
