/*
 * Binds the incoming-share view model to a RecyclerView using the receive-list row layout. The
 * adapter redraws on every ModelChanged event through the activity's UI thread and passes row
 * clicks on through the base OnClick. Each row shows the item's title and a line built from the
 * last update date and the sender.
 */
using System;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
    public class UIIncomingPlantSharedAdapter : BaseRecycleViewAdapter<IUIListItem>
    {
        private readonly Activity activity;
        private readonly IncomingPlantSharedViewModel viewModel;

        public UIIncomingPlantSharedAdapter(Activity activity, IncomingPlantSharedViewModel viewModel)
        {
            this.activity = activity;
            this.viewModel = viewModel;
            this.viewModel.ModelChanged += (sender, args) =>
            {
                this.activity?.RunOnUiThread(() =>
                {
                    this.NotifyDataSetChanged();
                });
            };
        }

        /// <summary>
        /// A null Items list counts as zero rows.
        /// </summary>
        public override int ItemCount => viewModel.Items?.Count ?? 0;

        public override IUIListItem GetItem(int position)
        {
            if (position < 0 || position >= viewModel.Items.Count)
            {
                return null;
            }
            return viewModel.Items[position];
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new UIShareViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.cardview_share_receive_list_row, parent, false), OnClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            IUIListItem item = viewModel.Items[position];
            if (holder is IUpdatableViewHolder updatableHolder)
            {
                updatableHolder.Update(item);
            }
        }
    }

    public class UIShareViewHolder : RecyclerView.ViewHolder, BaseRecycleViewAdapter<IUIListItem>.IUpdatableViewHolder
    {
        private TextView title;
        private TextView text;

        public UIShareViewHolder(View itemView, Action<int> onClick) : base(itemView)
        {
            itemView.Clickable = true;
            // Clicks on a holder with no adapter position (a negative value) are ignored.
            itemView.Click += (sender, e) => { if (AdapterPosition >= 0) { onClick(AdapterPosition); } };
            this.title = itemView.FindViewById<TextView>(Resource.Id.title);
            this.text = itemView.FindViewById<TextView>(Resource.Id.subtitle);
        }

        public void Update(IUIListItem item)
        {
            UIPlantShared plantShared = item as UIPlantShared;
            title.Text = item.UITitle;
            // The sender shows as the email alone when the full name is blank; otherwise it is the
            // full name followed by the email in angle brackets.
            string senderName = string.IsNullOrWhiteSpace(plantShared.PlantShared.SenderFullName) ? plantShared.PlantShared.SenderEmail : plantShared.PlantShared.SenderFullName + " <" + plantShared.PlantShared.SenderEmail + ">";
            // LastUpdate must be set, because Value is read without a check.
            string lastUpdateDate = plantShared.PlantShared.LastUpdate.Value.ToShortDateString();
            string listText = UXSupport.GetFormattedText(ItemView.Context, Resource.String.list_receive_item_text, lastUpdateDate, senderName);
            text.Text = listText;
        }
    }
}
