/*
 * Base for bindable models. SetProperty stores a value and raises PropertyChanged only when the
 * value differs, and IsBusy uses it. A separate ModelChanged event reports wider changes. The
 * event argument classes carry an optional handle, and for item events also the item and its
 * position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GarlaVia
{
    public abstract class UIModelBase : INotifyPropertyChanged
    {
        private bool isBusy = false;

        protected UIModelBase()
        {
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        /// <summary>
        /// Equal values return false with no side effects. Otherwise the order is store, then
        /// onChanged, then PropertyChanged, so handlers see the new value. CallerMemberName fills
        /// in the calling property's name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event EventHandler<ModelChangedEventArgs> ModelChanged;
        /// <summary>
        /// Always sends a null handle.
        /// </summary>
        protected void OnModelChanged()
        {
            ModelChanged?.Invoke(this, new ModelChangedEventArgs());
        }
    }

    public class ModelChangedEventArgs : EventArgs
    {
        public ModelChangedEventArgs() 
            : this(null)
        { }

        public ModelChangedEventArgs(string handle)
        {
            Handle = handle;
        }

        public string Handle { get; }
    }

    public class ItemChangedEventArgs<T> : EventArgs
    {
        public ItemChangedEventArgs(T item, int position)
            : this(item, null, position)
        {
        }

        public ItemChangedEventArgs(T item, string handle, int position)
        {
            Item = item;
            Handle = handle;
            Position = position;
        }

        public T Item { get; }
        public string Handle { get; }
        public int Position { get; }
    }
}
