using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GarlaVia;

namespace PelraRio
{
    public sealed class MainViewModelFactory
    {
        /// <summary>
        /// seen is in DateTime ticks and may lie in the future after a short click. updateCounter
        /// is the last device counter accepted for the remote.
        /// </summary>
        private readonly Dictionary<string, (long seen, int updateCounter)> lastSeen = new Dictionary<string, (long, int)>();
        /// <summary>
        /// A gateway handle that is absent counts as not connected.
        /// </summary>
        private readonly Dictionary<string, bool> connectedGateways = new Dictionary<string, bool>();

        // remember the items in the lists in memory, potential problem might be that this uses up quite some memory??
        private Dictionary<string, IList<IUIListItem>> itemsByRoom = new Dictionary<string, IList<IUIListItem>>();

        public bool IsBusy { get; private set; }

        public MainViewModelFactory()
        {
            LoadItemsByPlantCommand = new Command<string>(ExecuteLoadItemsByPlant);
            UpdateRemoteFromDeviceCommand = new Command<UIRemoteDeviceUpdate>(ExecuteUpdateRemoteFromDevice);
            UpdateRemoteFromClientCommand = new Command<UIRemoteClientUpdate>(ExecuteUpdateRemoteFromClient);
            UpdateLazyRemotesCommand = new Command<long>(ExecuteUpdateLazyRemotes);
            ResetRemotesCommand = new Command(ExecuteResetRemotes);
            Plant = new PlantViewModel();
        }

        public void SetGatewayConnected(string gatewayHandle, bool isConnected)
        {
            connectedGateways[gatewayHandle] = isConnected;

            // in case the gateway has been dicovered again we need to deliver any remote update that might have gone lost
            // since thes will not go over mqtt immediately
            if (isConnected)
            {
                // The matching remotes are copied first because the replay below changes
                // ViewModelData, which this filter reads.
                foreach (var remote in GetItems().OfType<IUIRemote>().Where(x => x.ViewModelData != null && x.Device != null && x.Device.GatewayHandle == gatewayHandle).ToArray())
                {
                    // An earlier replay in this loop may already have cleared this remote's
                    // pending update.
                    if (remote.ViewModelData != null)
                    {
                        // ExecuteUpdateRemoteFromDevice always returns an already completed task,
                        // so Wait does not block here.
                        ExecuteUpdateRemoteFromDevice((UIRemoteDeviceUpdate)remote.ViewModelData).Wait();
                    }
                }
            }
        }

        // checks whether the gateway that corresponds to the given remote is currently connected or not
        private bool CheckGatewayConnected(IUIRemote remote)
        {
            return remote.Device != null && remote.Device.GatewayHandle != null && connectedGateways.TryGetValue(remote.Device.GatewayHandle, out var isConnected) && isConnected;
        }

        private IEnumerable<IUIListItem> GetItems()
        {
            foreach (var items in itemsByRoom.Values)
            {
                foreach (var item in items)
                {
                    yield return item;
                }
            }
        }

        public IList<IUIListItem> GetItems(string roomHandle)
        {
            return itemsByRoom.TryGetValue(roomHandle, out var items) ? items : Array.Empty<IUIListItem>();
        }

        public int GetRemotesCount(string roomHandle = "")
        {
            // Sums the device count of each remote rather than counting list entries.
            return itemsByRoom.TryGetValue(roomHandle, out var items) ? items.OfType<IUIRemote>().Where(x => x.UIItemType == UIListItemType.Remote).Sum(x => x.UIDevicesCount) : 0;
        }

        public int GetScenarioCount(string roomHandle = "")
        {
            return itemsByRoom.TryGetValue(roomHandle, out var items) ? items.Count(x => x.UIItemType == UIListItemType.VirtualButton) : 0;
        }

        public PlantViewModel Plant { get; }

        public Command<string> LoadItemsByPlantCommand { get; }

