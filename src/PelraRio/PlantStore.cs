/*
 * Serves as the data layer for plants, rooms, remotes, devices, virtual buttons and gateways,
 * mostly by forwarding calls to App.Database. Plant listings first check App.Api login state and
 * then use the logged user's profile id. The UI remote queries load a plant, its devices and a
 * filtered set of remotes, then pass them to one shared builder. That builder pairs each device
 * with its slave key for the plant's client serial and emits one UIDeviceKey per channel remote.
 * Virtual buttons take a parallel path that matches each button to its remote, and several write
 * methods run two database calls in a fixed order.
 */
using GarlaVia;
using GarlaVia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelraRio
{
    public class PlantStore : IPlantStore
    {
        /// <summary>
        /// When no user is logged in this returns false even for minPlants 0, because there is no
        /// profile id to query with. Otherwise it counts the logged user's plants: with 2 plants,
        /// minPlants 2 gives true and minPlants 3 gives false.
        /// </summary>
        public async Task<bool> HasPlants(int minPlants)
        {
            if (!App.Api.IsLoggedIn)
            {
                return false;
            }

            List<Plant> plants = await App.Database.ListPlants(App.Api.LoggedUserProfile.Id);
            return plants.Count >= minPlants;
        }

        /// <summary>
        /// Returns null when logged out, before LoggedUserProfile is read.
        /// </summary>
        public async Task<Plant> GetActivePlant()
        {
            if (!App.Api.IsLoggedIn)
            {
                return null;
            }

            List<Plant> plants = await App.Database.ListPlants(App.Api.LoggedUserProfile.Id);
            List<Plant> orderedPlants = plants.OrderByDescending(x => x.ServerLastSave).ToList();

            // SingleOrDefault yields null when no plant is active and throws
            // InvalidOperationException when more than one is active.
            return orderedPlants.Where(x => x.IsActive).SingleOrDefault();
        }

        public async Task SetActivePlant(string plantHandle)
        {
            await App.Database.SetPlantActive(plantHandle);
        }

        /// <summary>
        /// A device link is checked before a virtual button link, so a remote flagged as both
        /// becomes a UIDeviceKey. Key and room are passed as null here, unlike CreateUIRemotes. A
        /// remote with neither link gives null.
        /// </summary>
        public async Task<IUIRemote> GetUIRemote(string remoteHandle)
        {
            Remote remote = await App.Database.LoadRemote(remoteHandle);
            if (remote.IsLinkedToDevice)
            {
                Device device = await App.Database.LoadDevice(remote.DeviceHandle);
                return new UIDeviceKey(device, remote, null, null);
            }

            if (remote.IsLinkedToVirtualButton)
            {
                VirtualButton virtualButton = await App.Database.LoadVirtualButton(remote.VirtualButtonHandle);
                return new UIVirtualButton(virtualButton, remote, null);
            }

            return null;
        }

        /// <summary>
        /// Builds one UIRoom per room in the order ListRoomsByPlant returns them. Each room costs
        /// two extra count queries, awaited one after another.
        /// </summary>
        public async Task<List<UIRoom>> GetUIRooms(string plantHandle)
        {
            List<UIRoom> items = new List<UIRoom>();
            List<Room> rooms = await App.Database.ListRoomsByPlant(plantHandle);
            foreach (Room r in rooms)
            {
                int devicesCount = await App.Database.RemoteDevicesCountByRoom(r.Handle);
                int scenariosCount = await App.Database.RemoteScenariosCountByRoom(r.Handle);
                items.Add(new UIRoom(r, devicesCount, scenariosCount));
            }

            return items;
        }

        public async Task<List<IUIRemote>> GetUIRemotesAll(string plantHandle)
        {
            Plant plant = await App.Database.LoadPlant(plantHandle);
            List<Device> devices = await App.Database.ListDevicesByPlant(plantHandle);
            List<Remote> remotes = await App.Database.ListRemotesByPlant(plantHandle);

            return await CreateUIRemotes(plant, devices, remotes, null);
        }

        /// <summary>
        /// The room is loaded first only to learn its plant. Devices come from the whole plant so
        /// that any room remote can find its device. The room is handed to the builder so each item
        /// carries it.
        /// </summary>
        public async Task<List<IUIRemote>> GetUIRemotesByRoom(string roomHandle)
        {
            Room room = await App.Database.LoadRoom(roomHandle);
            Plant plant = await App.Database.LoadPlant(room.PlantHandle);
            List<Device> devices = await App.Database.ListDevicesByPlant(room.PlantHandle);
            List<Remote> remotes = await App.Database.ListRemotesByRoom(room.PlantHandle, roomHandle);

            return await CreateUIRemotes(plant, devices, remotes, room);
        }
        
        public async Task<List<IUIRemote>> GetUIRemotesNotInRooms(string plantHandle)
        {
            Plant plant = await App.Database.LoadPlant(plantHandle);
            List<Device> devices = await App.Database.ListDevicesByPlant(plantHandle);
            List<Remote> remotes = await App.Database.ListRemotesNotInRooms(plantHandle);

            return await CreateUIRemotes(plant, devices, remotes, null);
        }

        /// <summary>
        /// The room handle narrows the database query only; the builder gets a null room, so the
        /// items carry no room.
        /// </summary>
        public async Task<List<IUIRemote>> GetUIRemotesUnmatched(string plantHandle, string roomHandle)
        {
            Plant plant = await App.Database.LoadPlant(plantHandle);
            List<Device> devices = await App.Database.ListDevicesByPlant(plantHandle);
            List<Remote> remotes = await App.Database.ListUnmatchedRemotesByPlant(plantHandle, roomHandle);

            return await CreateUIRemotes(plant, devices, remotes, null);
        }

        /// <summary>
        /// Produces items only for devices that have a matching slave key and at least one remote
        /// among the given remotes. The device list drives the output order, and the remote list
        /// acts only as a filter. The plant is needed for its Handle and ClientSerial.
        /// </summary>
        private async Task<List<IUIRemote>> CreateUIRemotes(Plant plant, List<Device> devices, List<Remote> remotes, Room room)
        {
            List<IUIRemote> items = new List<IUIRemote>();

            List<Key> plantKeys = await App.Database.ListKeysByPlant(plant.Handle);
            // Keeps only slave keys whose Index equals the plant's ClientSerial, keyed by device
            // handle. ToDictionary throws ArgumentException if two such keys share a DeviceHandle.
            Dictionary<string, Key> keys = plantKeys.Where(x => x.Type == Key.TypeSlave && x.Index == plant.ClientSerial).ToDictionary(x => x.DeviceHandle);

            foreach (Device d in devices)
            {
                // A device without such a key is skipped even when it has remotes.
                if (!keys.TryGetValue(d.Handle, out Key key))
                {
                    continue;
                }

                // SingleOrDefault throws if two remotes share the same device and channel.
                Remote channel1Remote = remotes.Where(x => x.DeviceHandle == d.Handle && x.DeviceChannel == 1).SingleOrDefault();
                Remote channel2Remote = remotes.Where(x => x.DeviceHandle == d.Handle && x.DeviceChannel == 2).SingleOrDefault();

                // Skips devices whose remotes were all filtered out by the caller's query.
                if (channel1Remote == null && channel2Remote == null)
                {
                    continue;
                }

                // Tags not listed in either group produce no item at all.
                switch (d.Tag)
                {
                    // Device double channel
                    case DeviceInfo.Finder1372:
                    // Each present channel gets its own item sharing the same device and key, so a
                    // device with both channel remotes yields two entries: first channel 1, then
                    // channel 2.
                    case DeviceInfo.Finder1322:
                    case DeviceInfo.Finder13S2:
                        if (channel1Remote != null)
                        {
                            items.Add(new UIDeviceKey(d, channel1Remote, key, room));
                        }

                        if (channel2Remote != null)
                        {
                            items.Add(new UIDeviceKey(d, channel2Remote, key, room));
                        }

                        break;

                    // Device single channel
                    case DeviceInfo.Finder1571:
                    // Only channel 1 is shown. A single-channel device that has only a channel-2
                    // remote passes the check above but adds nothing.
                    case DeviceInfo.Finder1521:
                    case DeviceInfo.Finder1521Led:
                        if (channel1Remote != null)
                        {
                            items.Add(new UIDeviceKey(d, channel1Remote, key, room));
                        }
                        break;
                }

            }

            return items;
        }

        /// <summary>
        /// Uses remotes that are not in any room, so a button whose remote is assigned to a room is
        /// left out here.
        /// </summary>
        public async Task<List<IUIRemote>> GetUIVirtualButtons(string plantHandle)
        {
            Plant plant = await App.Database.LoadPlant(plantHandle);
            List<VirtualButton> virtualButtons = await App.Database.ListVirtualButtonsByPlant(plantHandle);
            List<Remote> remotes = await App.Database.ListRemotesNotInRooms(plantHandle);

            return CreateUIVirtualButtons(plant, virtualButtons, remotes, null);
        }

        public async Task<List<IUIRemote>> GetUIVirtualButtonsByRoom(string roomHandle)
        {
            Room room = await App.Database.LoadRoom(roomHandle);
            Plant plant = await App.Database.LoadPlant(room.PlantHandle);
            List<VirtualButton> virtualButtons = await App.Database.ListVirtualButtonsByPlant(room.PlantHandle);
            List<Remote> remotes = await App.Database.ListRemotesByRoom(room.PlantHandle, room.Handle);

            return CreateUIVirtualButtons(plant, virtualButtons, remotes, room);
        }

        /// <summary>
        /// Matches each button to its remote by VirtualButtonHandle and skips buttons with none.
        /// SingleOrDefault throws if two remotes point at the same button.
        /// </summary>
        private List<IUIRemote> CreateUIVirtualButtons(Plant plant, List<VirtualButton> virtualButtons, List<Remote> remotes, Room room)
        {
            List<IUIRemote> items = new List<IUIRemote>();

            foreach (VirtualButton vb in virtualButtons)
            {
                Remote remote = remotes.Where(x => x.VirtualButtonHandle == vb.Handle).SingleOrDefault();
                if (remote == null)
                {
                    continue;
                }

                items.Add(new UIVirtualButton(vb, remote, room));
            }

            return items;
        }

        public async Task<List<Remote>> GetRemotes(string plantHandle)
        {
            return await App.Database.ListRemotesByPlant(plantHandle);
        }

        public async Task<List<Remote>> GetRemotesByRoom(string roomHandle)
        {
            Room room = await App.Database.LoadRoom(roomHandle);
            return await App.Database.ListRemotesByRoom(room.PlantHandle, roomHandle);
        }
        
        public async Task UpdateRemote(Remote remote)
        {
            await App.Database.UpdateRemote(remote);
        }

        /// <summary>
        /// If the remote is linked to a device and has an empty Name1, the device name is copied
        /// into the returned object. This method does not write that change back.
        /// </summary>
        public async Task<Remote> GetRemote(string remoteHandle)
        {
            Remote rem = await App.Database.LoadRemote(remoteHandle);
            if (rem.DeviceHandle != null)
            {
                Device dev = await App.Database.LoadDevice(rem.DeviceHandle);
                if (string.IsNullOrEmpty(rem.Name1))
                {
                    rem.Name1 = dev.Name;
                }
            }

            return rem;
        }

        /// <summary>
        /// Returns a new empty list rather than null when logged out, so callers can iterate it
        /// without checks.
        /// </summary>
        public async Task<List<Plant>> GetPlants()
        {
            if (!App.Api.IsLoggedIn)
            {
                return Enumerable.Empty<Plant>().ToList();
            }

            return await App.Database.ListPlants(App.Api.LoggedUserProfile.Id);
        }

        public async Task<Plant> GetPlant(string plantHandle)
        {
            return await App.Database.LoadPlant(plantHandle);
        }

        public async Task<PlantSettings> GetPlantSettings(string plantHandle)
        {
            return await App.Database.LoadPlantSettings(plantHandle);
        }

        /// <summary>
        /// Creates the settings row when none exists yet. A null name or icon leaves that field
        /// unchanged. The name is also mirrored onto the plant record, and the plant is saved after
        /// the settings even when name is null.
        /// </summary>
        public async Task UpdatePlantSettings(string plantHandle, string name = null, string icon = null)
        {
            PlantSettings settings = await App.Database.LoadPlantSettings(plantHandle);
            if (settings == null)
            {
                settings = await App.Database.CreatePlantSettings(plantHandle);
            }

            if (name != null)
            {
                settings.Name = name;
            }

            if (icon != null)
            {
                settings.Icon = icon;
            }

            await App.Database.UpdatePlantSettings(settings);

            Plant plant = await App.Database.LoadPlant(plantHandle);
            if (name != null)
            {
                plant.Name = name;
            }
            await App.Database.UpdatePlant(plant);
        }

        public async Task DeletePlant(string plantHandle)
        {
            await App.Database.DeletePlant(plantHandle, true, PlantStatus.Deleted);
        }

        public async Task DeleteDevice(Device device)
        {
            await App.Database.DeleteDevice(device, true);
        }

        public async Task<Room> CreateRoom(string plantHandle)
        {
            return await App.Database.CreateRoom(plantHandle, null);
        }

        public async Task<List<Room>> GetRooms(string plantHandle)
        {
            return await App.Database.ListRoomsByPlant(plantHandle);
        }

        public async Task<int> GetRoomsCount(string plantHandle)
        {
            return await App.Database.RoomsCountByPlant(plantHandle);
        }

        public async Task<int> GetRemoteDevicesCountByPlant(string plantHandle)
        {
            return await App.Database.RemoteDevicesCountByPlant(plantHandle);
        }

        public Task<int> GetRemoteDevicesCountByRoom(string roomHandle)
        {
            return App.Database.RemoteDevicesCountByRoom(roomHandle);
        }

        public Task<Room> GetRoom(string roomHandle)
        {
            return App.Database.LoadRoom(roomHandle);
        }

        public Task UpdateRoomSettings(Room room)
        {
            return App.Database.UpdateRoom(room);
        }

        /// <summary>
        /// Remote links are removed before the room itself, so those remotes then appear in the
        /// not-in-rooms queries.
        /// </summary>
        public async Task DeleteRoom(string roomHandle)
        {
            await App.Database.RemoveRemotesFromRoom(roomHandle);
            await App.Database.DeleteRoom(roomHandle);
        }

        public Task InsertRemoteInRoom(RoomRemote roomRemote)
        {
            return App.Database.InsertRemoteInRoom(roomRemote);
        }

        public Task<List<RoomRemote>> GetRoomRemotes(string plantHandle)
        {
            return App.Database.ListRoomRemotesByPlant(plantHandle);
        }

        public Task<int> GetRemoteScenariosCountByRoom(string roomHandle)
        {
            return App.Database.RemoteScenariosCountByRoom(roomHandle);
        }

        public Task<int> GetRemoteScenariosCountByPlant(string plantHandle)
        {
            return App.Database.RemoteScenariosCountByPlant(plantHandle);
        }

        public Task<List<PlantUser>> GetPlantUsers(string plantHandle)
        {
            return App.Database.ListPlantUsers(plantHandle);
        }

        public Task<Device> GetDevice(string handle)
        {
            return App.Database.LoadDevice(handle);
        }

        /// <summary>
        /// Lowercases the device handle before lookup; a null handle throws NullReferenceException
        /// here.
        /// </summary>
        public Task<Key> GetDeviceKey(string deviceHandle, string keyType, int keyIndex)
        {
            return App.Database.LoadKeyByDevice(deviceHandle.ToLowerInvariant(), keyType, keyIndex);
        }

        public Task<VirtualButton> GetVirtualButton(string handle)
        {
            return App.Database.LoadVirtualButton(handle);
        }

        /// <summary>
        /// Also lowercases the handle before the query.
        /// </summary>
        public Task<int> GetButtonsFreeIndexByDevice(string deviceHandle, int channel)
        {
            return App.Database.GetButtonsFreeIndexByDevice(deviceHandle.ToLowerInvariant(), channel);
        }

        public async Task UpdateDevice(Device device)
        {
            await App.Database.UpdateDevice(device);
        }

        public async Task<List<RoomRemote>> GetGatewayRoomRemotes(string plantHandle, string gatewayHandle)
        {
            return await App.Database.ListGatewayRoomRemotes(plantHandle, gatewayHandle);
        }

        /// <summary>
        /// Loads the gateway to find its plant, then keeps the plant's remotes whose device has
        /// this GatewayHandle. Each remote scans the whole device list, so the cost grows with
        /// remotes times devices.
        /// </summary>
        public async Task<List<Remote>> GetGatewayMatchedRemotes(string gatewayHandle)
        {
            Device gateway = await App.Database.LoadGateway(gatewayHandle);
            List<Device> devices = await App.Database.ListDevicesByPlant(gateway.PlantHandle);
            List<Remote> remotes = await App.Database.ListRemotesByPlant(gateway.PlantHandle);
            return remotes.Where(r => devices.Any(d => d.Handle == r.DeviceHandle && d.GatewayHandle == gatewayHandle)).ToList();
        }

        public async Task<List<Remote>> GetGatewayRemotesNotInRooms(string plantHandle, string gatewayHandle)
        {
            return await App.Database.ListGatewayRemotesNotInRooms(plantHandle, gatewayHandle);
        }

        public async Task<List<Device>> GetGateways(string plantHandle)
        {
            return await App.Database.ListGateways(plantHandle);
        }

        public async Task<Device> GetGateway(string handle)
        {
            return await App.Database.LoadGateway(handle);
        }

        public async Task<Device> GetGatewayByAddress(string address)
        {
            return await App.Database.LoadGatewayByAddress(address);
        }

        /// <summary>
        /// Only the name from args is applied; the device is read and saved through App.PlantStore.
        /// </summary>
        public async Task UpdateGateway(GatewayUpdateData args)
        {
            Device gateway = await App.PlantStore.GetDevice(args.Handle);
            gateway.Name = args.Name;
            await App.PlantStore.UpdateDevice(gateway);
        }

        /// <summary>
        /// Devices are unassigned from the gateway before the gateway record is deleted.
        /// </summary>
        public async Task DeleteGateway(Device device)
        {
            await App.Database.UnassignAllDevicesFromGateway(device.Handle);
            await App.Database.DeleteDevice(device, true);
        }
        
        /// <summary>
        /// The address is lowercased and used to create a random key of gateway type.
        /// </summary>
        public Task<Key> CreateGatewayDeviceKey(string address)
        {
            return App.Database.CreateRandomKey(address.ToLowerInvariant(), Key.TypeGateway, null);
        }
    }
}
