/*
 * Selects plant shares for the logged-in user from the local database and splits them into
 * incoming and outgoing by comparing the sender email with the configured user email. It also
 * completes an import by stamping the plant with this client's id and key index. Both lists are
 * empty when no user is logged in.
 */
using GarlaVia;
using GarlaVia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelraRio
{
    public class ShareStore : IShareStore
    {
        public async Task<List<PlantShared>> GetIncomingPlantsShared()
        {
            List<PlantShared> sharedPlants = new List<PlantShared>();
            
            if (!App.Api.IsLoggedIn)
                return sharedPlants;

            var plantsShared = await App.Database.ListPlantsShared(App.Api.LoggedUserProfile.Id, null);
            // Keeps one share per plant, the one with the latest LastUpdate, then orders the
            // plants newest first: shares for plant A at times 1 and 5 and for B at 3 give [A@5,
            // B@3].
            var latestPerPlant =
                plantsShared
                .Where(IsIncomingPlantShared)
                .GroupBy(x => x.PlantHandle)
                .Select(x => x.OrderByDescending(p => p.LastUpdate))
                .Select(x => x.First())
                .OrderByDescending(x => x.LastUpdate);
            return latestPerPlant.ToList();
        }

        public async Task<List<PlantShared>> GetOutgoingPlantsShared()
        {
            if (!App.Api.IsLoggedIn)
                return Enumerable.Empty<PlantShared>().ToList();

            var plantsShared = await App.Database.ListPlantsShared(App.Api.LoggedUserProfile.Id, null);
            return plantsShared.Where(IsOutgoingPlantShared).ToList();
        }

        private bool IsIncomingPlantShared(PlantShared plantShared)
        {
            if (plantShared.Status == PlantSharedStatus.Disabled)
                return false;
            if (plantShared.SenderEmail == App.Configuration.UserEmail)
                return false;
            return true;
        }

        private bool IsOutgoingPlantShared(PlantShared plantShared)
        {
            if (plantShared.Status == PlantSharedStatus.Disabled)
                return false;
            if (plantShared.SenderEmail != App.Configuration.UserEmail)
                return false;
            // Drops shares sent to oneself using a case-insensitive compare, so recipient "USER"
            // and sender "user" count as the same address.
            return plantShared.RecipientEmail?.ToUpperInvariant() != plantShared.SenderEmail?.ToUpperInvariant();
        }

        /// <summary>
        /// Returns false when the plant is not in the database; otherwise keyIndex is saved as its
        /// ClientSerial.
        /// </summary>
        public async Task<bool> FinalizeImportPlantShared(PlantShared plantShared, int keyIndex)
        {
            Plant plant = await App.Database.LoadPlant(plantShared.PlantHandle);
            if (plant == null)
                return false;

            plant.ClientId = App.Configuration.ClientId;
            plant.ClientSerial = keyIndex;
            await App.Database.UpdatePlant(plant);
            return true;
        }
    }

}
