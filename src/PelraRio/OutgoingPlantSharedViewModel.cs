/*
 * Rebuilds the list of plants this user has shared with others, newest share first. Each share is
 * paired with its locally stored plant, and shares whose plant is not stored are skipped. The list
 * is assigned only after every step succeeds, so a failure keeps the previous items;
 * OnModelChanged fires in both cases.
 */
using GarlaVia;
using GarlaVia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelraRio
{
    public class OutgoingPlantSharedViewModel : UIListItemViewModel
    {
        protected override async Task ExecuteUpdateItems()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                var items = new List<IUIListItem>();
                List<Plant> plants = await App.PlantStore.GetPlants();
                List<PlantShared> plantsShared = await App.ShareStore.GetOutgoingPlantsShared();
                foreach (var plantShared in plantsShared.OrderByDescending(x => x.LastUpdate))
                {
                    Plant plant = plants.SingleOrDefault(p => p.Handle == plantShared.PlantHandle);
                    if (plant != null)
                        items.Add(new UIPlantShared(plantShared, plant));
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