        async Task ExecuteLoadItemsByPlant(string plantHandle)
        {
            // While a load is in progress, further calls return at once without loading.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            await Plant.LoadPlantCommand.Execute(plantHandle);

            // The new lists are built aside and swapped in at the end. PreserveDeviceKeys still
            // reads the old lists, so the swap must come last. If loading throws, the old lists
            // stay and ModelChanged is still raised.
            var newItemsByRoom = new Dictionary<string, IList<IUIListItem>>();

            try
            {
                var rooms = await App.PlantStore.GetUIRooms(plantHandle);
                var remotesNotInRooms = await App.PlantStore.GetUIRemotesNotInRooms(plantHandle);
                var scenarios = await App.PlantStore.GetUIVirtualButtons(plantHandle);

                // display rooms before devices not in a room and scenarios
                var items = new List<IUIListItem>();
                items.AddRange(rooms);
                items.AddRange(remotesNotInRooms);
                items.AddRange(scenarios);
                // The empty handle is the main list: rooms first, then remotes without a room,
                // then scenarios.
                newItemsByRoom[""] = PreserveDeviceKeys("", items);

                foreach (var room in rooms)
                {
                    items = new List<IUIListItem>();
                    items.AddRange(await App.PlantStore.GetUIRemotesByRoom(room.Room.Handle));
                    items.AddRange(await App.PlantStore.GetUIVirtualButtonsByRoom(room.Room.Handle));
                    newItemsByRoom[room.Room.Handle] = PreserveDeviceKeys(room.Room.Handle, items);
                }

                itemsByRoom = newItemsByRoom;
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

        public Command<UIRemoteDeviceUpdate> UpdateRemoteFromDeviceCommand { get; }

        // here we know that we have precise data from a device
        Task ExecuteUpdateRemoteFromDevice(UIRemoteDeviceUpdate data)
        {
            var time = DateTime.Now.Ticks;

            // remotes that match the update meta data
            var updateRemotes = GetItems()
                .OfType<IUIRemote>()
                .Where(x => x.Device != null && (x.Device.Address.Equals(data.UpdateId, StringComparison.InvariantCultureIgnoreCase)
                    || x.Device.Handle.Equals(data.UpdateId, StringComparison.InvariantCultureIgnoreCase)))
                .ToArray();

            // to be denotified after processing get groups up to date remotes by remote id
            var notifyItems = new List<UIRemoteDeviceUpdate>();

            foreach (var updateRemote in updateRemotes.GroupBy(x => x.Id))
            {
                // when we update more than on remote track updates to avoid sending outdated info to the next remote
                var exists = lastSeen.TryGetValue(updateRemote.Key, out var trackedData);

                foreach (var itemToUpdate in updateRemote)
                {
                    // if the update command came from an external source and the device says it is not reachable, we are not sure whether that is true
                    // no it is safer to not change the current device state
                    if (data.IgnoreIfUnreachable && UIRemoteState.IsUnreachable(itemToUpdate))
                    {
                        itemToUpdate.ViewModelData = data;
                        continue;
                    }

                    // we need to use a longer ignore time after short click light on to prevent the backing ble device
                    // sending it's first response (with is coming with a delay about 2 seconds) to set the remote into the wrong mode
                    var isTapToStop = itemToUpdate.IsTapToStop(itemToUpdate.Channel);
                    var remoteMode = itemToUpdate.GetUIRemoteMode(itemToUpdate.Channel);
                    var isBusy = itemToUpdate.UIIsBusy1 || itemToUpdate.UIIsBusy2;
                    // DateTime ticks are 100 ns, so 30000000 is 3 s and 3500000 is 0.35 s. The
                    // long window applies only to a busy tap-to-stop channel that is not in Le
                    // mode.
                    var ignoreTime = isTapToStop && isBusy && remoteMode != UIRemoteMode.Le ? 30000000 : 3500000;

                    // Updates that arrive within the window after the last tracked time are
                    // dropped unless the update asks to ignore delays. A seen time in the future
                    // gives a negative difference, which also falls inside the window.
                    if (exists && !data.IgnoreDelays && (time - trackedData.seen) <= ignoreTime)
                    {
                        continue;
                    }

                    var counter = BleDeviceSupport.GetDeviceCounter(itemToUpdate.Device.Tag, data.Data);

                    // sequence number logic
                    // in case some update with delivery to this device was received previously (which must be a refresh timer message)
                    // and if the new message is an unreachable one we know that the previously sent refresh gave us a more current state
                    // same should be the case for all the refreshing mesages except short press 1322
                    // also any unreachable results usually do not have a counter so we favor them again
                    if (exists && data.Data != null && counter < trackedData.updateCounter)
                    {
                        continue;
                    }

                    // deliver the newer update to this remote

                    if (data.Data != null && data.IsIndirect && !CheckGatewayConnected(itemToUpdate))
                    {
                        // let us suspect that there are more (in some case probably unneccesary) attempts to get more recent state of this remote even
                        // when the update has already been superseded by some initiated by the remote
                        // eventually whe the next show up the update will succeed and get restored to the recent state (refresh always provides recent state)
                        // updating the lastSeen obj has consequence that it will stay they if the older update did not happen for whatever other reason

                        itemToUpdate.ViewModelData = data;

                        continue;
                    }

                    if (data.Data != null)
                    {
                        // Only updates with data move the tracked time and counter. Unreachable
                        // results leave them unchanged.
                        lastSeen[updateRemote.Key] = (time, counter);

                        // reset the viewmodel command data since we received a new update
                        itemToUpdate.ViewModelData = null;
                    }

                    // might have changed from unreachable to reachable
                    // gather only updates that actually changed something so we don't do it multiple times
                    if (itemToUpdate.Update(data.Data, data.IsUnreachable))
                    {
                        OnItemChanged(itemToUpdate);
                    }

                    // an indirect message updated the item, we probably have retried a failed command
                    // put the message to be notified after processing into the list since the change might have
                    // triggered here updating further items recursively
                    if (!data.IsUnreachable && data.IsIndirect && itemToUpdate.ViewModelData != null)
                    {
                        if (itemToUpdate.ViewModelData is UIRemoteDeviceUpdate deviceUpdate)
                        {
                            notifyItems.Add(deviceUpdate);
                        }

                        itemToUpdate.ViewModelData = null;
                    }
                }
            }

            // update them
            foreach (var deviceUpdate in notifyItems)
            {
                // Each replay runs all the checks above again with its own time stamp.
                ExecuteUpdateRemoteFromDevice(deviceUpdate).Wait();
            }

            return Task.CompletedTask;
        }

        public Command<UIRemoteClientUpdate> UpdateRemoteFromClientCommand { get; }

        // here we know that the user activated a remote on the screen
        Task ExecuteUpdateRemoteFromClient(UIRemoteClientUpdate data)
        {
            data.Remote.Update(data.IsLongClick, data.IsRightClick);

            OnItemChanged(data.Remote);

            // this might strip some information from eventual channel B's state....

            var counter = 0;
            
            if (lastSeen.TryGetValue(data.Remote.Id, out var trackedData))
            {
                counter = trackedData.updateCounter;
            }

            // when we press the remote set the last seen time ahead by 0.25 seconds
            // for long clicks we keep the real time
            if (data.IsLongClick)
            {
                lastSeen[data.Remote.Id] = (DateTime.Now.Ticks, counter);
            }
            else
            {
                // Short clicks push the tracked time 2500000 ticks (0.25 s) into the future. With
                // the 0.35 s window, device updates are then dropped for about 0.6 s after the
                // click.
                lastSeen[data.Remote.Id] = (DateTime.Now.Ticks + 2500000, counter);
            }

            return Task.CompletedTask;
        }

        // refresh all remotes that were not updated within the given number of ms
        // ignored if all remotes updated within this amount of MS
        public Command<long> UpdateLazyRemotesCommand { get; }

        Task ExecuteUpdateLazyRemotes(long ms)
        {
            var time = DateTime.Now.Ticks;
            // One millisecond is 10000 ticks, so 5000 ms becomes 50,000,000 ticks.
            var ignoreDelay = ms * TimeSpan.TicksPerMillisecond;

            foreach (var item in GetItems())
            {
                if (item is IUIRemote r)
                {
                    // seen here means that that the remote was previously updated whether lack of activity or short term action
                    if (lastSeen.TryGetValue(r.UpdateId, out var trackedData))
                    {
                        if ((time - trackedData.seen) <= ignoreDelay)
                        {
                            // no information from the device will be taken
                            continue;
                        }
                    }

                    // temporarily set the last seen time so that the backing ws service is allowed to persist the update
                    lastSeen[r.UpdateId] = (time, trackedData.updateCounter);
                }
            }

            return Task.CompletedTask;
        }

        // a workaround for 'keep these remotes in the previous state'
        public Command ResetRemotesCommand { get; }

        Task ExecuteResetRemotes()
        {
            // reset the counters to let the remote results go through`
            foreach (var item in lastSeen.ToArray())
            {
                // The seen time is kept. A zero counter lets any later non-negative device counter
                // pass the sequence check.
                lastSeen[item.Key] = (item.Value.seen, 0);
            }

            // reset 14xx channel B to let the remote results go through`
            foreach (var item in  GetItems().OfType<IUIRemote>().Where(x => x.Device != null))
            {
                item.Update(null, true);
            }

            return Task.CompletedTask;
        }

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        private void OnModelChanged()
        {
            ModelChanged?.Invoke(this, new ModelChangedEventArgs());
        }

        public event EventHandler<ItemChangedEventArgs<IUIListItem>> ItemChanged;

        private void OnItemChanged(IUIListItem item)
        {
            int index;
            string roomHandle;

            if (item is IUIRemote remote)
            {
                roomHandle = remote.Room?.Handle ?? "";
                // This throws KeyNotFoundException if the remote's room has no list. The index is
                // -1 when the item is not in it.
                index = this.itemsByRoom[roomHandle].IndexOf(item);
            }
            else if (item is UIRoom room)
            {
                roomHandle = room.Room.Handle;
                // Rooms are listed in the main list, so the index comes from there while the event
                // carries the room's own handle.
                index = this.itemsByRoom[""].IndexOf(item);
            }
            else
            {
                throw new NotSupportedException($"Unknown list item type: {item.GetType()}");
            }

            ItemChanged?.Invoke(this, new ItemChangedEventArgs<IUIListItem>(item, roomHandle, index));
        }

        public MainViewModel GetMainViewModel(string roomHandle = "")
        {
            // create a new instance for a new view controller in case the room handle is an empty string (means main list)
            // or the viewmodel factory contains a key for the room handle
            if ((roomHandle == "") || itemsByRoom.ContainsKey(roomHandle))
            {
                return new MainViewModel(this, roomHandle);
            }

            throw new KeyNotFoundException("the model does not contain a room with handle '" + roomHandle + "'");
        }
        #region private

        // preserve existing device keys
        private IList<IUIListItem> PreserveDeviceKeys(string roomHandle, IList<IUIListItem> items)
        {
            if (itemsByRoom.TryGetValue(roomHandle, out var current))
            {
                foreach (var item in items)
                {
                    if (item is UIDeviceKey key)
                    {
                        // SingleOrDefault throws if the old list holds two items with the same Id.
                        var existing = current.SingleOrDefault(x => x.Id == item.Id);

                        if (existing != null)
                        {
                            // Copies the state of the old key onto the freshly loaded one so it
                            // survives a reload.
                            key.Update((UIDeviceKey)existing);
                        }
                    }
                }
            }

            return items;
        }
        #endregion
    }
}
