/*
 * Builds the settings menu for a plant from a static list of eight entries, narrowed by the
 * plant's permission flags. The UpdateItems command runs ExecuteUpdateItems, which chains Where
 * filters over the list, turns the result into an array, assigns it to Items and notifies
 * listeners. The plant argument must be non-null because its flags are read directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio
{
    public class PlantSettingsViewModel : GarlaVia.UIModelBase, GarlaVia.IUIListItemViewModel
    {
        public PlantSettingsViewModel()
        {
            // Items starts empty so a view can bind to it before the first UpdateItems call.
            this.Items = new List<IUIListItem>();
            this.UpdateItems = new Command<GarlaVia.Model.Plant>(ExecuteUpdateItems);
        }

        public IList<IUIListItem> Items { get; protected set; }
        public Command<GarlaVia.Model.Plant> UpdateItems { get; }

        private async Task ExecuteUpdateItems(Plant plant)
        {
            IEnumerable<UIListItem<GarlaVia.MenuItemData>> items = PlantSettingsViewModel.menuItems;

            // Without edit rights only the delete row is kept; the later filters only drop other
            // Ids, so the result stays that single row whatever the other flags are.
            if (!plant.UserCanEdit)
            {
                items = items.Where(x => x.Id == "action-delete");
            }

            if (!plant.UserCanShare)
            {
                // Filters stack: a plant the user can edit but cannot share or manage gateways for
                // goes from eight entries to six.
                items = items.Where(x => x.Id != "action-share");
            }

            if (!plant.UserCanManageGateways)
            {
                items = items.Where(x => x.Id != "action-gateways");
            }

            if (!plant.UserCanManageTechs)
            {
                items = items.Where(x => x.Id != "action-tech-support");
            }

            // ToArray runs the deferred filter chain once, so Items is a fixed snapshot and the
            // static menuItems array is left unchanged.
            this.Items = items.ToArray();
            this.OnModelChanged();

            // No real asynchronous work happens; this await only satisfies the async signature.
            await Task.CompletedTask;
        }

        /// <summary>
        /// The Id strings are the keys the filters above match on, so renaming one here changes
        /// which rows the permission checks hide.
        /// </summary>
        static readonly UIListItem<GarlaVia.MenuItemData>[] menuItems = new[] {
            new UIListItem<GarlaVia.MenuItemData>()
            {
                Id = "action-appearance",
                UITitle = "action_appearance",
                UIText = "action_appearance_plant_subtitle",
                UIIcon = "ic_list_appearance",
                UIItemType = UIListItemType.LocalizableItem,
                UIAction = "ic_chevron_right",
            },
            new UIListItem<GarlaVia.MenuItemData>()
            {
                Id = "action-rooms",
                UITitle = "action_rooms",
                UIText = "action_rooms_subtitle",
                UIIcon = "ic_list_rooms",
                UIItemType = UIListItemType.LocalizableItem,
                UIAction = "ic_chevron_right",
            },
            new UIListItem<GarlaVia.MenuItemData>()
            {
                Id = "action-devices",
                UITitle = "action_devices",
                UIText = "action_devices_subtitle",
                UIIcon = "ic_list_devices",
                UIItemType = UIListItemType.LocalizableItem,
                UIAction = "ic_chevron_right",
            },
            new UIListItem<GarlaVia.MenuItemData>()
            {
                Id = "action-share",
                UITitle = "action_share",
                UIText = "action_share_subtitle",
                UIIcon = "ic_list_share",
                UIItemType = UIListItemType.LocalizableItem,
                UIAction = "ic_chevron_right",
            },
            new UIListItem<GarlaVia.MenuItemData>()
            {
                Id = "action-gateways",
                UITitle = "action_gateways",
                UIText = "action_gateways_subtitle",
                UIIcon = "ic_list_gateways",
                UIItemType = UIListItemType.LocalizableItem,
                UIAction = "ic_chevron_right",
            },
            new UIListItem<GarlaVia.MenuItemData>()
            {
                Id = "action-tech-support",
                UITitle = "action_tech_support",
                UIText = "action_tech_support_subtitle",
                UIIcon = "ic_list_technicians",
                UIItemType = UIListItemType.LocalizableItem,
                UIAction = "ic_chevron_right",
            },
            new UIListItem<GarlaVia.MenuItemData>()
            {
                Id = "spacer1",
                UIItemType = UIListItemType.Spacer,
            },
            new UIListItem<GarlaVia.MenuItemData>()
            {
                Id = "action-delete",
                UITitle = "action_delete",
                UIItemType = UIListItemType.LocalizableItemDelete,
            },
        };
    }
}
