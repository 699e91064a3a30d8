/*
 * Wraps a PlantShared item and exposes a LoadPlantData command. When the command runs while the
 * model is not busy, it fetches the plant and its rooms from App.PlantStore and then raises a
 * model-change notification.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio  {
    public class NewPlantViewModel : GarlaVia.UIModelBase {
    
        public PlantShared Item { get; }

        public Command<string> LoadPlantData;
        
        public NewPlantViewModel(PlantShared item) {
            this.Item = item;
            this.LoadPlantData = new Command<string>(ExecuteLoadData);
        }

        private async Task ExecuteLoadData(string plantHandle) {
            // A call made while IsBusy is set returns at once without notifying. Any exception
            // from the store is discarded, and the notification still fires after IsBusy is reset.
            if (!IsBusy) {
                IsBusy = true;
                try {
                    Plant plant = await App.PlantStore.GetPlant(plantHandle);
                    int rooms = (await App.PlantStore.GetRooms(plant.Handle)).Count();
                }
                catch (Exception) {}
                finally {
                    IsBusy = false;
                }
                OnModelChanged();
            }
        }
    }

}
