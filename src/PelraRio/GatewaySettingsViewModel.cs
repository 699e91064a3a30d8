/*
 * Supplies the fixed settings menu for a gateway screen. ExecuteUpdateItems points Items at one
 * shared static array of five entries and raises the model-changed notification. The entries are
 * appearance, devices and about rows with a chevron, then a spacer and a delete row. No filtering
 * happens and no per-instance state exists, so every instance shows the same array object.
 */
using System.Threading.Tasks;
using GarlaVia;

namespace PelraRio
{
    public class GatewaySettingsViewModel : UIListItemViewModel
    {
        protected async override Task ExecuteUpdateItems()
        {
            // Assigns the static array itself, since arrays are reference types, so any change
            // made to an entry through Items is seen by every instance.
            this.Items = GatewaySettingsViewModel.items;
            this.OnModelChanged();

            // No real asynchronous work happens here; awaiting a completed task only satisfies the
            // async override.
            await Task.CompletedTask;
        }


        public GatewaySettingsViewModel()
        {
        }

        static readonly UIListItem<MenuItemData>[] items = new[] {
            new UIListItem<MenuItemData>()
            {
                Id = "action-appearance",
                UITitle = "action_name",
                UIText = "action_appearance_gateway_subtitle",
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
                Id = "action-about",
                UITitle = "action_about",
                UIText = "action_about_subtitle",
                UIIcon = "ic_list_info",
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
