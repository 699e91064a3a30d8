// Stand-in for Android.Support.V4.View (support library): ViewPager with its PagerAdapter, GravityCompat.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.View
{
    public static class GravityCompat
    {
        public const int Start = 0x800003, End = 0x800005;
    }

    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);

        public virtual void StartUpdate(ViewGroup container)
        {
        }

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new NotSupportedException("Required method instantiateItem was not overridden");

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => throw new NotSupportedException("Required method destroyItem was not overridden");

        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
        }

        public virtual void FinishUpdate(ViewGroup container)
        {
        }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
    }

    // Keeps the current page and one on each side instantiated, as Android's default offscreen limit does.
    public class ViewPager : ViewGroup
    {
        PagerAdapter adapter;
        readonly Dictionary<int, Java.Lang.Object> items = new Dictionary<int, Java.Lang.Object>();
        int current;

        public ViewPager(Context context) : base(context)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                {
                    adapter.StartUpdate(this);
                    foreach (var item in items)
                    {
                        adapter.DestroyItem(this, item.Key, item.Value);
                    }
                    adapter.FinishUpdate(this);
                    items.Clear();
                }
                adapter = value;
                current = 0;
                // The first pages come with the first layout pass, after the caller's turn on the UI thread.
                Android.App.Application.SynchronizationContext.Post(_ => { if (adapter == value) Populate(); }, null);
            }
        }

        public int CurrentItem
        {
            get => current;
            set => SetCurrentItem(value, false);
        }

        /// <summary>
        /// smoothScroll is ignored in this stub: the page changes at once and PageSelected fires
        /// right away, while Android animates the scroll when it is true.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count <= 0)
            {
                return;
            }
            item = Math.Clamp(item, 0, adapter.Count - 1);
            if (item != current)
            {
                current = item;
                Populate();
                PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
            }
        }

        void Populate()
        {
            if (adapter == null)
            {
                return;
            }
            adapter.StartUpdate(this);
            foreach (var stale in items.Where(i => Math.Abs(i.Key - current) > 1).ToList())
            {
                adapter.DestroyItem(this, stale.Key, stale.Value);
                items.Remove(stale.Key);
            }
            for (var position = Math.Max(0, current - 1); position <= Math.Min(adapter.Count - 1, current + 1); position++)
            {
                if (!items.ContainsKey(position))
                {
                    items[position] = adapter.InstantiateItem(this, position);
                }
            }
            if (items.TryGetValue(current, out var primary))
            {
                adapter.SetPrimaryItem(this, current, primary);
            }
            adapter.FinishUpdate(this);
        }

        // Stand-in only: the pager and the page on screen.
        public override IEnumerable<Android.Views.View> Tree() =>
            new[] { (Android.Views.View)this }.Concat(Children.Where(c => items.TryGetValue(current, out var item) && adapter.IsViewFromObject(c, item)).ToList().SelectMany(c => c.Tree()));

        internal override void DescribeState(List<string> parts) => parts.Add($"page {current + 1}/{adapter?.Count ?? 0}");
    }
}
