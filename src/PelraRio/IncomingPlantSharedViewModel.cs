/*
 * Lists the incoming plant shares still in Pending status as UIPlantShared rows, newest LastUpdate
 * first, read from App.ShareStore. IsBusy keeps refreshes from overlapping. A failure is
 * swallowed, so the previous Items stay, while OnModelChanged still fires.
 */
using GarlaVia;
using GarlaVia.Model;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelraRio
{
    public class IncomingPlantSharedViewModel : UIListItemViewModel
    {
        protected async override Task ExecuteUpdateItems()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var plantsShared = await App.ShareStore.GetIncomingPlantsShared();
                var incomingSharedPlants = plantsShared.Where(y => y.Status == PlantSharedStatus.Pending).OrderByDescending(y => y.LastUpdate);

                var items = new List<IUIListItem>();
                foreach (PlantShared p in incomingSharedPlants)
                {
                    items.Add(new UIPlantShared(p, null));
                }

                this.Items = items;
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
            this.OnModelChanged();
        }
    }
}
