/*
 * Loads one room with its remote device count, scenario count and list of remotes, and removes a
 * remote from a room, then rereads the counts. Both operations share the IsBusy flag, so an
 * overlapping call returns at once. Both end with OnModelChanged whether or not they succeeded.
 * The count properties read from UIRoom and give 0 until a room has loaded.
 */
using GarlaVia;
using GarlaVia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelraRio
{
    public class RoomDetailsViewModel : UIModelBase
    {
        public UIRoom UIRoom { get; private set; }

        public List<IUIRemote> Remotes { get; }

        public Command<string> LoadRoomAndRemotesCommand { get; }
        public Command<RoomRemote> RemoveRemoteFromRoomCommand { get; }

        public int RoomRemotesDeviceCount
        {
            get { return UIRoom?.DevicesCount ?? 0; }
        }

        public int RoomRemotesScenariosCount
        {
            get { return UIRoom?.ScenariosCount ?? 0; }
        }

        public RoomDetailsViewModel()
        {
            Remotes = new List<IUIRemote>();
            LoadRoomAndRemotesCommand = new Command<string>(ExecuteLoadRoom);
            RemoveRemoteFromRoomCommand = new Command<RoomRemote>(ExecuteRemoveRemoteFromRoom);
        }

        private async Task ExecuteLoadRoom(string roomHandle)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                Room room = await App.PlantStore.GetRoom(roomHandle);
                int devicesCount = await App.PlantStore.GetRemoteDevicesCountByRoom(roomHandle);
                int scenariosCount = await App.PlantStore.GetRemoteScenariosCountByRoom(roomHandle);
                List<IUIRemote> remotes = await App.PlantStore.GetUIRemotesByRoom(roomHandle);

                // UIRoom and Remotes change only after all four store calls succeed, so a failure
                // leaves the previous room shown.
                UIRoom = new UIRoom(room, devicesCount, scenariosCount);

                Remotes.Clear();
                Remotes.AddRange(remotes);

            }
            catch (Exception)
            { }
            finally
            {
                IsBusy = false;
            }

            OnModelChanged();
        }

        private async Task ExecuteRemoveRemoteFromRoom(RoomRemote roomRemote)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            { 
                // The remote leaves the local list before the database call. If that call or the
                // reload then fails, the list no longer shows the remote while UIRoom keeps its
                // old counts.
                var remoteToRemove = Remotes.SingleOrDefault(x => x.Remote.Handle == roomRemote.RemoteHandle);

                if (remoteToRemove != null)
                {
                    Remotes.Remove(remoteToRemove);
                }

                await App.Database.RemoveRemoteFromRoom(roomRemote);

                // The counts are read again from the store rather than decremented locally, so
                // they match what the removal left.
                string roomHandle = roomRemote.RoomHandle;
                Room room = await App.PlantStore.GetRoom(roomHandle);
                int devicesCount = await App.PlantStore.GetRemoteDevicesCountByRoom(roomHandle);
                int scenariosCount = await App.PlantStore.GetRemoteScenariosCountByRoom(roomHandle);

                UIRoom = new UIRoom(room, devicesCount, scenariosCount);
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
