/*
 * Holds one UIPlant for display and exposes three commands. Clear drops it, Load builds it from
 * the plant, its settings and its room, device and scenario counts, and Update saves a new name
 * and icon and then reloads. All three share the IsBusy flag as a guard, so a command issued while
 * another is running does nothing.
 */
using System;
using System.Threading.Tasks;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio  {

    public class PlantViewModel : UIModelBase {


        public UIPlant Item { get; set; }

        public Command ClearCommand;
        public Command<string> LoadPlantCommand;
        public Command<PlantUpdateData> UpdatePlantCommand;
        
        
        public PlantViewModel() {
            this.ClearCommand = new Command(ExecuteClear);
            this.LoadPlantCommand = new Command<string>(ExecuteLoadData);
            this.UpdatePlantCommand = new Command<PlantUpdateData>(ExecuteUpdateData);
        }
        

        /// <summary>
        /// Runs synchronously and returns a completed task so that it fits the Command signature.
        /// Item becomes null and listeners are notified.
        /// </summary>
        private Task ExecuteClear() {
            if (!IsBusy) {
                IsBusy = true;
                this.Item = null;
                IsBusy = false;
                OnModelChanged();
            }
            return Task.CompletedTask;
        }
        
        
        /// <summary>
        /// Each store call is awaited in turn, and Item is replaced only after all five succeed. If
        /// any call throws, the exception is discarded, Item keeps its previous value, and
        /// OnModelChanged still fires.
        /// </summary>
        private async Task ExecuteLoadData(string plantHandle)
        {
            if (!IsBusy) {
                IsBusy = true;
                try {
                    Plant plant = await App.PlantStore.GetPlant(plantHandle);
                    PlantSettings settings = await App.PlantStore.GetPlantSettings(plant.Handle);
                    int rooms = await App.PlantStore.GetRoomsCount(plant.Handle);
                    int devices = await App.PlantStore.GetRemoteDevicesCountByPlant(plant.Handle);
                    int scenarios = await App.PlantStore.GetRemoteScenariosCountByPlant(plantHandle);
                    this.Item = new UIPlant(plant, settings, rooms, devices, scenarios);
                }
                catch (Exception) {}
                finally {
                    IsBusy = false;
                }
                OnModelChanged();
            }
        }


        /// <summary>
        /// Settings are saved first. IsBusy is then cleared by hand so that the guard in
        /// ExecuteLoadData lets the reload run; without that step the reload would return at once
        /// and Item would stay stale. The reload does its own notification. A failure while saving
        /// skips the reload entirely.
        /// </summary>
        private async Task ExecuteUpdateData(PlantUpdateData args) {
            if (!IsBusy) {
                IsBusy = true;
                try {
                    // Update Plant
                    await App.PlantStore.UpdatePlantSettings(args.Handle, args.Name, args.Icon);
                    IsBusy = false;
                    // Reload UI model
                    await ExecuteLoadData(args.Handle);
                }
                catch (Exception) {}
                finally {
                    IsBusy = false;
                }
            }
        }

    }


    /// <summary>
    /// Carries the plant handle, fixed at construction, together with the new name and icon passed
    /// to UpdatePlantSettings.
    /// </summary>
    public class PlantUpdateData {
        public PlantUpdateData(string handle) {
            Handle = handle;
        }
        
        public String Handle  { get; private set; }
        
        public String Name { get; set; }
        public String Icon { get; set; }
    }
    
}
