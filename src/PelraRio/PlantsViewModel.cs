/*
 * Fills the shared item list with UIPlant entries, one for each stored plant. ExecuteUpdateItems
 * includes every plant, while UpdateEditableItems keeps only those the user can edit. Each plant
 * needs four awaited store calls, made one after another. SelectItem maintains single selection
 * across Items, and both loaders are skipped while IsBusy is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio {

    public class PlantsViewModel : UIListItemViewModel
    {
        
        
        public Command UpdateEditableItems { get; }
        public Command UpdateShareableItems { get; }
        
        
        public PlantsViewModel() {
            UpdateEditableItems = new Command(ExecuteUpdateEditableItems);
            UpdateShareableItems = new Command(ExecuteUpdateShareableItems);
        }

        /// <summary>
        /// The new list is built completely before it is assigned to Items, so a failure partway
        /// through leaves the previous list in place. The exception is discarded, but listeners are
        /// still notified.
        /// </summary>
        protected override async Task ExecuteUpdateItems() {
            List<IUIListItem> items = new List<IUIListItem>();
            if (!IsBusy) {
                IsBusy = true;
                try {
                    List<Plant> plants = await App.PlantStore.GetPlants();
                    foreach (Plant plant in plants) {
                        PlantSettings settings = await App.PlantStore.GetPlantSettings(plant.Handle);
                        int rooms = await App.PlantStore.GetRoomsCount(plant.Handle);
                        int devices = await App.PlantStore.GetRemoteDevicesCountByPlant(plant.Handle);
                        int scenarios = await App.PlantStore.GetRemoteScenariosCountByPlant(plant.Handle);
                        items.Add(new UIPlant(plant, settings, rooms, devices, scenarios));
                    }
                    Items = items;
                }
                catch (Exception) {}
                finally {
                    IsBusy = false;
                }
                OnModelChanged();
            }
        }

        
        /// <summary>
        /// Settings and counts are fetched for every plant, including those later dropped by the
        /// UserCanEdit filter. With three plants of which one is editable, twelve store calls are
        /// made and Items ends up with one entry.
        /// </summary>
        protected async Task ExecuteUpdateEditableItems()
        {
            if (!IsBusy) {
                IsBusy = true;
                try { 
                    List<IUIListItem> items = new List<IUIListItem>();

                    List<Plant> plants = await App.PlantStore.GetPlants();
                    foreach (Plant plant in plants) {
                        PlantSettings settings = await App.PlantStore.GetPlantSettings(plant.Handle);
                        int rooms = await App.PlantStore.GetRoomsCount(plant.Handle);
                        int devices = await App.PlantStore.GetRemoteDevicesCountByPlant(plant.Handle);
                        int scenarios = await App.PlantStore.GetRemoteScenariosCountByPlant(plant.Handle);
                        if (plant.UserCanEdit) {
                            items.Add(new UIPlant(plant, settings, rooms, devices, scenarios));
                        }
                    }
                    Items = items;
                } 
                catch (Exception) {}
                finally {
                    IsBusy = false;
                }
                OnModelChanged();
            }
        }

        protected async Task ExecuteUpdateShareableItems()
        {
        }
        
        /// <summary>
        /// Listeners are notified only when a selection state actually changes. With A selected,
        /// choosing B clears A, sets B and notifies once. Choosing A again changes nothing and
        /// sends no notification. Passing null clears the current selection. The comparison with
        /// the active item is by reference, and more than one selected item makes SingleOrDefault
        /// throw.
        /// </summary>
        public void SelectItem(IUIListItem item)
        {
            bool modelChanged = false;
            
            var _active = Items.SingleOrDefault(_ => _.UISelectedState);
            
            // Deactivate old active only if it differs from the one to activate
            if (_active != null && _active != item) {
                modelChanged = true;
                _active.UISelectedState = false;
            }
            
            if (item != null && !item.UISelectedState) {
                modelChanged = true;
                item.UISelectedState = true;
            }

            if (modelChanged) {
                OnModelChanged();
            }
        }
        
    }

}
