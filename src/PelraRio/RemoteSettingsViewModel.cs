/*
 * Builds the settings menu for one remote from four static entries. Entries are dropped according
 * to flags fixed in the constructor and the remote passed to UpdateItemsForRemote. The result is
 * turned into an array, assigned to Items and announced through OnModelChanged, and HasItems
 * reports whether any entry is left.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio
{
    public class RemoteSettingsViewModel : GarlaVia.UIModelBase, GarlaVia.IUIListItemViewModel
    {
        /// <summary>
        /// When false, both the spacer and the remove row are hidden, so no empty gap is left above
        /// the missing remove row.
        /// </summary>
        private readonly bool includeRemoveItem;
        private readonly bool canUpdateFirmware;

        public RemoteSettingsViewModel(bool includeRemoveItem = false, bool canUpdateFirmware = false)
        {
            this.Items = new List<IUIListItem>();
            this.UpdateItemsForRemote = new Command<GarlaVia.Model.Remote>(ExecuteUpdateItemsForRemote);
            this.includeRemoveItem = includeRemoveItem;
            this.canUpdateFirmware = canUpdateFirmware;
        }

        public IList<IUIListItem> Items { get; private set; }
        public Command<Remote> UpdateItemsForRemote { get; }

        public bool HasItems { get => this.Items.Count > 0; }
        
        static readonly UIListItem<GarlaVia.MenuItemData>[] modelItems = new[] {
            new UIListItem<MenuItemData>()
            {
                Id = "action-appearance",
                UITitle = "action_appearance",
                UIText = "action_appearance_remote_subtitle",
                UIIcon = "ic_list_appearance",
                UIItemType = UIListItemType.LocalizableItem,
                UIAction = "ic_chevron_right",
            },
            new UIListItem<MenuItemData>()
            {
                Id = "action-update",
                UITitle = "action_updates",
                UIText = "action_updates_remote_subtitle",
                UIIcon = "ic_list_technicians",
                UIItemType = UIListItemType.LocalizableItem,
                UIAction = "ic_chevron_right",
            },
            new UIListItem<MenuItemData>()
            {
                Id = "spacer1",
                UIItemType = UIListItemType.Spacer,
            },
            new UIListItem<MenuItemData>()
            {
                Id = "action-delete",
                UITitle = "action_remove_remote",
                UIItemType = UIListItemType.LocalizableItemDelete,
            },
        };

        /// <summary>
        /// Not async; it works synchronously and returns a completed task. remote must be non-null
        /// because its IsLinkedToVirtualButton flag is read.
        /// </summary>
        protected Task ExecuteUpdateItemsForRemote(Remote remote)
        {
            IEnumerable<UIListItem<GarlaVia.MenuItemData>> items = RemoteSettingsViewModel.modelItems;

            if (!this.includeRemoveItem)
            {
                // Filters by item type rather than Id, so any spacer or delete entry added to
                // modelItems is hidden as well.
                items = items.Where(x => x.UIItemType != UIListItemType.LocalizableItemDelete && x.UIItemType != UIListItemType.Spacer);
            }

            // With the default constructor both filters apply: four entries drop to appearance
            // only, and HasItems stays true.
            if (remote.IsLinkedToVirtualButton || !this.canUpdateFirmware)
            {
                items = items.Where(x => x.Id != "action-update");
            }

            // ToArray fixes the filtered result, so Items does not change if the flags were read
            // again later.
            this.Items = items.ToArray();
            this.OnModelChanged();
            return Task.CompletedTask;
        }
    }
}
