/*
 * Base list view model that starts with an empty item list and an UpdateItems command bound to the
 * subclass's ExecuteUpdateItems.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarlaVia
{
    public abstract class UIListItemViewModel : UIModelBase, IUIListItemViewModel
    {
        protected abstract Task ExecuteUpdateItems();

        protected UIListItemViewModel()
        {
            Items = new List<IUIListItem>();
            UpdateItems = new Command(ExecuteUpdateItems);
        }

        public IList<IUIListItem> Items { get; protected set; }
        public Command UpdateItems { get; }

        /// <summary>
        /// Computed on each read, and no change notification is raised for it.
        /// </summary>
        public bool HasItems => Items.Count > 0;
    }
}
