using System;
using System.Collections.Generic;
using GarlaVia;

namespace PelraRio
{
    // this is the viewmodel for the current page (the main list view, can have a room or empty handle)

    public sealed class MainViewModel : IUIListItemViewModel, IDisposable
    {
        /// <summary>
        /// Owns no data itself. Items and change events come from the factory, filtered by handle.
        /// </summary>
        private readonly MainViewModelFactory parent;
        private readonly string handle;

        public MainViewModel(MainViewModelFactory parent, string handle)
        {
            this.parent = parent;
            this.handle = handle;

            this.parent.ModelChanged += HandleModelChanged;
            this.parent.ItemChanged += HandleItemChanged;
        }

        // handles updates sent by the viewModelFactory and
        // send updates if the handle is null or matches our handle
        private void HandleModelChanged(object sender, ModelChangedEventArgs e)
        {
            // A null handle is a broadcast that reaches every view model. Otherwise only the
            // matching handle forwards it.
            if (e.Handle == null || e.Handle == handle)
            {
                ModelChanged?.Invoke(this, e);
            }
        }

        // handles updates sent by the viewModelFactory and
        // send updates if the handle is null or matches our handle
        private void HandleItemChanged(object sender, ItemChangedEventArgs<IUIListItem> e)
        {
            if (e.Handle == null || e.Handle == handle)
            {
                ItemChanged?.Invoke(this, e);
            }
        }

        public IList<IUIListItem> Items
        {
            get
            {
                // Re-fetched from the factory on every access, never cached here.
                return parent.GetItems(handle);
            }
        }

        #region IUIListItemViewModel

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        public event EventHandler<ItemChangedEventArgs<IUIListItem>> ItemChanged;

        public void Dispose()
        {
            // Without this the factory would keep forwarding events to, and keep referencing, a
            // disposed view model.
            parent.ModelChanged -= HandleModelChanged;
            parent.ItemChanged -= HandleItemChanged;
        }
        #endregion
    }
}
