/*
 * Synchronises stored plants and their child records with plant data from an API model. Keys,
 * devices, device buttons, virtual buttons and scenarios are brought in line with the incoming
 * arrays. When ApplicationNames.IsYesly accepts the platform's application name, plant settings,
 * rooms, room-remote links and remotes are brought in line as well. Update drives the import and
 * hands each collection to a static helper that matches rows by handle through CommonDatabase,
 * creates or overwrites them, and removes rows the data no longer lists. UpdateGateway stores one
 * gateway device and relinks its key, and UpdatePlantsStatus retires local active plants the
 * server no longer reports as active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarlaVia.Model;
using Newtonsoft.Json;

namespace GarlaVia
{
    public class PlantUpdaterV2
    {
        /// <summary>
        /// Supplies the application name, which decides whether settings, rooms and remotes are
        /// imported, and the error log used when an import fails.
        /// </summary>
        private readonly IPlatformService platform;
        /// <summary>
        /// Every read and write goes through this instance; the static helpers receive it as a
        /// parameter instead of reading the field.
        /// </summary>
        private readonly CommonDatabase database;

        public PlantUpdaterV2(IPlatformService platform, CommonDatabase database)
        {
            if (platform == null)
                throw new ArgumentNullException(nameof(platform));
            if (database == null)
                throw new ArgumentNullException(nameof(database));

            this.platform = platform;
            this.database = database;
        }

        /// <summary>
        /// Returns the stored plant after import, the reloaded plant after a deletion, or null when
        /// the incoming plant is deleted or unavailable and nothing was deleted. Only a locally
        /// Active plant reacts to a Deleted or Unavailable status. A plant in any other local
        /// status is left as it is, and null is returned.
        /// </summary>
        public async Task<Plant> Update(ApiPlant plant, int userId, string clientId, ApiPlantData plantData, string settingsData)
        {
            if (plant == null)
                throw new ArgumentNullException(nameof(plant));

            var existing = await database.LoadPlant(plant.Handle);
            // Deleted is checked first, so a plant that is both Deleted and Unavailable is deleted
            // rather than marked Unavailable.
            if (plant.Status == PlantStatus.Deleted || plant.ClientStatus == PlantClientStatus.Unavailable)
            {
                if (existing != null && existing.Status == PlantStatus.Active)
                {
                    if (plant.Status == PlantStatus.Deleted)
                    {
                        await database.DeletePlant(existing.Handle, true, PlantStatus.Deleted);
                        // Reloads after DeletePlant so the caller sees the row as DeletePlant left
                        // it, not the in-memory object.
                        return await database.LoadPlant(existing.Handle);
                    }

                    if (plant.ClientStatus == PlantClientStatus.Unavailable)
                    {
                        existing.Status = PlantStatus.Unavailable;
                        await database.UpdatePlant(existing);
                    }
                }
                return null;
            }

            // A plant seen for the first time is created with only its handle; UpdatePlant fills
            // in the rest below.
            if (existing == null)
                existing = await database.CreatePlant(plant.Handle, null);

            UpdatePlant(existing, plant);
            existing.UserId = userId;
            // Import status is saved before any child records are written. It is replaced by
            // Active only at the final save, so the stored plant shows Import for as long as the
            // children are being rewritten.
            existing.Status = PlantStatus.Import;
            await database.UpdatePlant(existing);

            // Without plantData, only the plant row and its client fields are refreshed, and every
            // child record is left untouched.
            if (plantData != null)
            {
                // Any exception here, including a malformed settingsData string or a null child
                // array, is logged and swallowed. The plant is still saved as Active with whatever
                // children were written before the failure.
                try
                {
                    // Settings are parsed before any child is touched, so invalid JSON aborts the
                    // import without changing any child table.
                    var settings = settingsData == null ? null : JsonConvert.DeserializeObject<ApiPlantSettings>(settingsData);

                    // Devices and virtual buttons are written before the remote step further down,
                    // which builds remotes from the same plantData arrays.
                    await UpdateKeys(existing.Handle, database, plantData.Keys);
                    await UpdateDevices(existing.Handle, database, plantData.Devices);
                    await UpdateDeviceButtons(existing.Handle, database, plantData.DeviceButtons);
                    await UpdateVirtualButtons(existing.Handle, database, plantData.VirtualButtons);
                    await UpdateScenarios(existing.Handle, database, plantData.Scenarios);

                    if (ApplicationNames.IsYesly(platform.ApplicationName))
                    {
                        if (settings != null)
                        {
                            // Rooms are written before UpdateRoomRemotes so that the room handles
                            // it clears and links belong to the rooms just stored.
                            await UpdatePlantSettings(database, settings.Settings);
                            await UpdateRooms(existing.Handle, database, settings.Rooms);
                            await UpdateRoomRemotes(database, settings.Rooms, settings.RoomRemotes);
                        }

                        // Deleting every remote first leaves UpdateRemotes with no stored remotes
                        // to match. All remotes are then recreated, taking names and icons from
                        // settings or from the defaults for new remotes.
                        if (plant.SyncHomeSettings)
                        {
                            await database.DeleteRemotes(plant.Handle);
                        }

                        // settings may be null here, in which case no remote gets a name from
                        // settings and existing remotes keep their stored names.
                        await UpdateRemotes(existing.Handle, database, settings?.Remotes, plantData.Devices, plantData.VirtualButtons);
                    }
                }
                catch (Exception exc)
                {
                    platform.Error(exc, "Exception while importing plant {0}", plant.Handle);
                }
            }

            existing.ClientId = clientId;
            // A missing client key index is stored as 0.
            existing.ClientSerial = plant.ClientKeyIndex ?? 0;

            existing.Status = PlantStatus.Active;

            await database.UpdatePlant(existing);
            return existing;
        }

        /// <summary>
        /// Creates or refreshes the gateway device at gatewayAddress and points the gateway key at
        /// it. The device is saved before the key lookup, so when no key is found the device
        /// changes stay stored even though the method throws.
        /// </summary>
        public async Task<Device> UpdateGateway(Plant plant, int userId, string gatewayAddress, string gatewayName, GatewayConfigurationData data)
        {
            if (plant == null)
                throw new ArgumentNullException(nameof(plant));
            if (gatewayAddress == null)
                throw new ArgumentNullException(nameof(gatewayAddress));
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // The gateway is matched by address, not by handle, so a gateway that reports a new
            // handle for a known address reuses the same row.
            var existing = await database.LoadDeviceByAddress(plant.Handle, gatewayAddress);
            if (existing == null)
                existing = await database.CreateDevice(plant.Handle, data.GatewayHandle);

            // Runs before the handle is overwritten below, so devices are unassigned from the
            // handle the stored row had before this call.
            await database.UnassignAllDevicesFromGateway(existing.Handle);

            existing.Tag = DeviceInfo.FinderGateway;
            existing.Address = gatewayAddress;
            // The whole configuration object is kept as JSON in the device's Configuration column.
            existing.Configuration = JsonConvert.SerializeObject(data);
            existing.UserId = userId;
            existing.Handle = data.GatewayHandle;
            existing.Name = gatewayName;

            await database.UpdateDevice(existing);

            // The key is looked up first by the lower-cased address and then by the gateway
            // handle. The first lookup that returns a key wins.
            var key = await database.LoadKeyByDevice(existing.Address.ToLowerInvariant(), Key.TypeGateway, 0);
            if (key == null)
                key = await database.LoadKeyByDevice(existing.Handle, Key.TypeGateway, 0);
            if (key == null)
                throw new InvalidOperationException("Gateway does not have a key: " + existing.Address + "/" + existing.Handle);

            key.DeviceHandle = existing.Handle;
            await database.UpdateKey(key);

            return existing;
        }

        /// <summary>
        /// Finds the user's locally Active plants whose handles are not among the incoming Active
        /// plants, and deletes each one through DeletePlant. The status passed to DeletePlant comes
        /// from the matching incoming plant, or is Deleted when the server did not send that plant.
        /// </summary>
        public async Task UpdatePlantsStatus(int userId, IEnumerable<ApiPlant> plants)
        {
            if (plants == null)
                throw new ArgumentNullException(nameof(plants));

            // This query is deferred and is evaluated by Except below, so plants is enumerated
            // again for every handle in the loop.
            var activePlantsHandles = plants.Where(x => x.Status == PlantStatus.Active).Select(x => x.Handle);
            var handlesToUpdateStatus = (await database.ListPlants(userId))
                .Where(x => x.Status == PlantStatus.Active)
                .Select(x => x.Handle)
                .Except(activePlantsHandles);

            // For example, with local active plants A, B and C, and incoming A Active and B
            // Unavailable, A is kept, B is deleted with status Unavailable, and C is deleted with
            // status Deleted.
            foreach (var handle in handlesToUpdateStatus)
            {
                // SingleOrDefault throws if plants lists the same handle twice.
                var apiPlant = plants.SingleOrDefault(x => x.Handle == handle);
                var status = apiPlant?.Status ?? PlantStatus.Deleted;
                // The second argument is true only when the application name equals
                // ApplicationNames.Yesly exactly.
                await database.DeletePlant(handle, platform.ApplicationName == ApplicationNames.Yesly, status);
            }
        }

        /// <summary>
        /// Removes stored keys of the plant whose handles are missing from keys, then creates or
        /// overwrites one key per entry. Deleting first means the listing below holds only keys
        /// that are still wanted. A null array throws here, and Update catches the exception.
        /// </summary>
        private static async Task UpdateKeys(string plantHandle, CommonDatabase database, Key[] keys)
        {
            await database.DeleteKeysNotIn(plantHandle, keys.Select(x => x.Handle).ToArray());
            var existingKeys = await database.ListKeysByPlant(plantHandle);

            foreach (var key in keys)
            {
                // SingleOrDefault throws if two stored keys share a handle.
                var existing = existingKeys.SingleOrDefault(x => x.Handle == key.Handle);
                if (existing == null)
                    existing = await database.CreateKey(key.Handle);
                UpdateKey(existing, key);
                await database.UpdateKey(existing);
            }
        }

        /// <summary>
        /// Same pattern as UpdateKeys. The delete runs first and each device is then matched by
        /// handle, created if new, and overwritten from the incoming device.
        /// </summary>
        private static async Task UpdateDevices(string plantHandle, CommonDatabase database, Device[] devices)
        {
            await database.DeleteDevicesNotIn(plantHandle, devices.Select(x => x.Handle).ToArray());
            var existingDevices = await database.ListDevicesByPlant(plantHandle);

            foreach (var device in devices)
            {
                var existing = existingDevices.SingleOrDefault(x => x.Handle == device.Handle);
                if (existing == null)
                    existing = await database.CreateDevice(plantHandle, device.Handle);
                UpdateDevice(existing, device);
                await database.UpdateDevice(existing);
            }
        }

        /// <summary>
        /// Rebuilds the remotes for the plant from its devices and virtual buttons. Each stored
        /// remote that is matched is taken out of oldRemotes, either here or by the per-device
        /// helpers. Whatever remains in oldRemotes at the end is deleted.
        /// </summary>
        private static async Task UpdateRemotes(string plantHandle, CommonDatabase database, Remote[] settingsRemotes, Device[] devices, VirtualButton[] virtualButtons)
        {
            var oldRemotes = await database.ListRemotesByPlant(plantHandle);

            foreach (var device in devices)
            {
                // Only the listed device tags produce remotes. A device with any other tag gets
                // none, so any stored remote for it is left in oldRemotes and deleted at the end.
                switch (device.Tag)
                {
                    case DeviceInfo.Finder1322:
                    case DeviceInfo.Finder13S2:
                    case DeviceInfo.Finder1372:
                        await UpdateRemotesFor1372(database, oldRemotes, settingsRemotes, device);
                        break;

                    case DeviceInfo.Finder1521:
                    case DeviceInfo.Finder1571:
                    case DeviceInfo.Finder1521Led:
                        await UpdateRemotesFor1571(database, oldRemotes, settingsRemotes, device);
                        break;
                }
            }

            foreach (var virtualButton in virtualButtons)
            {
                var isNewRemote = false;
                // A virtual button gets exactly one remote, with channel and counts set to 0 by
                // UpdateRemote. settingsRemotes may be null, which gives no settings match.
                var fromSettings = settingsRemotes?.SingleOrDefault(x => x.VirtualButtonHandle == virtualButton.Handle);
                var existing = oldRemotes.SingleOrDefault(x => x.VirtualButtonHandle == virtualButton.Handle);
                if (existing == null)
                {
                    existing = await database.CreateRemoteForVirtualButton(virtualButton.Handle, fromSettings?.Handle);
                    isNewRemote = true;
                }
                else
                {
                    oldRemotes.Remove(existing);
                }

                UpdateRemote(existing, virtualButton);

                // Settings names win. Defaults apply only to a newly created remote, so an
                // existing remote without a settings entry keeps its stored name and icon.
                if (fromSettings != null)
                {
                    existing.Name1 = fromSettings.Name1;
                    existing.Icon1 = fromSettings.Icon1;
                }
                else if (isNewRemote)
                {
                    existing.Name1 = virtualButton.Name;
                    existing.Icon1 = "device_scenario";
                }

                await database.UpdateRemote(existing);
            }

            // Remotes not claimed by any device or virtual button in this import are removed.
            foreach (var remote in oldRemotes)
                await database.DeleteRemote(remote);
        }

        /// <summary>
        /// Manages up to two remotes for a device decoded as Device13xxData. The channel-1 remote's
        /// ChannelsCount and ButtonsCount come from the channel-1 function. A channel-2 remote
        /// exists only while channel 2 is not off and channel 1 is not IsChannel1Only.
        /// </summary>
        private static async Task UpdateRemotesFor1372(CommonDatabase database, List<Remote> oldRemotes, Remote[] settingsRemotes, Device device)
        {
            var isNewRemote = false;
            var deviceData = Device13xxData.Deserialize(device);
            var ch1function = deviceData.GetFunction(1);
            var ch2function = deviceData.GetFunction(2);

            // A channel-1 function with IsChannel1Only gives a channelsCount of 2, and one with
            // IsChannel1DoubleButton gives a buttonsCount of 2. Otherwise each count is 1.
            var channelsCount = ch1function.IsChannel1Only ? 2 : 1;
            var buttonsCount = ch1function.IsChannel1DoubleButton ? 2 : 1;

            var fromSettings = settingsRemotes?.SingleOrDefault(x => x.DeviceHandle == device.Handle && x.ChannelsCount == channelsCount && x.ButtonsCount == buttonsCount && x.DeviceChannel == 1);
            // Matching includes both counts. When the channel-1 function changes, for example from
            // counts 1/1 to 2/2, the old remote no longer matches and stays in oldRemotes, so the
            // caller deletes it while a new remote is created here.
            var existingFullRemote = oldRemotes.SingleOrDefault(x => x.DeviceHandle == device.Handle && x.ChannelsCount == channelsCount && x.ButtonsCount == buttonsCount && x.DeviceChannel == 1);
            if (existingFullRemote == null)
            {
                if (!ch1function.IsOff)
                {
                    existingFullRemote = await database.CreateRemoteForDevice(device.Handle, 1, fromSettings?.Handle);
                    isNewRemote = true;
                }
            }
            else
            {
                oldRemotes.Remove(existingFullRemote);
            }
            if (existingFullRemote != null)
            {
                // An existing remote whose channel 1 is now off is deleted at once. It has already
                // been taken out of oldRemotes, so the caller will not try to delete it a second
                // time.
                if (ch1function.IsOff)
                {
                    await database.DeleteRemote(existingFullRemote);
                }
                else
                {
                    UpdateRemote(existingFullRemote, device, 1, channelsCount, buttonsCount);

                    if (fromSettings != null)
                    {
                        existingFullRemote.Name1 = fromSettings.Name1;
                        existingFullRemote.Name2 = fromSettings.Name2;
                        existingFullRemote.Icon1 = fromSettings.Icon1;
                        existingFullRemote.Icon2 = fromSettings.Icon2;
                    }
                    else if (isNewRemote)
                    {
                        existingFullRemote.Name1 = deviceData.GetName(1);
                        existingFullRemote.Icon1 = "device_light_bulb";
                        // A second name and icon are filled only when the channel-1 remote covers
                        // two channels.
                        if (channelsCount == 2)
                        {
                            existingFullRemote.Name2 = deviceData.GetName(2);
                            existingFullRemote.Icon2 = "device_light_bulb";
                        }
                    }
                    await database.UpdateRemote(existingFullRemote);
                }
            }

            // In both cases any stored channel-2 remote stays in oldRemotes, so UpdateRemotes
            // deletes it.
            if (ch2function.IsOff || ch1function.IsChannel1Only)
                return;

            // Channel-2 matching ignores the counts, because this remote is always written with
            // one channel and one button.
            fromSettings = settingsRemotes?.SingleOrDefault(x => x.DeviceHandle == device.Handle && x.DeviceChannel == 2);
            existingFullRemote = oldRemotes.SingleOrDefault(x => x.DeviceHandle == device.Handle && x.DeviceChannel == 2);
            if (existingFullRemote == null)
            {
                existingFullRemote = await database.CreateRemoteForDevice(device.Handle, 2, fromSettings?.Handle);
                isNewRemote = true;
            }
            else
            {
                oldRemotes.Remove(existingFullRemote);
                // Reset explicitly because isNewRemote may still be true from the channel-1
                // remote.
                isNewRemote = false;
            }
            UpdateRemote(existingFullRemote, device, 2, 1, 1);

            if (fromSettings != null)
            {
                existingFullRemote.Name1 = fromSettings.Name1;
                existingFullRemote.Icon1 = fromSettings.Icon1;
            }
            else if (isNewRemote)
            {
                existingFullRemote.Name1 = deviceData.GetName(2);
                existingFullRemote.Icon1 = "device_light_bulb";
            }
            await database.UpdateRemote(existingFullRemote);
        }

        /// <summary>
        /// Keeps a single channel-1 remote, with one channel and one button, for a device decoded
        /// as Device15xxData. Any other stored remote for the device stays in the caller's list and
        /// is deleted there.
        /// </summary>
        private static async Task UpdateRemotesFor1571(CommonDatabase database, List<Remote> remotes, Remote[] settingsRemotes, Device device)
        {
            var isNewRemote = false;
            var deviceData = Device15xxData.Deserialize(device);
            deviceData.GetFunction(device.Tag, 1);

            var fromSettings = settingsRemotes?.SingleOrDefault(x => x.DeviceHandle == device.Handle && x.DeviceChannel == 1);
            var existingFullRemote = remotes.SingleOrDefault(x => x.DeviceHandle == device.Handle && x.DeviceChannel == 1);
            if (existingFullRemote == null)
            {
                existingFullRemote = await database.CreateRemoteForDevice(device.Handle, 1, fromSettings?.Handle);
                isNewRemote = true;
            }
            else
            {
                remotes.Remove(existingFullRemote);
            }
            UpdateRemote(existingFullRemote, device, 1, 1, 1);

            if (fromSettings != null)
            {
                existingFullRemote.Name1 = fromSettings.Name1;
                existingFullRemote.Icon1 = fromSettings.Icon1;
            }
            else if (isNewRemote)
            {
                // The default name is the channel-1 name from the device data, or the device's own
                // name when that is null or empty.
                existingFullRemote.Name1 = string.IsNullOrEmpty(deviceData.GetName(1)) ? device.Name : deviceData.GetName(1);
                existingFullRemote.Icon1 = "device_light_bulb";
            }
            await database.UpdateRemote(existingFullRemote);
        }

        /// <summary>
        /// Same delete-then-upsert pattern as UpdateKeys. New rows are created with the plant
        /// handle carried by each device button.
        /// </summary>
        private static async Task UpdateDeviceButtons(string plantHandle, CommonDatabase database, DeviceButton[] deviceButtons)
        {
            await database.DeleteDeviceButtonsNotIn(plantHandle, deviceButtons.Select(x => x.Handle).ToArray());
            var existingDeviceButtons = await database.ListDeviceButtonsByPlant(plantHandle);

            foreach (var deviceButton in deviceButtons)
            {
                var existing = existingDeviceButtons.SingleOrDefault(x => x.Handle == deviceButton.Handle);
                if (existing == null)
                    existing = await database.CreateDeviceButton(deviceButton.PlantHandle, deviceButton.Handle);
                UpdateDeviceButton(existing, deviceButton);
                await database.UpdateDeviceButton(existing);
            }
        }

        /// <summary>
        /// Same delete-then-upsert pattern as UpdateKeys, creating new rows with each virtual
        /// button's own plant handle.
        /// </summary>
        private static async Task UpdateVirtualButtons(string plantHandle, CommonDatabase database, VirtualButton[] virtualButtons)
        {
            await database.DeleteVirtualButtonsNotIn(plantHandle, virtualButtons.Select(x => x.Handle).ToArray());
            var existingVirtualButtons = await database.ListVirtualButtonsByPlant(plantHandle);

            foreach (var virtualButton in virtualButtons)
            {
                var existing = existingVirtualButtons.SingleOrDefault(x => x.Handle == virtualButton.Handle);
                if (existing == null)
                    existing = await database.CreateVirtualButton(virtualButton.PlantHandle, virtualButton.Handle);
                UpdateVirtualButton(existing, virtualButton);
                await database.UpdateVirtualButton(existing);
            }
        }

        /// <summary>
        /// Scenarios are deleted after the upsert rather than before it. Each matched stored
        /// scenario is taken off the list, and the handles still on the list are deleted at the
        /// end.
        /// </summary>
        private static async Task UpdateScenarios(string plantHandle, CommonDatabase database, Scenario[] scenarios)
        {
            var existingScenarios = await database.ListScenariosByPlant(plantHandle);
            foreach (var scenario in scenarios)
            {
                var existing = existingScenarios.SingleOrDefault(x => x.Handle == scenario.Handle);
                if (existing == null)
                    existing = await database.CreateScenario(scenario.Handle);
                else
                    existingScenarios.Remove(existing);
                UpdateScenario(existing, scenario);
                await database.UpdateScenario(existing);
            }

            await database.DeleteScenariosIn(plantHandle, existingScenarios.Select(x => x.Handle).ToArray());
        }

        /// <summary>
        /// Null settings are skipped. The row is found or created by the plant handle inside the
        /// settings, not by the plant being imported.
        /// </summary>
        private static async Task UpdatePlantSettings(CommonDatabase database, PlantSettings settings)
        {
            if (settings == null)
                return;

            var existing = await database.LoadPlantSettings(settings.PlantHandle);
            if (existing == null)
                existing = await database.CreatePlantSettings(settings.PlantHandle);
            UpdatePlantSettings(existing, settings);
            await database.UpdatePlantSettings(existing);
        }

        /// <summary>
        /// When rooms is null, nothing is upserted and every stored room of the plant is deleted,
        /// because the list of rooms to remove is never reduced.
        /// </summary>
        private static async Task UpdateRooms(string plantHandle, CommonDatabase database, Room[] rooms)
        {
            var existingRooms = await database.ListRoomsByPlant(plantHandle);
            if (rooms != null)
            {
                foreach (var room in rooms)
                {
                    var existing = existingRooms.SingleOrDefault(x => x.Handle == room.Handle);
                    if (existing == null)
                        existing = await database.CreateRoom(room.PlantHandle, room.Handle);
                    else
                        existingRooms.Remove(existing);
                    UpdateRoom(existing, room);
                    await database.UpdateRoom(existing);
                }
            }

            await database.DeleteRoomsIn(plantHandle, existingRooms.Select(x => x.Handle).ToArray());
        }

        /// <summary>
        /// Clears the stored links of each incoming room and then recreates every link in
        /// roomRemotes. When rooms is null, no links are cleared, but the roomRemotes links are
        /// still created.
        /// </summary>
        private static async Task UpdateRoomRemotes(CommonDatabase database, Room[] rooms, RoomRemote[] roomRemotes)
        {
            if (rooms != null)
            {
                foreach (var roomHandle in rooms.Select(x => x.Handle))
                    await database.DeleteRoomRemotes(roomHandle);
            }

            if (roomRemotes != null)
            {
                foreach (var association in roomRemotes)
                    await database.CreateRoomRemote(association.RoomHandle, association.RemoteHandle);
            }
        }

        /// <summary>
        /// Copies the API fields onto the stored plant and clears Salt. ServerLastSave takes the
        /// server's save time, while LastSave is set to the local clock and IsCloud is always set
        /// to true.
        /// </summary>
        private static void UpdatePlant(Plant existing, ApiPlant update)
        {
            existing.ShowInHome = update.ShowInHome;
            existing.Salt = null;
            existing.Name = update.Name;
            existing.ShowInHome = update.ShowInHome;
            existing.SyncHomeSettings = update.SyncHomeSettings;
            existing.Role = update.Role;
            existing.AccessPolicy = update.AccessPolicy;
            existing.AccessFrom = update.AccessFrom;
            existing.AccessTo = update.AccessTo;
            existing.HasOwner = update.HasOwner;
            existing.ServerLastSave = update.LastSave;
            existing.Version = update.Version;
            existing.LastSave = DateTime.Now;
            existing.IsCloud = true;
            existing.UserCanEdit = update.UserCanEdit;
            existing.UserCanShare = update.UserCanShare;
            existing.UserCanPlayBle = update.UserCanPlayBle;
            existing.UserCanManageTechs = update.UserCanManageTechs;
            existing.UserCanManageGateways = update.UserCanManageGateways;
        }

        /// <summary>
        /// Overwrites every listed field except Counter. Counter only moves up: with a stored value
        /// of 5 and an incoming value of 3, it stays 5, and an incoming 7 replaces it.
        /// </summary>
        private static void UpdateKey(Key existing, Key update)
        {
            existing.Button = update.Button;
            existing.Channel = update.Channel;
            existing.DeviceButtonHandle = update.DeviceButtonHandle;
            existing.DeviceHandle = update.DeviceHandle;
            existing.Index = update.Index;
            existing.Pin = update.Pin;
            existing.ScenarioHandle = update.ScenarioHandle;
            existing.Secret = update.Secret;
            existing.Type = update.Type;
            existing.VirtualButtonHandle = update.VirtualButtonHandle;
            existing.UserId = update.UserId;
            existing.IsCloud = update.IsCloud;
            existing.LastSave = update.LastSave;

            if (existing.Counter < update.Counter)
                existing.Counter = update.Counter;
        }

        /// <summary>
        /// Plain copy of the device fields. Handle is not copied, so a device's identity stays as
        /// it was when it was matched or created.
        /// </summary>
        private static void UpdateDevice(Device existing, Device update)
        {
            existing.Address = update.Address;
            existing.Configuration = update.Configuration;
            existing.Data = update.Data;
            existing.DeviceId = update.DeviceId;
            existing.Name = update.Name;
            existing.Pin = update.Pin;
            existing.PlantHandle = update.PlantHandle;
            existing.Tag = update.Tag;
            existing.UserId = update.UserId;
            existing.IsCloud = update.IsCloud;
            existing.LastSave = update.LastSave;
            existing.GatewayHandle = update.GatewayHandle;
        }

        /// <summary>
        /// Sets only the device link and the channel shape. Names and icons are left to the
        /// callers, so a remote's stored names survive a reshape.
        /// </summary>
        private static void UpdateRemote(Remote existing, Device device, int channel, int channelCount, int buttonCount)
        {
            existing.DeviceHandle = device.Handle;
            existing.DeviceChannel = channel;
            existing.ChannelsCount = channelCount;
            existing.ButtonsCount = buttonCount;
        }

        /// <summary>
        /// A zero channel and zero counts are the values stored on every remote that comes from a
        /// virtual button.
        /// </summary>
        private static void UpdateRemote(Remote existing, VirtualButton virtualButton)
        {
            existing.VirtualButtonHandle = virtualButton.Handle;
            existing.DeviceChannel = 0;
            existing.ChannelsCount = 0;
            existing.ButtonsCount = 0;
        }

        private static void UpdateDeviceButton(DeviceButton existing, DeviceButton update)
        {
            existing.Data = update.Data;
            existing.Name = update.Name;
            existing.PlantHandle = update.PlantHandle;
            existing.Type = update.Type;
            existing.UserId = update.UserId;
            existing.IsCloud = update.IsCloud;
            existing.LastSave = update.LastSave;
        }

        private static void UpdateVirtualButton(VirtualButton existing, VirtualButton update)
        {
            existing.Name = update.Name;
            existing.PlantHandle = update.PlantHandle;
            existing.Secret = update.Secret;
            existing.Type = update.Type;
            existing.UserId = update.UserId;
            existing.IsCloud = update.IsCloud;
            existing.LastSave = update.LastSave;

            // The same rule applies as for keys: an incoming Counter lower than the stored one is
            // ignored.
            if (existing.Counter < update.Counter)
                existing.Counter = update.Counter;
        }

        private static void UpdateScenario(Scenario existing, Scenario update)
        {
            existing.Configuration = update.Configuration;
            existing.DeviceHandle = update.DeviceHandle;
            existing.Index = update.Index;
            existing.Name = update.Name;
            existing.Type = update.Type;
            existing.UserId = update.UserId;
            existing.IsCloud = update.IsCloud;
            existing.LastSave = update.LastSave;
        }

        /// <summary>
        /// Copies the name, plant handle and icon; UpdatePlantSettings above saves the result.
        /// </summary>
        private static void UpdatePlantSettings(PlantSettings existing, PlantSettings update)
        {
            existing.Name = update.Name;
            existing.PlantHandle = update.PlantHandle;
            existing.Icon = update.Icon;
        }

        /// <summary>
        /// Copies the name, plant handle, colour and icon onto the stored room; UpdateRooms saves
        /// it.
        /// </summary>
        private static void UpdateRoom(Room existing, Room update)
        {
            existing.Name = update.Name;
            existing.PlantHandle = update.PlantHandle;
            existing.Color = update.Color;
            existing.Icon = update.Icon;
        }
    }
}
