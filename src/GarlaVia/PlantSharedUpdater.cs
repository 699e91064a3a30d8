/*
 * Merges a list of shared-plant records received from the API into the local database. For each
 * record, it loads the local copy by handle or creates one, then overwrites its fields from the
 * record. It then sets both user ids to the given user and saves the result. Records are processed
 * one after another, each awaited before the next.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using GarlaVia.Model;

namespace GarlaVia {

    public class PlantSharedUpdater {

        private readonly CommonDatabase database;

        public PlantSharedUpdater(CommonDatabase database) {
            // A null database is rejected here, so the other methods can use it without checks.
            if (database == null) {
                throw new ArgumentNullException(nameof(database));
            }
            this.database = database;
        }

        public async Task UpdateShared(int userId, IEnumerable<ApiPlantShared> plantsShared) {
            if (plantsShared == null) {
                throw new ArgumentNullException(nameof(plantsShared));
            }
            // An empty list does nothing. If one record throws, the loop stops, but the records
            // already processed stay saved.
            foreach (ApiPlantShared plantShared in plantsShared) {
                PlantShared existing = await database.LoadPlantShared(plantShared.Handle);

                if (existing == null) {
                    existing = await database.CreatePlantShared(plantShared.Handle, plantShared.PlantHandle);
                }

                UpdatePlantShared(existing, plantShared);

                // The recipient and sender user ids both take the same value.
                existing.UserId = userId;
                existing.SenderUserId = userId;

                await database.UpdatePlantShared(existing, null);
            }
        }

        private static void UpdatePlantShared(PlantShared existing, ApiPlantShared update) {
            existing.PlantName = update.PlantName;
            existing.RecipientGivenName = update.RecipientGivenName;
            existing.RecipientLastName = update.RecipientLastName;
            existing.RecipientEmail = update.RecipientEmail;
            existing.RecipientRole = update.RecipientRole;
            existing.SenderFullName = update.SenderFullName;
            existing.SenderEmail = update.SenderEmail;
            existing.SenderRole = update.SenderRole;
            existing.HasPin = update.HasPin;
            // The three dates are only overwritten when the API sends one, so a null never clears
            // a stored date. Every other field is replaced even when the API sends null.
            existing.SharedOn = update.SharedOn ?? existing.SharedOn;
            existing.AcceptedOn = update.AcceptedOn ?? existing.AcceptedOn;
            existing.RejectedOn = update.RejectedOn ?? existing.RejectedOn;
            existing.Status = update.Status;
        }

    }

}
