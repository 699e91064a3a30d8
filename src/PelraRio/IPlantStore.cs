/*
 * Declares async data access for plants and their contents: the active plant, rooms, remotes,
 * devices, virtual buttons, keys, users and gateways, looked up by string handles. Methods
 * prefixed GetUI return view objects, IUIRemote or UIRoom, while the others return model entities.
 * The gateway queries narrow remotes and room links to one gateway within a plant.
 */
using GarlaVia;
using GarlaVia.Model;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelraRio
{
    public interface IPlantStore
    {
        Task<bool> HasPlants(int count = 1);
        Task<List<Plant>> GetPlants();

        Task<Plant> GetActivePlant();
        Task SetActivePlant(string plantHandle);

        Task<IUIRemote> GetUIRemote(string remoteHandle);
        Task<List<UIRoom>> GetUIRooms(string plantHandle);
        Task<List<IUIRemote>> GetUIRemotesAll(string plantHandle);
        Task<List<IUIRemote>> GetUIRemotesByRoom(string roomHandle);
        Task<List<IUIRemote>> GetUIRemotesNotInRooms(string plantHandle);
        /// <summary>
        /// Takes both a plant and a room handle, unlike the other remote lists, which each take
        /// only one of the two.
        /// </summary>
        Task<List<IUIRemote>> GetUIRemotesUnmatched(string plantHandle, string roomHandle);
        Task<List<IUIRemote>> GetUIVirtualButtons(string plantHandle);
        Task<List<IUIRemote>> GetUIVirtualButtonsByRoom(string roomHandle);

        Task<Plant> GetPlant(string plantHandle);
        Task<PlantSettings> GetPlantSettings(string plantHandle);
        Task UpdatePlantSettings(string plantHandle, string name, string icon);
        Task<int> GetRemoteDevicesCountByPlant(string plantHandle);
        Task<int> GetRemoteScenariosCountByPlant(string plantHandle);
        Task DeletePlant(string plantHandle);

        Task<Room> CreateRoom(string plantHandle);
        Task<Room> GetRoom(string roomHandle);
        Task<List<Room>> GetRooms(string plantHandle);
        Task<int> GetRoomsCount(string plantHandle);
        Task UpdateRoomSettings(Room room);
        Task DeleteRoom(string roomHandle);

        Task<int> GetRemoteDevicesCountByRoom(string roomHandle);
        Task<int> GetRemoteScenariosCountByRoom(string roomHandle);

        Task<Remote> GetRemote(string remoteHandle);
        Task<List<Remote>> GetRemotes(string plantHandle);
        Task<List<Remote>> GetRemotesByRoom(string roomHandle);
        Task UpdateRemote(Remote remote);

        Task InsertRemoteInRoom(RoomRemote roomRemote);
        Task<List<RoomRemote>> GetRoomRemotes(string plantHandle);

        Task<List<PlantUser>> GetPlantUsers(string plantHandle);

        Task<Device> GetDevice(string handle);
        /// <summary>
        /// keyType picks among a device's keys; keyIndex defaults to 0, so a call without it passes
        /// index 0.
        /// </summary>
        Task<Key> GetDeviceKey(string deviceHandle, string keyType, int keyIndex = 0);
        Task<VirtualButton> GetVirtualButton(string handle);
        /// <summary>
        /// Takes a channel as well as the device handle, so the free index it returns applies to
        /// that channel of that device.
        /// </summary>
        Task<int> GetButtonsFreeIndexByDevice(string deviceHandle, int channel);

        Task UpdateDevice(Device device);
        Task DeleteDevice(Device device);

        /// <summary>
        /// Unlike the other key methods, takes an address instead of a handle; GetGatewayByAddress
        /// is the matching lookup.
        /// </summary>
        Task<Key> CreateGatewayDeviceKey(string address);
        Task<List<Device>> GetGateways(string plantHandle);
        Task<Device> GetGateway(string handle);
        Task<Device> GetGatewayByAddress(string address);
        /// <summary>
        /// Takes a single GatewayUpdateData argument rather than a model object, unlike
        /// UpdateDevice and UpdateRemote.
        /// </summary>
        Task UpdateGateway(GatewayUpdateData args);
        Task<List<Remote>> GetGatewayMatchedRemotes(string gatewayHandle);
        Task<List<RoomRemote>> GetGatewayRoomRemotes(string plantHandle, string gatewayHandle);
        Task<List<Remote>> GetGatewayRemotesNotInRooms(string plantHandle, string gatewayHandle);
        /// <summary>
        /// DeleteGateway and DeleteDevice take a Device object, while DeletePlant and DeleteRoom
        /// take handles.
        /// </summary>
        Task DeleteGateway(Device device);
    }
}
