// Stand-in for Android.Support.V7.Widget.RecyclerView (support library): the adapter's items bound into child views, no scrolling.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;

        Adapter adapter;
        List<ViewHolder> holders = new List<ViewHolder>();
        bool layoutPending;

        public RecyclerView(Context context) : base(context)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool HasFixedSize { get; set; }

        LayoutManager layoutManager;

        public void SetLayoutManager(LayoutManager layout)
        {
            layoutManager = layout;
            ScheduleLayout();
        }

        public void SetAdapter(Adapter newAdapter)
        {
            adapter?.Views.Remove(this);
            foreach (var holder in holders)
            {
                holder.Position = NoPosition;
            }
            holders.Clear();
            RemoveAllViews();
            adapter = newAdapter;
            adapter?.Views.Add(this);
            ScheduleLayout();
        }

        readonly List<ItemDecoration> decorations = new List<ItemDecoration>();

        /// <summary>
        /// Decorations are only kept in this list and never asked for offsets or drawn, unlike
        /// Android, which calls GetItemOffsets for each child during layout.
        /// </summary>
        public void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);

        public ViewHolder FindViewHolderForAdapterPosition(int position) => holders.FirstOrDefault(h => h.Position == position);

        public int GetChildAdapterPosition(View child) => holders.FirstOrDefault(h => h.ItemView == child)?.Position ?? NoPosition;

        // Binds on the UI thread's next turn, as Android's layout pass does after a change.
        void ScheduleLayout()
        {
            if (!layoutPending && adapter != null && layoutManager != null)
            {
                layoutPending = true;
                Android.App.Application.SynchronizationContext.Post(_ => Populate(), null);
            }
        }

        // Every item gets a holder (of its view type, reused when one is free) bound to its position.
        void Populate()
        {
            layoutPending = false;
            if (adapter == null || layoutManager == null)
            {
                return;
            }
            var free = holders.ToLookup(h => h.ItemViewType).ToDictionary(g => g.Key, g => new Queue<ViewHolder>(g));
            holders = new List<ViewHolder>();
            RemoveAllViews();
            // Every position from 0 to ItemCount is created and bound in one pass, unlike Android,
            // whose layout manager binds only the items that fit on screen.
            for (var position = 0; position < adapter.ItemCount; position++)
            {
                var type = adapter.GetItemViewType(position);
                var holder = free.TryGetValue(type, out var queue) && queue.Count > 0 ? queue.Dequeue() : adapter.CreateViewHolder(this, type);
                holder.Position = position;
                adapter.OnBindViewHolder(holder, position);
                holders.Add(holder);
                AddView(holder.ItemView);
            }
            foreach (var holder in free.Values.SelectMany(q => q))
            {
                holder.Position = NoPosition;
            }
        }

        internal override void DescribeState(List<string> parts) => parts.Add(holders.Count + " items");

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Views = new List<RecyclerView>();

            public abstract int ItemCount { get; }

            public virtual int GetItemViewType(int position) => 0;

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            internal ViewHolder CreateViewHolder(ViewGroup parent, int viewType)
            {
                var holder = OnCreateViewHolder(parent, viewType);
                holder.ItemViewType = viewType;
                return holder;
            }

            // Each change rebinds every item on the UI thread's next turn.
            public void NotifyDataSetChanged() => Views.ForEach(v => v.ScheduleLayout());

            /// <summary>
            /// The position is ignored and every item is rebound, unlike Android, which rebinds
            /// only the item at that position.
            /// </summary>
            public void NotifyItemChanged(int position) => NotifyDataSetChanged();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView), "itemView may not be null");
            }

            public View ItemView { get; }

            internal int Position { get; set; } = NoPosition;

            public int AdapterPosition => Position;

            public int ItemViewType { get; internal set; }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state)
            {
                outRect.Set(0, 0, 0, 0);
            }
        }

        public class State : Java.Lang.Object
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context)
        {
        }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
        }

        // Items are bound in one column here: the spans are not laid out.
        public void SetSpanSizeLookup(SpanSizeLookup lookup)
        {
        }

        public abstract class SpanSizeLookup : Java.Lang.Object
        {
            public abstract int GetSpanSize(int position);
        }
    }
}
