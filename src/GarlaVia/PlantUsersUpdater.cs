/*
 * Upserts a plant user from its API form: it loads the user by handle and plant, creates one when
 * none exists, overwrites its fields, then saves it.
 */
using System;
using System.Threading.Tasks;

namespace GarlaVia
{
	public class PlantUsersUpdater
	{
		private readonly CommonDatabase database;

		/// <summary>
		/// Fails fast on a null database, since every Update call depends on it.
		/// </summary>
		public PlantUsersUpdater(CommonDatabase database)
		{
			if (database == null)
			{
				throw new ArgumentNullException(nameof(database));
			}

			this.database = database;
		}

		/// <summary>
		/// A newly created record still goes through the field copy and is saved, so a new user
		/// costs one create call and one update call.
		/// </summary>
		public async Task<PlantUser> Update(ApiPlantUser apiPlantUser, string plantHandle)
		{
			PlantUser existing = await database.LoadPlantUser(apiPlantUser.Handle, plantHandle);
			if (existing == null)
			{
				existing = await database.CreatePlantUser(apiPlantUser, plantHandle);
			}

			UpdatePlantUser(existing, apiPlantUser);
			await database.UpdatePlantUser(existing);
			return existing;
		}

		/// <summary>
		/// Overwrites the ten listed fields with the API values, including any nulls, so the stored
		/// user mirrors the incoming one.
		/// </summary>
		private void UpdatePlantUser(PlantUser existing, ApiPlantUser apiPlantUser)
		{
			existing.Handle = apiPlantUser.Handle;
			existing.FirstName = apiPlantUser.FirstName;
			existing.LastName = apiPlantUser.LastName;
			existing.Email = apiPlantUser.Email;
			existing.Role = apiPlantUser.Role;
			existing.AccessPolicy = apiPlantUser.AccessPolicy;
			existing.AccessTo = apiPlantUser.AccessTo;
			existing.AccessFrom = apiPlantUser.AccessFrom;
			existing.LastSave = apiPlantUser.LastSave;
			existing.Status = apiPlantUser.Status;
		}
	}
}
