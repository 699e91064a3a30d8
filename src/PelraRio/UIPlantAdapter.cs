/*
 * Feeds a RecyclerView with the plant list held by PlantsViewModel. Each plant is drawn as a row
 * showing its title, its room and device counts and an icon. The adapter redraws the whole list
 * whenever the view model raises ModelChanged, and each row's view holder passes taps to OnClick
 * with the row position.
 */
using Android.App;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using GarlaVia;
using Android.Media;
using System;

namespace PelraRio
{
	public class UIPlantAdapter : BaseRecycleViewAdapter<IUIListItem>
	{
		private readonly Activity activity;
		private readonly PlantsViewModel viewModel;

		public UIPlantAdapter(Activity activity, PlantsViewModel viewModel)
		{
			this.activity = activity;
			this.viewModel = viewModel;
			this.viewModel.ModelChanged += (object sender, ModelChangedEventArgs args) =>
			{
				if (this.activity != null)
				{
					// UIWorker threads call here, need to update on the UI. 
					this.activity.RunOnUiThread(() =>
					{
						NotifyDataSetChanged();
					});
				}
			};
		}

		/// <summary>
		/// A null Items list counts as empty instead of throwing.
		/// </summary>
		public override int ItemCount => viewModel.Items?.Count ?? 0;

		public override IUIListItem GetItem(int position)
		{
			// Out-of-range positions return null rather than throwing.
			if (position >= 0 && position < viewModel.Items.Count)
			{
				return viewModel.Items[position];
			}
			return null;
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			return new UIPlantViewHolder(
				LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_plant, parent, false),
				OnClick);
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var item = viewModel.Items[position];

			if (holder is IUpdatableViewHolder vh)
			{
				vh.Update(item);
			}
		}
	}
	public class UIPlantViewHolder : RecyclerView.ViewHolder, BaseRecycleViewAdapter<IUIListItem>.IUpdatableViewHolder
	{
		private ImageView action;
		private ImageView icon;
		private TextView title;
		private TextView text1;
		private TextView text2;

		public UIPlantViewHolder(View itemView, Action<int> onClick) : base(itemView)
		{
			itemView.Clickable = true;
			itemView.Click += (object sender, EventArgs e) =>
			{
				// AdapterPosition is -1 (RecyclerView.NoPosition) while the row is being removed
				// or laid out again, so taps at that moment are ignored.
				if (AdapterPosition >= 0)
				{
					onClick(AdapterPosition);
				}
			};

			this.icon = itemView.FindViewById<ImageView>(Resource.Id.icon);
			this.action = itemView.FindViewById<ImageView>(Resource.Id.imageViewAction);
			this.title = itemView.FindViewById<TextView>(Resource.Id.title);
			this.text1 = itemView.FindViewById<TextView>(Resource.Id.text_1);
			this.text2 = itemView.FindViewById<TextView>(Resource.Id.text_2);
		}

		public void Update(IUIListItem item)
		{
			UIPlant plant = item as UIPlant;

			title.Text = item.UITitle;
			// Each count is passed twice, because Android quantity strings take one count to pick
			// the plural form and further arguments to fill in the text.
			text1.Text = UXSupport.GetFormattedText(this.ItemView.Context, Resource.Plurals.plant_form_stats_room, plant.RoomCount, plant.RoomCount);
			text2.Text = UXSupport.GetFormattedText(this.ItemView.Context, Resource.Plurals.plant_form_stats_device, plant.DeviceCount, plant.DeviceCount);


			// The small variant of the item's icon is looked up by name; for example, an icon
			// named "house" looks for "house_small". A positive id means the drawable was found.
			// Otherwise the icon is hidden, but it keeps its space because the hidden state is
			// Invisible.
			int resourceId = UXSupport.GetDrawableResourceId(this.ItemView.Context, item.UIIcon + "_small");
			if (resourceId > 0)
			{
				icon.SetImageResource(resourceId);
				UXSupport.SetVisible(icon, true, ViewStates.Invisible);
			}
			else
			{
				UXSupport.SetVisible(icon, false, ViewStates.Invisible);
			}
		}
	}
}
