/*
 * Holds the user list for a plant. The list is filled with all users, with only those whose Role
 * is exactly "TECH", or with a fixed sample of two technicians. The two store-backed loads share
 * the IsBusy guard and replace Items only after the fetch succeeds, raising OnModelChanged
 * afterwards in every case.
 */
using GarlaVia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelraRio
{
    public class UsersViewModel : UIModelBase
    {
        public List<PlantUser> Items { get; }

        public Command<string> UpdateItems { get; }
        public Command<string> UpdateItemsTech { get; }

        public UsersViewModel()
        {
            Items = new List<PlantUser>();
            UpdateItems = new Command<string>(ExecuteUpdateItems);
            UpdateItemsTech = new Command<string>(ExecuteUpdateItemsTech);
        }
        /// <summary>
        /// Runs without the IsBusy guard and notifies twice: once with an empty list and once with
        /// the two sample users.
        /// </summary>
        public void LoadFakeTechs()
        {
            Items.Clear();
            OnModelChanged();

            PlantUser[] users = new PlantUser[]
            {
                new PlantUser() {  Id = 1, Email = "faketech1@mail.example", FirstName = "John", LastName = "Smith", Role = "TECH" , Handle = "123456"},
                new PlantUser() {  Id = 2, Email = "faketech2@mail.example", FirstName = "Karl", LastName = "Johnson", Role = "TECH", Handle = "123457" },
            };

            Items.AddRange(users);

            OnModelChanged();
        }

        protected async Task ExecuteUpdateItems(string plantHandle)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // Both loads use the same store call and differ only in the filter applied
                // afterwards.
                List<PlantUser> users = await App.PlantStore.GetPlantUsers(plantHandle);

                Items.Clear();
                Items.AddRange(users);
            }
            catch (Exception)
            { }
            finally
            {
                IsBusy = false;
            }

            OnModelChanged();
        }

        protected async Task ExecuteUpdateItemsTech(string plantHandle)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                List<PlantUser> users = await App.PlantStore.GetPlantUsers(plantHandle);

                Items.Clear();
                // The role compare is case-sensitive, so users with "tech" or "Tech" are left out.
                Items.AddRange(users.Where(x => x.Role == "TECH"));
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
