/*
 * Backs remote-customization screens with two lists. Items is a flat list of UI remotes loaded by
 * room, plant or unmatched filter. RoomRemotes is a grouped list where a room header row precedes
 * that room's remotes, followed by a final unmatched section. Every load, insert and remove
 * command returns at once while IsBusy is set, swallows any exception, and raises OnModelChanged
 * when done. Selection lives on each item's UISelectedState and is read back with
 * GetSelectedRemoteItems.
 */
using GarlaVia;

using GarlaVia.Model;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelraRio
{
    public class RemotesViewModel : UIModelBase
    {
        public List<IUIRemote> Items { get; }
        public Command<string> LoadRemotesByRoomCommand { get; }
        public Command<string> LoadUnmatchedRemotesCommand { get; }
        public Command<string> LoadRemotesByPlantCommand { get; }

        public List<RoomRemoteItem> RoomRemotes { get; }
        public Command<string> LoadRoomRemotesCommand { get; }

        public Command<RoomRemote> InsertRemoteInRoomCommand { get; }
        public Command<RoomRemote> RemoveRemoteFromRoom { get; }
        public Command<IList<RoomRemoteItem>> SetRemoteItemsSelected { get; }

        /// <summary>
        /// Remote rows with at least one UI channel count as devices and those with zero count as
        /// scenarios. Header rows have a null Remote and are excluded.
        /// </summary>
        public int RoomRemotesDeviceCount => RoomRemotes.Count(x => x.Remote != null && x.Remote.UIChannelsCount > 0);
        public int RoomRemotesScenariosCount => RoomRemotes.Count(x => x.Remote != null && x.Remote.UIChannelsCount == 0);
        /// <summary>
        /// Counts remote rows only, including those in the unmatched section.
        /// </summary>
        public int RemotesCount => RoomRemotes.Count(x => x.UIItemType == UIListItemType.Remote);

        public RemotesViewModel()
        {
            Items = new List<IUIRemote>();
            RoomRemotes = new List<RoomRemoteItem>();
            LoadRemotesByRoomCommand = new Command<string>(ExecuteLoadRemotesByRoom);
            LoadUnmatchedRemotesCommand = new Command<string>(ExecuteLoadUnmatchedRemotes);
            LoadRemotesByPlantCommand = new Command<string>(ExecuteLoadRemotesByPlant);
            LoadRoomRemotesCommand = new Command<string>(ExecuteLoadRoomRemotes);
            InsertRemoteInRoomCommand = new Command<RoomRemote>(ExecuteInsertRemoteInRoom);
            RemoveRemoteFromRoom = new Command<RoomRemote>(ExecuteRemoveRemoteFromRoom);
            SetRemoteItemsSelected = new Command<IList<RoomRemoteItem>>(ExecuteSetRemoteItemsSelected);
        }

        /// <summary>
        /// The list is built locally and swapped in at the end, so a failure part-way leaves the
        /// previous RoomRemotes intact.
        /// </summary>
        private async Task ExecuteLoadRoomRemotes(string plantHandle)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            try
            {
                List<RoomRemoteItem> items = new List<RoomRemoteItem>();

                List<RoomRemote> roomRemotes = await App.PlantStore.GetRoomRemotes(plantHandle);
                string deviceColor = "primary";
                string oldHandle = null;
                foreach (RoomRemote rr in roomRemotes)
                {
                    string newHandle = rr.RoomHandle;
                    // The room is loaded for every row, even when the row belongs to the same room
                    // as the previous one.
                    Room room = await App.PlantStore.GetRoom(newHandle);
                                        
                    // A header is added whenever the room handle differs from the previous row.
                    // Grouping therefore depends on rows arriving sorted by room: rooms A, B, A
                    // would produce three headers. The remote rows reuse the header's color.
                    if (oldHandle != newHandle || oldHandle == null)
                    {
                        items.Add(new RoomRemoteItem() { UITitle = room.Name, UIItemType = UIListItemType.Room, Color = room.Color });
                        deviceColor = room.Color;
                    }
                    oldHandle = newHandle;

                    // If GetUIRemote returns null, the property reads below throw and the catch
                    // leaves RoomRemotes unchanged.
                    IUIRemote remote = await App.PlantStore.GetUIRemote(rr.RemoteHandle);
                    items.Add(new RoomRemoteItem()
                    {
                        Id = remote.Remote.Handle,
                        Room = room,
                        Remote = remote,
                        Color = deviceColor,
                        UIItemType = UIListItemType.Remote,
                        UIIcon = remote.UIIcon1,
                        UITitle = (remote.UIChannelsCount == 2 && !remote.IsShutter(0)) ? remote.UITitle1 + " / " + remote.UITitle2 : remote.UITitle1,
                        UIColor = deviceColor
                    });
                }

                // unmatched
                List<IUIRemote> remotes = await App.PlantStore.GetUIRemotesNotInRooms(plantHandle);
                // The unmatched header is added only when there is at least one remote outside
                // rooms. Its title is a localization key, not display text.
                if (remotes.Count > 0)
                {
                    items.Add(new RoomRemoteItem() { UITitle = "remotecustomization_unmatched", UIItemType = UIListItemType.LocalizableHeader });
                    foreach (IUIRemote remote in remotes)
                    {
                        items.Add(new RoomRemoteItem()
                        {
                            Id = remote.Remote.Handle,
                            Remote = remote,
                            Color = "blue_grey",
                            UIItemType = UIListItemType.Remote,
                            UIIcon = remote.UIIcon1,
                            UITitle = (remote.UIChannelsCount == 2 && !remote.IsShutter(0)) ? remote.UITitle1 + " / " + remote.UITitle2 : remote.UITitle1,
                            UIColor = "blue_grey"
                        });
                    }
                }

                RoomRemotes.Clear();
                RoomRemotes.AddRange(items);
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }

            // Raised after a swallowed exception as well, but not when the busy check returned
            // early.
            OnModelChanged();
        }

        private async Task ExecuteLoadRemotesByPlant(string plantHandle)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            try
            {
                List<IUIRemote> remotes = await App.PlantStore.GetUIRemotesNotInRooms(plantHandle);
                Items.Clear();
                Items.AddRange(remotes);
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }

            OnModelChanged();
        }

        private async Task ExecuteLoadRemotesByRoom(string roomHandle)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            try
            {
                List<IUIRemote> remotes = await App.PlantStore.GetUIRemotesByRoom(roomHandle);
                Items.Clear();
                Items.AddRange(remotes);
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }

            OnModelChanged();
        }

        /// <summary>
        /// The argument is a room handle; the plant is found through the room before querying
        /// remotes not matched to it.
        /// </summary>
        private async Task ExecuteLoadUnmatchedRemotes(string roomHandle)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            try
            {
                Room room = await App.PlantStore.GetRoom(roomHandle);
                List<IUIRemote> remotes = await App.PlantStore.GetUIRemotesUnmatched(room.PlantHandle, roomHandle);
                Items.Clear();
                Items.AddRange(remotes);
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }

            OnModelChanged();
        }

        /// <summary>
        /// Writes the link to the database, then drops that remote from Items so it leaves the
        /// candidate list. RoomRemotes is not refreshed here.
        /// </summary>
        private async Task ExecuteInsertRemoteInRoom(RoomRemote roomRemote)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            try
            {
                await App.Database.InsertRemoteInRoom(roomRemote);
                IUIRemote remote = Items.Where(x => x.Remote.Handle == roomRemote.RemoteHandle).SingleOrDefault();
                if (remote != null)
                {
                    Items.Remove(remote);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }

            OnModelChanged();
        }

        /// <summary>
        /// Mirrors the insert: the database link is removed, then the remote leaves Items;
        /// RoomRemotes needs a reload to reflect it.
        /// </summary>
        private async Task ExecuteRemoveRemoteFromRoom(RoomRemote roomRemote)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            try
            {
                await App.Database.RemoveRemoteFromRoom(roomRemote);
                IUIRemote remote = Items.Where(x => x.Remote.Handle == roomRemote.RemoteHandle).SingleOrDefault();
                if (remote != null)
                {
                    Items.Remove(remote);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }

            OnModelChanged();
        }

        /// <summary>
        /// Header rows are never returned, even if their selected state is set.
        /// </summary>
        public List<RoomRemoteItem> GetSelectedRemoteItems()
        {
            return RoomRemotes.Where(x => x.UIItemType == UIListItemType.Remote && x.UISelectedState).ToList();
        }

        /// <summary>
        /// A null argument selects every remote row. Otherwise each given item's state is copied
        /// onto the row with the same Id. This command does not check IsBusy.
        /// </summary>
        private async Task ExecuteSetRemoteItemsSelected(IList<RoomRemoteItem> selectedDevices)
        {
            if (selectedDevices == null)
            {
                List<RoomRemoteItem> items = RoomRemotes.Where(x => x.UIItemType == UIListItemType.Remote).ToList();
                foreach (RoomRemoteItem item in items)
                {
                    item.UISelectedState = true;
                }

                OnModelChanged();
                await Task.CompletedTask;
                return;
            }

            foreach (RoomRemoteItem item in selectedDevices)
            {
                // If no remote row has that Id, remote is null and the next line throws.
                RoomRemoteItem remote = RoomRemotes.Where(x => x.UIItemType == UIListItemType.Remote && item.Id == x.Id).SingleOrDefault();
                remote.UISelectedState = item.UISelectedState;
            }

            OnModelChanged();
            await Task.CompletedTask;
        }

        /// <summary>
        /// Flips the item in place, so the item is expected to be one held in RoomRemotes.
        /// </summary>
        public void ToggleSelected(RoomRemoteItem item)
        {
            item.UISelectedState = !item.UISelectedState;
            OnModelChanged();
        }
    }

    /// <summary>
    /// Room and Remote are null on header rows, and Room is also null on unmatched rows. Color
    /// holds the room color or "blue_grey".
    /// </summary>
    public class RoomRemoteItem : UIListItem
    {
        public Room Room { get; set; }
        public IUIRemote Remote { get; set; }
        public string Color { get; set; }
    }
}
