/*
 * Lets adapters report taps as typed events. Subclasses call OnClick or OnLongClick with a
 * position, GetItem turns that position into the item, and ItemClick or ItemLongClick subscribers
 * receive the item, the position and an optional data object in RecyclerClickEventArgs.
 */
using System;
using Android.Support.V7.Widget;

namespace GarlaVia
{
    public abstract class BaseRecycleViewAdapter<T> : RecyclerView.Adapter
    {
        public interface IUpdatableViewHolder
        {
            void Update(T item);
        }

        public event EventHandler<RecyclerClickEventArgs<T>> ItemClick;
        public event EventHandler<RecyclerClickEventArgs<T>> ItemLongClick;

        public abstract T GetItem(int position);

        protected void OnClick(int position)
        {
            OnClick(position, null);
        }

        protected void OnClick(int position, object data)
        {
            // With no subscriber, the null-conditional call skips its arguments as well, so
            // GetItem is not called.
            ItemClick?.Invoke(this, new RecyclerClickEventArgs<T>(GetItem(position), position, data));
        }

        protected void OnLongClick(int position, object data)
        {
            ItemLongClick?.Invoke(this, new RecyclerClickEventArgs<T>(GetItem(position), position, data));
        }
    }

    public class RecyclerClickEventArgs<T> : EventArgs
    {
        public RecyclerClickEventArgs(T item, int position, object data)
        {
            Item = item;
            Position = position;
            Data = data;
        }

        public T Item { get; }
        public int Position { get; }
        public object Data { get; }
    }
}
