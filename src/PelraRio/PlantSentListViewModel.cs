/*
 * Lists the outgoing shares of a single plant, newest first, after asking the API to check that
 * plant for share updates. A share is kept only when its plant exists locally. The new list
 * replaces Items only on success, and a call made while busy is ignored.
 */
using GarlaVia;
using GarlaVia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelraRio
{
    public class PlantSentListViewModel : UIModelBase
    {
        public IList<IUIListItem> Items;

        public Command<string> UpdatePlantSentList { get; }

        public PlantSentListViewModel()
        {
            UpdatePlantSentList = new Command<string>(ExecuteUpdatePlantSentList);
            Items = new List<IUIListItem>();
        }

        protected async Task ExecuteUpdatePlantSentList(string plantHandle)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                var items = new List<IUIListItem>();
                await App.Api.CheckOutgoingPlantSharedUpdates(plantHandle);
                List<Plant> plants = await App.PlantStore.GetPlants();
                List<PlantShared> plantsShared = await App.ShareStore.GetOutgoingPlantsShared();
                foreach (var plantShared in plantsShared.OrderByDescending(x => x.LastUpdate))
                {
                    // Every kept share has the same plantHandle, so the plant lookup below gives
                    // the same result on each pass. SingleOrDefault throws if two stored plants
                    // share the handle, and the catch then leaves the list unchanged.
                    if(plantShared.PlantHandle == plantHandle)
                    {
                        Plant plant = plants.SingleOrDefault(x => x.Handle == plantHandle);
                        if (plant != null)
                            items.Add(new UIPlantShared(plantShared, plant));
                    }
                }

                Items = items;
            }
            catch (Exception)
            { }
            finally
            {
                IsBusy = false;
            }

            OnModelChanged();
        }
    }
}
