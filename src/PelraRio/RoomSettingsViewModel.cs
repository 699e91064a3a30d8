/*
 * Supplies the fixed settings menu for a room. ExecuteUpdateItems assigns one shared static array
 * to Items: appearance and devices rows with chevrons, a spacer and a remove row. It then raises
 * the model-changed notification. Nothing is filtered and no per-room state exists, so every
 * instance shows the same four entries.
 */
using System.Threading.Tasks;
using GarlaVia;

namespace PelraRio
{
    public class RoomSettingsViewModel : UIListItemViewModel
    {
        protected async override Task ExecuteUpdateItems()
        {
            // The same static array object is given to every instance, so any change made to an
            // entry through Items is seen by all of them.
            this.Items = RoomSettingsViewModel.items;
            this.OnModelChanged();

            // No real asynchronous work happens; awaiting a completed task only satisfies the
            // async override.
            await Task.CompletedTask;
        }

        public RoomSettingsViewModel()
        {
        }

        static readonly UIListItem<MenuItemData>[] items = new[] {
            new UIListItem<MenuItemData>()
            {
                Id = "action-appearance",
                UITitle = "action_appearance",
                UIText = "action_appearance_room_subtitle",
                UIIcon = "ic_list_appearance",
                UIItemType = UIListItemType.LocalizableItem,
                UIAction = "ic_chevron_right",
            },
            new UIListItem<MenuItemData>()
            {
                Id = "action-devices",
                UITitle = "action_devices",
                UIText = "action_devices_subtitle",
                UIIcon = "ic_list_devices",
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
                UITitle = "action_remove",
                UIItemType = UIListItemType.LocalizableItemDelete,
            },
        };
    }
}
