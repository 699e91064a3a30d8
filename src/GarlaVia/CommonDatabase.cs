/*
 * Reads and writes the records of a home-automation setup in a SQLite database through the
 * sqlite-net async connection. Plants own rooms, devices, device buttons, virtual buttons,
 * scenarios, keys and remotes, and these rows point at each other by string handles that default
 * to new GUIDs. Room membership of remotes lives in the rooms_remotes link table. Every method
 * runs on the one shared Connection, mostly one statement per call. Cascading deletes issue one
 * statement per table, and they run in an order where child rows go before the rows their
 * subqueries select from. The protected Safe helpers run schema statements on a synchronous locked
 * connection and swallow any failure.
 */
using GarlaVia.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace GarlaVia
{
    /// <summary>
    /// Each method first checks its required arguments and throws ArgumentNullException, before any
    /// database call is made.
    /// </summary>
    public class CommonDatabase
    {
        /// <summary>
        /// This is the single async connection used by every query here. It is public, so other
        /// code can run statements on the same database.
        /// </summary>
        public readonly SQLiteAsyncConnection Connection;

        public CommonDatabase(SQLiteAsyncConnection connection)
        {
            // The connection is rejected when null, so every later call can use it without a null
            // check.
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }


        #region Configuration

        /// <summary>
        /// Writes the configuration row back by its primary key through UpdateAsync. Unlike several
        /// other update methods here, no LastSave stamp is set.
        /// </summary>
        public Task UpdateConfiguration(Configuration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));
            return Connection.UpdateAsync(configuration);
        }

        #endregion


        #region Debugging 

        public async Task DebugButtons()
        {
            var buttons = await Connection.QueryAsync<VirtualButton>("SELECT * FROM virtual_buttons");
            var remotes = await Connection.QueryAsync<Remote>("SELECT * FROM remotes");
            return;
        }

        public async Task<string> DebugLoadGatewayHandle()
        {
            // Loads every device sorted by last_save with the newest first, then filters by tag in
            // memory. The gateway picked is therefore the most recently saved one.
            var gateway = (await Connection.QueryAsync<Device>("SELECT * FROM devices ORDER BY last_save DESC"))
                .FirstOrDefault(x => x.Tag == DeviceInfo.FinderGateway);
            // Configuration holds a JSON object, and only its gatewayHandle property is read. With
            // no gateway device the method returns null without parsing anything.
            return gateway != null ? (string)JObject.Parse(gateway.Configuration)["gatewayHandle"] : null;
        }

        #endregion 


        #region General helpers 

        /// <summary>
        /// Runs raw SQL on the synchronous locked connection it is given, not on Connection. Any
        /// exception is caught and dropped, so callers get no sign that the statement failed.
        /// </summary>
        protected void SafeExecute(SQLiteConnectionWithLock conn, string sql)
        {
            try
            {
                conn.Execute(sql);
            }
            catch
            {
                // does not throw 
            }
        }
                                                   
        /// <summary>
        /// Creates the table for the mapped type on the given locked connection. Every exception is
        /// swallowed, the same way as in SafeExecute.
        /// </summary>
        protected void SafeCreateTable<TTable>(SQLiteConnectionWithLock conn)
        {
            try
            {
                conn.CreateTable<TTable>();
            }
            catch
            {
                // does not throw
            }
        }

        /// <summary>
        /// Drops the table mapped to TTable. A missing table or any other error is ignored.
        /// </summary>
        protected void SafeDropTable<TTable>(SQLiteConnectionWithLock conn)
        {
            try
            {
                conn.DropTable<TTable>();
            }
            catch
            {
                // does not throw
            }
        }

        /// <summary>
        /// Drops a table by its raw name, which is concatenated into the SQL as it is. Errors are
        /// swallowed.
        /// </summary>
        protected void SafeDropTable(SQLiteConnectionWithLock conn, string tableName)
        {
            try
            {
                conn.Execute("DROP TABLE " + tableName);
            }
            catch
            {
                // does not throw
            }
        }

        /// <summary>
        /// Builds a SQL string literal for the IN lists used below. It wraps the value in single
        /// quotes and doubles any embedded quote, so a'b becomes 'a''b'. A null value becomes the
        /// empty literal ''.
        /// </summary>
        private static string QuoteSql(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }
        #endregion 


        #region Plants 

        /// <summary>
        /// Inserts a new plant that is always marked Active. When no handle is given, a fresh GUID
        /// string is used, so two calls without a handle never collide on handle.
        /// </summary>
        public async Task<Plant> CreatePlant(string handle = null, string name = null)
        {
            var plant = new Plant
            {
                Handle = handle ?? Guid.NewGuid().ToString(), 
                Name = name, 
                Status = PlantStatus.Active
            };
            await Connection.InsertAsync(plant);
            return plant;
        }
        public async Task<Plant> LoadPlant(string handle)
        {
            if (handle == null)
                throw new ArgumentNullException(nameof(handle));
            // Returns the first plant with this handle, or null when there is none.
            return await Connection.Table<Plant>().Where(x => x.Handle == handle).FirstOrDefaultAsync();
        }
        
        public async Task UpdatePlant(Plant plant)
        {
            if (plant == null)
                throw new ArgumentNullException(nameof(plant));
            // The LastSave stamp is set in UTC before the update, so the stored row always carries
            // the time of this save.
            plant.LastSave = DateTime.UtcNow;
            await Connection.UpdateAsync(plant);
        }
        public async Task<List<Plant>> ListPlants(int userId)
        {
            // Reads the whole plants table and filters in memory, because the user condition
            // includes a null check that is easier to express in LINQ.
            var plants = await Connection.Table<Plant>().ToListAsync();

            // A plant matches when it belongs to userId. When userId is 0, unowned plants with a
            // null UserId also match. Plants whose status is Deleted (the soft delete that
            // DeletePlant does) are hidden, and the result is sorted by Id.
            return plants
                .Where(x => (x.UserId == userId || x.UserId == null && userId == 0) && x.Status != PlantStatus.Deleted)
                .OrderBy(x => x.Id)
                .ToList();
        }

        public async Task SetPlantActive(string handle)
        {
            // The SQL assigns the comparison handle = ? to is_active in one statement. Rows whose
            // handle equals the argument get 1, and all other plants get 0, so switching the
            // active plant needs no separate reset.
            await Connection.ExecuteAsync("UPDATE plants SET is_active = handle = ?", handle);
        }

        public async Task SetPlantOwner(string handle, int userId)
        {
            // Sets the owner column directly by handle without loading the row. LastSave is not
            // touched.
            await Connection.ExecuteAsync("UPDATE plants SET user_id = ? WHERE handle = ?", userId, handle);
        }
        #endregion

        #region Plants - Settings 

        /// <summary>
        /// Inserts a settings row tied to the plant handle with every other field left at its
        /// default.
        /// </summary>
        public async Task<PlantSettings> CreatePlantSettings(string plantHandle)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            var plantSettings = new PlantSettings { PlantHandle = plantHandle };
            await Connection.InsertAsync(plantSettings);
            return plantSettings;
        }

        public async Task<PlantSettings> LoadPlantSettings(string plantHandle)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            // Returns the first settings row for the plant, or null when none has been created
            // yet.
            return await Connection.Table<PlantSettings>().Where(x => x.PlantHandle == plantHandle).FirstOrDefaultAsync();
        }

        public async Task UpdatePlantSettings(PlantSettings plantSettings)
        {
            if (plantSettings == null)
                throw new ArgumentNullException(nameof(plantSettings));
            await Connection.UpdateAsync(plantSettings);
        }
        #endregion  


        #region Plants - Shares 

        /// <summary>
        /// Only plantHandle is required. The share's own handle may be null and is stored as given.
        /// </summary>
        public async Task<PlantShared> CreatePlantShared(string handle, string plantHandle)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            var instance = new PlantShared {Handle = handle, PlantHandle = plantHandle};
            await Connection.InsertAsync(instance);
            return instance;
        }

        /// <summary>
        /// Looks up a share by its numeric Id and returns null when it is absent.
        /// </summary>
        public Task<PlantShared> LoadPlantShared(int id)
        {
            return Connection.Table<PlantShared>().Where(x => x.Id == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Looks up a share by handle. A null handle is not rejected here.
        /// </summary>
        public Task<PlantShared> LoadPlantShared(string handle)
        {
            return Connection.Table<PlantShared>().Where(x => x.Handle == handle).FirstOrDefaultAsync();
        }

        public async Task UpdatePlantShared(PlantShared plantShared, string status = null)
        {
            if (plantShared == null)
                throw new ArgumentNullException(nameof(plantShared));
            // A null status keeps whatever Status the object already holds. Any other value
            // replaces it before the update.
            if (status != null)
            {
                plantShared.Status = status;
            }
            await Connection.UpdateAsync(plantShared);
        }

        public async Task DeletePlantShared(PlantShared plantShared)
        {
            if (plantShared == null)
                throw new ArgumentNullException(nameof(plantShared));
            await Connection.DeleteAsync(plantShared);
        }

        public async Task<List<PlantShared>> ListPlantsShared(int userId, string plantHandle = null)
        {
            // A null plantHandle disables the plant filter, so all shares of the user are
            // returned, oldest SharedOn first.
            return await Connection.Table<PlantShared>()
                .Where(x => x.UserId == userId && (plantHandle == null || x.PlantHandle == plantHandle))
                .OrderBy(x => x.SharedOn)
                .ToListAsync();
        }

        #endregion 


        #region Plants - Clear 

        /// <summary>
        /// Clears a plant's contents. With the default status, the plant row is kept and marked
        /// Deleted. A null status removes the row, and any other status is stored in place of
        /// Deleted. isYesly also removes remotes, room links, rooms and settings.
        /// </summary>
        public async Task DeletePlant(string plantHandle, bool isYesly = false, string status = PlantStatus.Deleted)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));

            // The plant is loaded before anything is deleted. Its children are still removed even
            // when the plant row itself is missing.
            var plant = await LoadPlant(plantHandle);

            if (isYesly)
            {
                // Remotes and room links are selected by subqueries on devices and rooms. They
                // must go before devices and rooms are deleted, or those subqueries would match
                // nothing.
                await Connection.ExecuteAsync("DELETE FROM remotes WHERE device_handle IN (SELECT handle FROM devices WHERE plant_handle = ?)", plantHandle);
                // Room links are removed before rooms, since the subquery finds them through the
                // plant's rooms.
                await Connection.ExecuteAsync("DELETE FROM rooms_remotes WHERE room_handle IN (SELECT handle FROM rooms WHERE plant_handle = ?)", plantHandle);
                await Connection.ExecuteAsync("DELETE FROM rooms WHERE plant_handle = ?", plantHandle);
                await Connection.ExecuteAsync("DELETE FROM plant_settings WHERE plant_handle = ?", plantHandle);
            }
            // Scenarios and keys are found through the plant's devices, so these two deletes also
            // have to run before the devices delete that follows.
            await Connection.ExecuteAsync("DELETE FROM scenarios WHERE device_handle IN (SELECT handle FROM devices WHERE plant_handle = ?)", plantHandle);
            await Connection.ExecuteAsync("DELETE FROM keys WHERE device_handle IN (SELECT handle FROM devices WHERE plant_handle = ?)", plantHandle);
            // Device buttons and virtual buttons carry plant_handle directly, so their deletes do
            // not depend on the order of the other statements.
            await Connection.ExecuteAsync("DELETE FROM device_buttons WHERE plant_handle = ?", plantHandle);
            await Connection.ExecuteAsync("DELETE FROM devices WHERE plant_handle = ?", plantHandle);
            await Connection.ExecuteAsync("DELETE FROM virtual_buttons WHERE plant_handle = ?", plantHandle);
            if (plant != null)
            {
                // A non-null status is a soft delete: the row stays and UpdatePlant stamps
                // LastSave. A null status deletes the row by its primary key.
                if (status != null)
                {
                    plant.Status = status;
                    await UpdatePlant(plant);
                }
                else
                {
                    await Connection.DeleteAsync(plant);
                }
            }
        }

        #endregion 


        #region Rooms

        /// <summary>
        /// Inserts a room under the plant. A null roomHandle is replaced by a new GUID, so callers
        /// can either supply a known handle or let one be generated.
        /// </summary>
        public async Task<Room> CreateRoom(string plantHandle, string roomHandle)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));

            var room = new Room
            {
                Handle = roomHandle ?? Guid.NewGuid().ToString(), 
                PlantHandle = plantHandle, 
            };
            await Connection.InsertAsync(room);
            return room;
        }

        public async Task<Room> LoadRoom(string handle)
        {
            if (handle == null)
                throw new ArgumentNullException(nameof(handle));
            // Returns the first room with this handle, or null.
            return await Connection.Table<Room>().Where(x => x.Handle == handle).FirstOrDefaultAsync();
        }

        public async Task<List<RoomRemote>> ListRoomRemotes(string roomHandle)
        {
            if (roomHandle == null)
                throw new ArgumentNullException(nameof(roomHandle));
            // Returns every link row for the room. The remotes themselves are not loaded.
            return await Connection.Table<RoomRemote>().Where(x => x.RoomHandle == roomHandle).ToListAsync();
        }

        public async Task<int> DeleteRoomRemotes(string roomHandle)
        {
            if (roomHandle == null)
                throw new ArgumentNullException(nameof(roomHandle));
            // Deletes all remote links of the room and returns the number of rows removed, which
            // is 0 when the room had none.
            return await Connection.ExecuteAsync("DELETE FROM rooms_remotes WHERE room_handle = ?", roomHandle);
        }

        public async Task CreateRoomRemote(string roomHandle, string remoteHandle)
        {
            if (roomHandle == null)
                throw new ArgumentNullException(nameof(roomHandle));
            if (remoteHandle == null)
                throw new ArgumentNullException(nameof(remoteHandle));
            // Adds one link row. Nothing prevents the same room and remote pair from being linked
            // twice.
            await Connection.InsertAsync(new RoomRemote
            {
                RoomHandle = roomHandle, 
                RemoteHandle = remoteHandle, 
            });
        }

        public async Task UpdateRoom(Room room)
        {
            if (room == null)
                throw new ArgumentNullException(nameof(room));
            // Saves the room by primary key with no LastSave stamp.
            await Connection.UpdateAsync(room);
        }

        public async Task DeleteRoom(string roomHandle)
        {
            if (roomHandle == null)
                throw new ArgumentNullException(nameof(roomHandle));
            // Removes only the rooms row. Its rooms_remotes links stay unless DeleteRoomRemotes or
            // RemoveRemotesFromRoom is also called, whereas DeleteRoomsIn removes both.
            await Connection.ExecuteAsync("DELETE FROM rooms WHERE handle = ?", roomHandle);
        }

        public async Task DeleteRoomsIn(string plantHandle, string[] handles)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            if (handles == null)
                throw new ArgumentNullException(nameof(handles));
            // Joins quoted handles into an IN list. An empty array gives an empty string, and the
            // guard below then skips both deletes; a single null handle still yields '' and runs
            // them.
            var handlesIn = string.Join(",", handles.Select(QuoteSql)).Trim();
            if (handlesIn.Length > 0)
            {
                // Links are deleted before rooms. The link rows match by handle directly, so this
                // order keeps no rows pointing at deleted rooms. plantHandle is checked but does
                // not limit the deletes.
                await Connection.ExecuteAsync("DELETE FROM rooms_remotes WHERE room_handle IN (" + handlesIn + ")");
                await Connection.ExecuteAsync("DELETE FROM rooms WHERE handle IN (" + handlesIn + ")");
            }
        }

        public async Task<List<Room>> ListRoomsByPlant(string plantHandle)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            // Returns every room of the plant in the order the table query yields them.
            return await Connection.Table<Room>().Where(x => x.PlantHandle == plantHandle).ToListAsync();
        }

        public async Task<List<Room>> ListRoomsForExport(string plantHandle, string[] roomHandles)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            // A null room list means export all rooms of the plant. Otherwise only the listed
            // rooms that also belong to the plant are returned.
            if (roomHandles == null)
                return await ListRoomsByPlant(plantHandle);
            else
            {
                var handlesIn = string.Join(",", roomHandles.Select(QuoteSql));
                // The plant handle is a bound parameter. The room handles are inlined through
                // QuoteSql, because sqlite-net binds one value per placeholder.
                return await Connection.QueryAsync<Room>(@"SELECT * FROM rooms WHERE plant_handle = ? AND handle IN (" + handlesIn + ")", plantHandle);
            }
        }
        public async Task<int> RoomsCountByPlant(string plantHandle)
        {
            // Counts the plant's rooms. count(*) on no rows already gives 0, and the coalesce
            // keeps the result a number.
            return await Connection.ExecuteScalarAsync<int>(@"SELECT coalesce(count(*), 0) FROM rooms WHERE plant_handle = ?", plantHandle);
        }
        #endregion


        #region Remotes

        /// <summary>
        /// A device remote is identified by device handle plus channel. LoadRemoteByDevice looks
        /// remotes up by that same pair.
        /// </summary>
        public async Task<Remote> CreateRemoteForDevice(string deviceHandle, int deviceChannel, string remoteHandle = null)
        {
            if (deviceHandle == null)
                throw new ArgumentNullException(nameof(deviceHandle));

            var remote = new Remote
            {
                Handle = remoteHandle ?? Guid.NewGuid().ToString(), 
                DeviceHandle = deviceHandle, 
                DeviceChannel = deviceChannel
            };
            await Connection.InsertAsync(remote);
            return remote;
        }

        /// <summary>
        /// A remote is bound either to a device channel or to a virtual button. This variant sets
        /// only VirtualButtonHandle, and the plant queries below reach such remotes through
        /// virtual_buttons.
        /// </summary>
        public async Task<Remote> CreateRemoteForVirtualButton(string virtualButtonHandle, string remoteHandle = null)
        {
            if (virtualButtonHandle == null)
                throw new ArgumentNullException(nameof(virtualButtonHandle));

            var remote = new Remote
            {
                Handle = remoteHandle ?? Guid.NewGuid().ToString(),
                VirtualButtonHandle = virtualButtonHandle
            };
            await Connection.InsertAsync(remote);
            return remote;
        }

        /// <summary>
        /// Inserts a link row built by the caller. It has the same effect as CreateRoomRemote, but
        /// takes a ready object.
        /// </summary>
        public async Task InsertRemoteInRoom(RoomRemote roomRemote)
        {
            if (roomRemote == null)
                throw new ArgumentNullException(nameof(roomRemote));
            await Connection.InsertAsync(roomRemote);
        }

        public async Task RemoveRemotesFromRoom(string roomHandle)
        {
            if (roomHandle == null)
                throw new ArgumentNullException(nameof(roomHandle));
            // Removes every link of the room. Unlike DeleteRoomRemotes, the affected row count is
            // discarded.
            await Connection.ExecuteAsync("DELETE FROM rooms_remotes WHERE room_handle = ?", roomHandle);
        }

        public async Task RemoveRemoteFromRoom(RoomRemote roomRemote)
        {
            if (roomRemote == null)
                throw new ArgumentNullException(nameof(roomRemote));
            // Removes the link or links matching both handles of the given object. Its Id is not
            // used.
            await Connection.ExecuteAsync("DELETE FROM rooms_remotes WHERE room_handle = ? AND remote_handle = ?", roomRemote.RoomHandle, roomRemote.RemoteHandle);
        }

        public async Task<Remote> LoadRemote(string handle)
        {
            if (handle == null)
                throw new ArgumentNullException(nameof(handle));
            // Returns the first remote with this handle, or null.
            return await Connection.Table<Remote>().Where(x => x.Handle == handle).FirstOrDefaultAsync();
        }

        public async Task<Remote> LoadRemoteByDevice(string deviceHandle, int deviceChannel)
        {
            if (deviceHandle == null)
                throw new ArgumentNullException(nameof(deviceHandle));
            // Returns the first remote bound to this exact device and channel, or null when none
            // exists.
            return await Connection.Table<Remote>().Where(x => x.DeviceHandle == deviceHandle && x.DeviceChannel == deviceChannel).FirstOrDefaultAsync();
        }

        public async Task<List<Remote>> ListRemotesByPlant(string plantHandle)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            // The plant of a remote is found either through its device or through its virtual
            // button. UNION merges the two sets and drops duplicate rows.
            return await Connection.QueryAsync<Remote>(@"
                    SELECT R.* 
                      FROM remotes R 
                           INNER JOIN devices D ON (R.device_handle = D.handle)            
                     WHERE D.plant_handle = ?

                    UNION

                    SELECT R.* 
                      FROM remotes R 
                           INNER JOIN virtual_buttons B ON (R.virtual_button_handle = B.handle)            
                     WHERE B.plant_handle = ?", plantHandle, plantHandle);
        }

        /// <summary>
        /// Returns the plant's remotes that are not linked to roomHandle, for example to offer
        /// candidates to add to that room.
        /// </summary>
        public async Task<List<Remote>> ListUnmatchedRemotesByPlant(string plantHandle, string roomHandle)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            // SQLite evaluates the compound left to right as (devices UNION virtual buttons)
            // EXCEPT device links EXCEPT virtual-button links. The six parameters follow that
            // order: plant, plant, room, plant, room, plant.
            return await Connection.QueryAsync<Remote>(@"
                    SELECT R.* 
                      FROM remotes R 
                           INNER JOIN devices D ON (R.device_handle = D.handle)
                     WHERE D.plant_handle = ?

                     UNION

                    SELECT R.* 
                      FROM remotes R 
                           INNER JOIN virtual_buttons B ON (R.virtual_button_handle = B.handle)            
                     WHERE B.plant_handle = ?

                    EXCEPT 

                    SELECT R.* 
                      FROM remotes R 
                           INNER JOIN devices D ON (R.device_handle = D.handle)
                           INNER JOIN rooms_remotes RR ON (R.handle = RR.remote_handle)
                     WHERE RR.room_handle = ?
                       AND D.plant_handle = ?

                    EXCEPT 

                    SELECT R.* 
                      FROM remotes R 
                           INNER JOIN virtual_buttons B ON (R.virtual_button_handle = B.handle)
                           INNER JOIN rooms_remotes RR ON (R.handle = RR.remote_handle)
                     WHERE RR.room_handle = ?
                       AND B.plant_handle = ?", plantHandle, plantHandle, roomHandle, plantHandle, roomHandle, plantHandle);
        }

        /// <summary>
        /// Only roomHandle is checked. A null plantHandle compares with = to NULL, which matches no
        /// row, so the result is then empty.
        /// </summary>
        public async Task<List<Remote>> ListRemotesByRoom(string plantHandle, string roomHandle)
        {
            if (roomHandle == null)
                throw new ArgumentNullException(nameof(roomHandle));
            // Each half joins the link table and then the owner table, so only remotes of this
            // plant that are linked to this room are returned. The parameters alternate plant and
            // room.
            return await Connection.QueryAsync<Remote>(@"
                    SELECT R.* 
                      FROM remotes R 
                           INNER JOIN rooms_remotes RR ON (R.handle = RR.remote_handle)
                           INNER JOIN devices D ON (R.device_handle = D.handle)
                     WHERE D.plant_handle = ? AND RR.room_handle = ?

                    UNION

                    SELECT R.* 
                      FROM remotes R 
                           INNER JOIN rooms_remotes RR ON (R.handle = RR.remote_handle)
                           INNER JOIN virtual_buttons B ON (R.virtual_button_handle = B.handle)            
                     WHERE B.plant_handle = ? AND RR.room_handle = ?", plantHandle, roomHandle, plantHandle, roomHandle);
        }

        /// <summary>
        /// Returns the plant's remotes that have no link to any room at all. Unlike
        /// ListUnmatchedRemotesByPlant, the EXCEPT branches do not filter by room.
        /// </summary>
        public async Task<List<Remote>> ListRemotesNotInRooms(string plantHandle)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            // There are four parameters, all the plant handle, one for each branch of the
            // compound.
            return await Connection.QueryAsync<Remote>(@"
                    
                    SELECT R.* 
                      FROM remotes R 
                           INNER JOIN devices D ON (R.device_handle = D.handle)     
                     WHERE D.plant_handle = ?

                     UNION

                    SELECT R.* 
                      FROM remotes R 
                           INNER JOIN virtual_buttons B ON (R.virtual_button_handle = B.handle)            
                     WHERE B.plant_handle = ?

                    EXCEPT
                    
                    SELECT R.* 
                      FROM remotes R 
                           INNER JOIN devices D ON (R.device_handle = D.handle)
                           INNER JOIN rooms_remotes RR ON (R.handle = RR.remote_handle)
                       WHERE D.plant_handle = ?

                    EXCEPT

                    SELECT R.* 
                      FROM remotes R 
                           INNER JOIN virtual_buttons B ON (R.virtual_button_handle = B.handle) 
                           INNER JOIN rooms_remotes RR ON (R.handle = RR.remote_handle)           
                     WHERE B.plant_handle = ?", plantHandle, plantHandle, plantHandle, plantHandle);
        }

        /// <summary>
        /// A null room list returns every plant remote, including those in no room. A given list
        /// returns only remotes linked to at least one of those rooms.
        /// </summary>
        public async Task<List<Remote>> ListRemotesForExport(string plantHandle, string[] roomHandles)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            if (roomHandles == null)
                return await ListRemotesByPlant(plantHandle);

            // The same quoted IN list is spliced into both branches. The two bound parameters are
            // both the plant handle.
            var handlesIn = string.Join(",", roomHandles.Select(QuoteSql));
            return await Connection.QueryAsync<Remote>(@"
                    SELECT R.* 
                      FROM remotes R 
                           INNER JOIN devices D ON (R.device_handle = D.handle)
                           INNER JOIN rooms_remotes RR ON (R.handle = RR.remote_handle)
                       WHERE D.plant_handle = ? AND RR.room_handle IN (" + handlesIn + @")

                    UNION

                    SELECT R.* 
                      FROM remotes R 
                           INNER JOIN virtual_buttons B ON (R.virtual_button_handle = B.handle) 
                           INNER JOIN rooms_remotes RR ON (R.handle = RR.remote_handle)           
                     WHERE B.plant_handle = ? AND RR.room_handle IN (" + handlesIn + ")", plantHandle, plantHandle);
        }

        /// <summary>
        /// Returns the link rows whose remote belongs to the plant through either a device or a
        /// virtual button.
        /// </summary>
        public async Task<List<RoomRemote>> ListRoomRemotesByPlant(string plantHandle)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            // The trailing ORDER BY applies to the whole UNION, so links come grouped by room
            // handle.
            return await Connection.QueryAsync<RoomRemote>(@"
                    SELECT RR.* 
                      FROM rooms_remotes RR 
                           INNER JOIN remotes R ON (RR.remote_handle = R.handle)
                           INNER JOIN devices D ON (R.device_handle = D.handle)            
                     WHERE D.plant_handle = ?

                    UNION

                    SELECT RR.* 
                      FROM rooms_remotes RR 
                           INNER JOIN remotes R ON (RR.remote_handle = R.handle)
                           INNER JOIN virtual_buttons B ON (R.virtual_button_handle = B.handle)            
                     WHERE B.plant_handle = ?

                     ORDER BY RR.room_handle", plantHandle, plantHandle);
        }

        /// <summary>
        /// Loads all plant links first and then filters in memory. A null room list keeps them all,
        /// otherwise only links whose RoomHandle is in the array remain.
        /// </summary>
        public async Task<List<RoomRemote>> ListRoomRemotesForExport(string plantHandle, string[] roomHandles)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            var input = await ListRoomRemotesByPlant(plantHandle);
            if (roomHandles == null)
                return input;
            // Array.IndexOf uses ordinal string equality, so handles must match exactly.
            return input.Where(x => Array.IndexOf(roomHandles, x.RoomHandle) >= 0).ToList();
        }

        public async Task UpdateRemote(Remote remote)
        {
            if (remote == null)
                throw new ArgumentNullException(nameof(remote));
            // Saves the remote by primary key with no LastSave stamp.
            await Connection.UpdateAsync(remote);
        }

        public async Task DeleteRemote(Remote remote)
        {
            if (remote == null)
                throw new ArgumentNullException(nameof(remote));
            // Deletes only the remote row. Its rooms_remotes links are not removed here.
            await Connection.DeleteAsync(remote);
        }

        public async Task DeleteRemotes(string plantHandle)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            // One statement covers both kinds of remote through OR between the device and
            // virtual-button subqueries.
            await Connection.ExecuteAsync(@"
                DELETE FROM remotes WHERE device_handle IN (
                    SELECT handle FROM devices WHERE plant_handle = ?)
                    OR virtual_button_handle IN (
                    SELECT handle FROM virtual_buttons WHERE plant_handle = ?)", plantHandle, plantHandle);
        }

        /// <summary>
        /// Returns the larger of 0 and the summed per-remote value for the room's device remotes.
        /// For one remote with channels_count 4 and buttons_count 2, that value is 4 − 2 + 1 = 3.
        /// </summary>
        public async Task<int> RemoteDevicesCountByRoom(string roomHandle)
        {
            // SELECT 0 UNION the sum, ordered descending with LIMIT 1, picks the larger row. When
            // no remote matches, the sum is NULL, which SQLite sorts below 0, so 0 is returned.
            return (await Connection.ExecuteScalarAsync<int>(@"
                    SELECT 0 AS count
                     UNION
                    SELECT sum(coalesce(R.channels_count - R.buttons_count + 1, 0)) AS count
                      FROM remotes R 
                           INNER JOIN rooms_remotes RR ON (R.handle = RR.remote_handle)
                     WHERE RR.room_handle = ?
                       AND R.device_handle IS NOT NULL
                     ORDER BY 1 DESC LIMIT 1", roomHandle));
        }

        /// <summary>
        /// Counts the room's linked remotes whose buttons_count is 0, device and virtual-button
        /// remotes alike. The UNION with 0 keeps the query shape of the sum variants.
        /// </summary>
        public async Task<int> RemoteScenariosCountByRoom(string roomHandle)
        {
            return (await Connection.ExecuteScalarAsync<int>(@"
                    SELECT 0 AS count
                     UNION
                    SELECT coalesce(count(*), 0) AS count
                      FROM remotes R 
                           INNER JOIN rooms_remotes RR ON (R.handle = RR.remote_handle)
                     WHERE RR.room_handle = ?
                       AND R.buttons_count = 0
                     ORDER BY 1 DESC LIMIT 1", roomHandle));
        }

        /// <summary>
        /// The same channel-based sum as RemoteDevicesCountByRoom, but over every device remote of
        /// the plant, with or without a room.
        /// </summary>
        public async Task<int> RemoteDevicesCountByPlant(string plantHandle)
        {
            return (await Connection.ExecuteScalarAsync<int>(@"
                    SELECT 0 AS count
                     UNION
                    SELECT sum(coalesce(R.channels_count - R.buttons_count + 1, 0)) AS count
                      FROM remotes R
                           INNER JOIN devices D ON (R.device_handle = D.handle)
                     WHERE D.plant_handle = ?
                     ORDER BY 1 DESC LIMIT 1", plantHandle));
        }

        /// <summary>
        /// Counts only virtual-button remotes of the plant with buttons_count 0. Device remotes are
        /// not included here, unlike in the room variant.
        /// </summary>
        public async Task<int> RemoteScenariosCountByPlant(string plantHandle)
        {
            return (await Connection.ExecuteScalarAsync<int>(@"
                    SELECT 0 AS count
                     UNION
                    SELECT coalesce(count(*), 0) 
                      FROM remotes R 
                           INNER JOIN virtual_buttons B ON (R.virtual_button_handle = B.handle) 
                     WHERE B.plant_handle = ?
                       AND R.buttons_count = 0
                     ORDER BY 1 DESC LIMIT 1", plantHandle));
        }
        #endregion


        #region Devices

        /// <summary>
        /// Inserts a device under the plant. A null deviceHandle gets a new GUID.
        /// </summary>
        public async Task<Device> CreateDevice(string plantHandle, string deviceHandle)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));

            var device = new Device
            {
                Handle = deviceHandle ?? Guid.NewGuid().ToString(),
                PlantHandle = plantHandle
            };
            await Connection.InsertAsync(device);
            return device;
        }

        public async Task<Device> LoadDevice(string handle)
        {
            if (handle == null)
                throw new ArgumentNullException(nameof(handle));
            // Returns the first device with this handle, or null.
            return await Connection.Table<Device>().Where(x => x.Handle == handle).FirstOrDefaultAsync();
        }

        public async Task<Device> LoadDeviceByAddress(string plantHandle, string address)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            // Addresses are matched within one plant, so the same address in another plant is not
            // returned. Compare LoadGatewayByAddress, which has no plant filter.
            return await Connection.Table<Device>().Where(x => x.Address == address && x.PlantHandle == plantHandle).FirstOrDefaultAsync();
        }
        
        public async Task UpdateDevice(Device device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            // LastSave is stamped in UTC. DebugLoadGatewayHandle sorts by last_save, so saving a
            // gateway here makes it the one picked there.
            device.LastSave = DateTime.UtcNow;
            await Connection.UpdateAsync(device);
        }

        /// <summary>
        /// Removes the device with its keys and scenarios. With isYesly, its remotes go too. Room
        /// links of those remotes are not removed here.
        /// </summary>
        public async Task DeleteDevice(Device device, bool isYesly = false)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            if (isYesly)
            {
                await Connection.ExecuteAsync("DELETE FROM remotes WHERE device_handle = ?", device.Handle);
            }

            // Keys and scenarios are matched by device_handle, not through a subquery, so their
            // position relative to the device delete has no effect on what is matched.
            await Connection.ExecuteAsync("DELETE FROM keys WHERE device_handle = ?", device.Handle);
            await Connection.ExecuteAsync("DELETE FROM scenarios WHERE device_handle = ?", device.Handle);
            await Connection.DeleteAsync(device);
        }

        public async Task DeleteDevicesIn(string plantHandle, string[] handles, bool isYesly = false)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            if (handles == null)
                throw new ArgumentNullException(nameof(handles));

            // An empty handle array gives an empty list and skips every delete. plantHandle is
            // required but does not limit which rows are removed.
            var handlesIn = string.Join(",", handles.Select(QuoteSql)).Trim();
            if (handlesIn.Length > 0)
            {
                if (isYesly)
                {
                    await Connection.ExecuteAsync("DELETE FROM remotes WHERE device_handle IN (" + handlesIn + ")");
                }
                await Connection.ExecuteAsync("DELETE FROM keys WHERE device_handle IN (" + handlesIn + ")");
                await Connection.ExecuteAsync("DELETE FROM scenarios WHERE device_handle IN (" + handlesIn + ")");
                await Connection.ExecuteAsync("DELETE FROM devices WHERE handle IN (" + handlesIn + ")");
            }
        }

        /// <summary>
        /// Loads the plant's devices. For those whose tag marks a finder button, DeviceCount is
        /// filled with the number of keys that use the device as their device_button_handle.
        /// </summary>
        public async Task<List<Device>> ListDevicesByPlant(string plantHandle)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            var devices = await Connection.Table<Device>().Where(x => x.PlantHandle == plantHandle).ToListAsync();
            foreach (var item in devices.Where(x => DeviceInfo.IsFinderButtonTag(x.Tag)))
            {
                // This runs one count query per finder-button device. DeviceCount is set on the
                // object and is not written back.
                item.DeviceCount = await Connection.ExecuteScalarAsync<int>(@"
                    SELECT count(*) FROM keys WHERE device_button_handle = ?", item.Handle);
            }
            return devices;
        }

        /// <summary>
        /// Deletes the plant's devices whose handle is not in the array. Keys, scenarios and
        /// remotes of the removed devices are left as they are.
        /// </summary>
        public async Task DeleteDevicesNotIn(string plantHandle, string[] handles)
        {
            if (handles == null)
                throw new ArgumentNullException(nameof(handles));
            var handlesIn = string.Join(",", handles.Select(QuoteSql));
            await Connection.ExecuteAsync("DELETE FROM devices WHERE handle NOT IN (" + handlesIn + ") AND plant_handle = ?", plantHandle);
        }

        /// <summary>
        /// Finds the next key index for a device channel. It gathers keys from both Enocean device
        /// buttons and finder-button devices on that channel. Channel 0 matches any channel for the
        /// first list, but only channel 0 for the second.
        /// </summary>
        public async Task<int> GetButtonsFreeIndexByDevice(string deviceHandle, int channel)
        {
            if (deviceHandle == null)
                throw new ArgumentNullException(nameof(deviceHandle));
            var deviceButtons = await ListDeviceButtonsByDevice(deviceHandle, channel);
            var finderButtons = await ListFinderButtonsByDevice(deviceHandle, channel);
            return GetButtonsFreeIndexByKeys(deviceButtons.Select(x => x.Key).Concat(finderButtons.Select(x => x.Key)));
        }

        /// <summary>
        /// Returns the lowest missing index from 1 up to max − 1, or max + 1 when none is missing.
        /// Indexes {1,2,4} give 3, {1,2,3} give 4, no keys give 1, and {5} gives 1.
        /// </summary>
        private int GetButtonsFreeIndexByKeys(IEnumerable<Key> keys)
        {
            if (keys == null)
                throw new ArgumentNullException(nameof(keys));
            var index = keys.Select(x => x.Index).ToArray();
            var max = index.Length == 0 ? 0 : index.Max();
            for (var i = 1; i < max; i++)
            {
                if (!index.Contains(i))
                    return i;
            }
            return max + 1;
        }
        #endregion 


        #region Device buttons 

        /// <summary>
        /// Inserts a device button under the plant. A null handle gets a new GUID.
        /// </summary>
        public async Task<DeviceButton> CreateDeviceButton(string plantHandle, string deviceButtonHandle)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            var deviceButton = new DeviceButton
            {
                Handle = deviceButtonHandle ?? Guid.NewGuid().ToString(),
                PlantHandle = plantHandle
            };
            await Connection.InsertAsync(deviceButton);
            return deviceButton;
        }

        /// <summary>
        /// Stores a button learned from Enocean data as type Enocean4 with an empty name.
        /// plantHandle is not checked, so a null value is stored as it is.
        /// </summary>
        public async Task<DeviceButton> CreateEnoceanButton(string plantHandle, string data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            var instance = new DeviceButton
            {
                Handle = Guid.NewGuid().ToString(),
                PlantHandle = plantHandle,
                Type = DeviceButton.TypeEnocean4,
                Name = "",
                Data = data,
                LastSave = DateTime.UtcNow,
            };
            await Connection.InsertAsync(instance);
            return instance;
        }

        public async Task<DeviceButton> LoadDeviceButton(string handle)
        {
            if (handle == null)
                throw new ArgumentNullException(nameof(handle));
            // Returns the first device button with this handle, or null.
            return await Connection.Table<DeviceButton>().Where(x => x.Handle == handle).FirstOrDefaultAsync();
        }

        public async Task<DeviceButton> LoadDeviceButtonByPlantAndData(string plantHandle, string data)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            // The raw data string is the lookup key within a plant, so the same data in two plants
            // gives two separate buttons.
            return await Connection.Table<DeviceButton>().Where(x => x.PlantHandle == plantHandle && x.Data == data).FirstOrDefaultAsync();
        }

        public async Task<List<DeviceButton>> ListDeviceButtonsByPlant(string plantHandle)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            // Buttons come back ordered by name. Each gets DeviceCount from the number of keys
            // pointing at it, with one extra query per button.
            var buttons = await Connection.Table<DeviceButton>().Where(x => x.PlantHandle == plantHandle).OrderBy(x => x.Name).ToListAsync();
            foreach (var item in buttons)
            {
                item.DeviceCount = await Connection.ExecuteScalarAsync<int>(@"
                    SELECT count(*) FROM keys WHERE device_button_handle = ?", item.Handle);
            }
            return buttons;
        }

        /// <summary>
        /// Pairs each device button with each of its Enocean keys on the given device. Channel 0
        /// means any channel. A button with several matching keys appears once per key.
        /// </summary>
        public async Task<List<DeviceButtonKey>> ListDeviceButtonsByDevice(string deviceHandle, int channel)
        {
            if (deviceHandle == null)
                throw new ArgumentNullException(nameof(deviceHandle));
            var result = new List<DeviceButtonKey>();
            // The channel is bound twice so that the (K.channel = ? OR ? = 0) test lets 0 match
            // every channel. DISTINCT collapses buttons joined through several keys.
            var buttons = await Connection.QueryAsync<DeviceButton>(@"
                SELECT DISTINCT B.* 
                  FROM device_buttons B
                       INNER JOIN keys K ON (K.device_button_handle = B.handle)
                 WHERE K.device_handle = ?
                   AND (K.channel = ? OR ? = 0)
                 ORDER BY B.name", deviceHandle, channel, channel);
            foreach (var button in buttons)
            {
                // ListKeysByDeviceButton returns only Enocean-type keys of that button, across all
                // devices. The checks below narrow them to this device and channel again.
                var keys = await ListKeysByDeviceButton(button.Handle);
                foreach (var key in keys)
                {
                    if (key.Channel == channel || channel == 0)
                    {
                        if (key.DeviceHandle == deviceHandle)
                            result.Add(new DeviceButtonKey
                            {
                                DeviceButton = button,
                                Key = key
                            });
                    }
                }
            }
            return result;
        }

        public async Task UpdateDeviceButton(DeviceButton deviceButton)
        {
            if (deviceButton == null)
                throw new ArgumentNullException(nameof(deviceButton));
            // LastSave is stamped in UTC before the row is saved.
            deviceButton.LastSave = DateTime.UtcNow;
            await Connection.UpdateAsync(deviceButton);
        }
        public async Task DeleteDeviceButton(DeviceButton deviceButton)
        {
            if (deviceButton == null)
                throw new ArgumentNullException(nameof(deviceButton));
            // Deletes only the button row. Keys referencing it stay.
            await Connection.DeleteAsync(deviceButton);
        }

        /// <summary>
        /// Deletes the plant's device buttons whose handle is not listed. Their keys are not
        /// touched.
        /// </summary>
        public async Task DeleteDeviceButtonsNotIn(string plantHandle, string[] handles)
        {
            if (handles == null)
                throw new ArgumentNullException(nameof(handles));
            var handlesIn = string.Join(",", handles.Select(QuoteSql));
            await Connection.ExecuteAsync("DELETE FROM device_buttons WHERE handle NOT IN (" + handlesIn + ") AND plant_handle = ?", plantHandle);
        }

        public async Task DeleteDeviceButtonsIn(string plantHandle, string[] handles)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            if (handles == null)
                throw new ArgumentNullException(nameof(handles));
            // Skips the delete when the array is empty. Keys of the removed buttons are not
            // deleted here, unlike DeleteVirtualButtonsIn.
            var handlesIn = string.Join(",", handles.Select(QuoteSql)).Trim();
            if (handlesIn.Length > 0)
            {
                await Connection.ExecuteAsync("DELETE FROM device_buttons WHERE handle IN (" + handlesIn + ")");
            }
        }

        #endregion


        #region Virtual buttons 

        /// <summary>
        /// Inserts a virtual button under the plant. A null handle gets a new GUID.
        /// </summary>
        public async Task<VirtualButton> CreateVirtualButton(string plantHandle, string virtualButtonHandle)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            var virtualButton = new VirtualButton
            {
                Handle = virtualButtonHandle ?? Guid.NewGuid().ToString(),
                PlantHandle = plantHandle,
            };
            await Connection.InsertAsync(virtualButton);
            return virtualButton;
        }

        public async Task<VirtualButton> LoadVirtualButton(string handle)
        {
            if (handle == null)
                throw new ArgumentNullException(nameof(handle));
            // Returns the first virtual button with this handle, or null.
            return await Connection.Table<VirtualButton>().Where(x => x.Handle == handle).FirstOrDefaultAsync();
        }

        public async Task UpdateVirtualButton(VirtualButton virtualButton)
        {
            if (virtualButton == null)
                throw new ArgumentNullException(nameof(virtualButton));
            // LastSave is stamped before saving. UpdateKeyCounter saves its counter through
            // UpdateAsync directly, so that path does not stamp it.
            virtualButton.LastSave = DateTime.UtcNow;
            await Connection.UpdateAsync(virtualButton);
        }

        public async Task<List<VirtualButton>> ListVirtualButtonsByPlant(string plantHandle)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            // Buttons are ordered by name. DeviceCount is set from the number of keys that point
            // at each button, with one query per button.
            var buttons = await Connection.Table<VirtualButton>().Where(x => x.PlantHandle == plantHandle).OrderBy(x => x.Name).ToListAsync();
            foreach (var item in buttons)
            {
                item.DeviceCount = await Connection.ExecuteScalarAsync<int>(@"
                    SELECT count(*) FROM keys WHERE virtual_button_handle = ?", item.Handle);
            }
            return buttons;
        }

        public async Task DeleteVirtualButton(VirtualButton virtualButton)
        {
            if (virtualButton == null)
                throw new ArgumentNullException(nameof(virtualButton));
            // Deletes only the virtual button row. Its keys and remotes are not removed here.
            await Connection.DeleteAsync(virtualButton);
        }

        /// <summary>
        /// Deletes the plant's virtual buttons whose handle is not listed. Their keys are left in
        /// place.
        /// </summary>
        public async Task DeleteVirtualButtonsNotIn(string plantHandle, string[] handles)
        {
            if (handles == null)
                throw new ArgumentNullException(nameof(handles));
            var handlesIn = string.Join(",", handles.Select(QuoteSql));
            await Connection.ExecuteAsync("DELETE FROM virtual_buttons WHERE handle NOT IN (" + handlesIn + ") AND plant_handle = ?", plantHandle);
        }

        public async Task DeleteVirtualButtonsIn(string plantHandle, string[] handles)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            if (handles == null)
                throw new ArgumentNullException(nameof(handles));
            // Keys are removed before the buttons they reference. An empty handle array skips both
            // statements.
            var handlesIn = string.Join(",", handles.Select(QuoteSql)).Trim();
            if (handlesIn.Length > 0)
            {
                await Connection.ExecuteAsync("DELETE FROM keys WHERE virtual_button_handle IN (" + handlesIn + ")");
                await Connection.ExecuteAsync("DELETE FROM virtual_buttons WHERE handle IN (" + handlesIn + ")");
            }
        }

        #endregion


        #region "Yesly" buttons                                   

        /// <summary>
        /// Finder buttons are rows of the devices table used as buttons: a key's
        /// device_button_handle points at such a device. The channel must match exactly, and 0 is
        /// not a wildcard here.
        /// </summary>
        public async Task<List<DeviceKey>> ListFinderButtonsByDevice(string deviceHandle, int channel)
        {
            if (deviceHandle == null)
                throw new ArgumentNullException(nameof(deviceHandle));
            var result = new List<DeviceKey>();
            var buttons = await Connection.QueryAsync<Device>(@"
                SELECT DISTINCT B.* 
                  FROM devices B
                       INNER JOIN keys K ON (K.device_button_handle = B.handle)
                 WHERE K.device_handle = ?
                   AND K.channel = ?
                 ORDER BY B.name", deviceHandle, channel);
            foreach (var button in buttons)
            {
                // Keys are read per button for this device, channel and button, with no type
                // filter. Each key yields one DeviceKey entry, so a button can appear several
                // times.
                var keys = await Connection.QueryAsync<Key>(@"
                    SELECT K.* 
                      FROM keys K
                     WHERE K.device_handle = ?
                       AND K.channel = ?
                       AND K.device_button_handle = ?", deviceHandle, channel, button.Handle);
                foreach (var key in keys)
                {
                    result.Add(new DeviceKey
                    {
                        Device = button,
                        Key = key
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Counts joined rows, which means counting keys rather than distinct button devices. A
        /// device referenced by two keys on the channel counts 2.
        /// </summary>
        public Task<int> GetFinderButtonsByDeviceCount(string deviceHandle, int channel)
        {
            if (deviceHandle == null)
                throw new ArgumentNullException(nameof(deviceHandle));
            return Connection.ExecuteScalarAsync<int>(@"
                SELECT count(*)
                  FROM devices B
                       INNER JOIN keys K ON (k.device_button_handle = B.handle)
                 WHERE K.device_handle = ?
                   AND K.channel = ?", deviceHandle, channel);
        }

        #endregion


        #region Scenarios

        /// <summary>
        /// Inserts a scenario with only its handle set. Device, index and configuration come later
        /// through UpdateScenario.
        /// </summary>
        public async Task<Scenario> CreateScenario(string handle)
        {
            if (handle == null)
                throw new ArgumentNullException(nameof(handle));
            var scenario = new Scenario { Handle = handle };
            await Connection.InsertAsync(scenario);
            return scenario;
        }

        public async Task<Scenario> LoadScenario(string handle)
        {
            if (handle == null)
                throw new ArgumentNullException(nameof(handle));
            // Returns the first scenario with this handle, or null.
            return await Connection.Table<Scenario>().Where(x => x.Handle == handle).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Deletes a scenario by Id together with one button key and one virtual-button key that
        /// point at it. An unknown Id does nothing.
        /// </summary>
        public async Task DeleteScenario(int id)
        {
            var scenario = await Connection.Table<Scenario>().Where(x => x.Id == id).FirstOrDefaultAsync();
            if (scenario != null)
            {
                // An Enocean key is preferred. A finder-button key is removed only when there is
                // no Enocean key, so at most one button key goes per call.
                var buttonKey =
                    await LoadKeyByScenario(scenario.Handle, Key.TypeEnocean) ?? 
                    await LoadKeyByScenario(scenario.Handle, Key.TypeFinderButton);
                if (buttonKey != null)
                {
                    await Connection.DeleteAsync(buttonKey);
                }
                var virtualButtonKey = await LoadKeyByScenario(scenario.Handle, Key.TypeScenario);
                if (virtualButtonKey != null)
                {
                    await Connection.DeleteAsync(virtualButtonKey);
                }
                await Connection.DeleteAsync(scenario);
            }
        }

        public async Task DeleteScenariosIn(string plantHandle, string[] handles)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            if (handles == null)
                throw new ArgumentNullException(nameof(handles));
            // Keys are deleted by scenario_handle first, then the scenarios themselves. An empty
            // array skips both statements.
            var handlesIn = string.Join(",", handles.Select(QuoteSql)).Trim();
            if (handlesIn.Length > 0)
            {
		    	await Connection.ExecuteAsync("DELETE FROM keys WHERE scenario_handle IN (" + handlesIn + ")");
                await Connection.ExecuteAsync("DELETE FROM scenarios WHERE handle IN (" + handlesIn + ")");
            }
        }

        /// <summary>
        /// Returns the full info only when exactly one scenario sits at this device and index. With
        /// zero or several, it returns an unsaved placeholder that carries just Index and
        /// DeviceHandle and has no handle.
        /// </summary>
        public async Task<ScenarioInfo> LoadScenarioByDeviceAndIndex(string deviceHandle, int index)
        {
            var scenarios = await Connection.Table<Scenario>()
                .Where(x => x.DeviceHandle == deviceHandle && x.Index == index)
                .ToListAsync();
            if (scenarios.Count == 1)
                return await LoadScenarioInfo(scenarios[0]);
            else
            {
                return new ScenarioInfo
                {
                    Scenario = new Scenario
                    {
                       Index = index, 
                       DeviceHandle = deviceHandle, 
                    }, 
                };
            }
        }

        public async Task<List<Scenario>> ListScenariosByPlant(string plantHandle)
        {
            // Scenarios belong to a plant only through their device, so the plant filter goes
            // through devices.
            return await Connection.QueryAsync<Scenario>(@"
                    SELECT S.* 
                      FROM scenarios S 
                           INNER JOIN devices D ON (S.device_handle = D.handle)
                     WHERE D.plant_handle = ?", plantHandle);
        }
        
        public async Task<int> ScenariosCountByPlant(string plantHandle)
        {
            // Counts scenarios whose device belongs to the plant. The result is 0 when there are
            // none.
            return await Connection.ExecuteScalarAsync<int>(@"
                SELECT coalesce(count(*), 0) 
                  FROM scenarios 
                 WHERE device_handle IN (SELECT handle FROM devices WHERE plant_handle = ?)", plantHandle);
        }
        
        /// <summary>
        /// With scenariosCount N &gt; 0, returns exactly N entries for indexes 1..N, using
        /// placeholders for empty slots. For N = 3 and stored indexes {1,3}, the entries are
        /// info(1), placeholder(2), info(3). With N = 0, every stored scenario is returned in index
        /// order.
        /// </summary>
        public async Task<List<ScenarioInfo>> ListScenariosByDevice(string deviceHandle, int scenariosCount = 0)
        {
            var result = new List<ScenarioInfo>();            
            var scenarios = await Connection.Table<Scenario>()
                .Where(x => x.DeviceHandle == deviceHandle)
                .OrderBy(x => x.Index)
                .ToListAsync();
            if (scenariosCount > 0)
            {
                for (var index = 1; index <= scenariosCount; index++)
                {
                    // SingleOrDefault throws when two stored scenarios share an index. Scenarios
                    // with an index outside 1..N are left out of the result.
                    var scenario = scenarios.SingleOrDefault(x => x.Index == index);
                    if (scenario != null)
                        result.Add(await LoadScenarioInfo(scenario));
                    else
                    {
                        result.Add(new ScenarioInfo
                        {
                            Scenario = new Scenario
                            {
                                Index = index,
                                DeviceHandle = deviceHandle,
                            },
                        });
                    }
                }
            }
            else
            {
                foreach (var scenario in scenarios)
                {
                    result.Add(await LoadScenarioInfo(scenario));
                }
            }
            return result;
        }

        /// <summary>
        /// Collects the scenario together with its button and virtual button. Each lookup is
        /// optional, and a missing key leaves the matching fields null.
        /// </summary>
        public async Task<ScenarioInfo> LoadScenarioInfo(Scenario scenario)
        {
            DeviceButton deviceButton = null;
            // An Enocean key takes precedence. Only without one is a finder-button key tried, and
            // its DeviceButtonHandle then names a devices row.
            var deviceButtonKey = await LoadKeyByScenario(scenario.Handle, Key.TypeEnocean);
            if (deviceButtonKey != null)
            {
                deviceButton = await LoadDeviceButton(deviceButtonKey.DeviceButtonHandle);
            }
            else
            {
                deviceButtonKey = await LoadKeyByScenario(scenario.Handle, Key.TypeFinderButton);
                if (deviceButtonKey != null)
                {
                    // The finder-button device is converted into a DeviceButton, so callers see
                    // one button type for both kinds.
                    deviceButton = DeviceButton.FromFinderButton(await LoadDevice(deviceButtonKey.DeviceButtonHandle));
                }
            }

            VirtualButton virtualButton = null;
            var virtualButtonKey = await LoadKeyByScenario(scenario.Handle, Key.TypeScenario);
            if (virtualButtonKey != null)
            {
                // The virtual button is loaded by the handle stored on the key. It is null when
                // that button no longer exists.
                virtualButton = await LoadVirtualButton(virtualButtonKey.VirtualButtonHandle);
            }

            return new ScenarioInfo
            {
                Scenario = scenario,
                Button = deviceButton,
                ButtonKey = deviceButtonKey,
                VirtualButton = virtualButton,
                VirtualButtonKey = virtualButtonKey,
            };
        }

        public async Task UpdateScenario(Scenario scenario)
        {
            if (scenario == null)
                throw new ArgumentNullException(nameof(scenario));
            // LastSave is stamped, then the row is saved by primary key.
            scenario.LastSave = DateTime.UtcNow;
            await Connection.UpdateAsync(scenario);
        }

        /// <summary>
        /// Saves a scenario found by its device and index slot, inserting it when the slot is
        /// empty. Its button key and virtual-button key are then replaced with those in
        /// scenarioInfo. A null configuration keeps the Configuration already on the object.
        /// </summary>
        public async Task UpdateScenario(ScenarioInfo scenarioInfo, ScenarioConfiguration configuration)
        {
            if (scenarioInfo == null)
                throw new ArgumentNullException(nameof(scenarioInfo));

            if (configuration != null)
            {
                // Null properties are left out of the JSON, so only fields that are set are
                // stored.
                var json = JsonConvert.SerializeObject(configuration, Formatting.None, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
                scenarioInfo.Scenario.Configuration = json;
            }

            // The slot is matched by device and index, not by handle. SingleOrDefault throws when
            // more than one scenario shares the slot.
            var scenarios = await Connection.Table<Scenario>()
                .Where(x => x.DeviceHandle == scenarioInfo.Scenario.DeviceHandle && x.Index == scenarioInfo.Scenario.Index)
                .ToListAsync();
            var scenario = scenarios.SingleOrDefault();
            if (scenario != null)
            {
                // Only the name and configuration are copied onto the stored row. Its handle,
                // device and index stay as they are.
                scenario.Name = scenarioInfo.Scenario.Name;
                scenario.Configuration = scenarioInfo.Scenario.Configuration;
                scenario.LastSave = DateTime.UtcNow;
                await Connection.UpdateAsync(scenario);
            }
            else
            {
                // For a new slot, the passed object itself is inserted under a fresh GUID handle,
                // so scenarioInfo.Scenario gets that handle too.
                scenario = scenarioInfo.Scenario;
                scenario.Handle = Guid.NewGuid().ToString();
                scenario.LastSave = DateTime.UtcNow;
                await Connection.InsertAsync(scenario);
            }

            // The existing button key is deleted first, with Enocean preferred over finder. The
            // key from scenarioInfo is then inserted as a new row bound to this scenario and
            // device.
            var buttonKey = await LoadKeyByScenario(scenario.Handle, Key.TypeEnocean) 
                ?? await LoadKeyByScenario(scenario.Handle, Key.TypeFinderButton);
            if (buttonKey != null)
            {
                await Connection.DeleteAsync(buttonKey);
            }
            if (scenarioInfo.ButtonKey != null)
            {
                buttonKey = scenarioInfo.ButtonKey;
                buttonKey.ScenarioHandle = scenario.Handle;
                buttonKey.DeviceHandle = scenario.DeviceHandle;
                buttonKey.LastSave = DateTime.UtcNow;
                await Connection.InsertAsync(buttonKey);
            }

            // The virtual-button key is replaced the same way. When scenarioInfo has none, the old
            // key is still removed, leaving the scenario without one.
            var virtualButtonKey = await LoadKeyByScenario(scenario.Handle, Key.TypeScenario);
            if (virtualButtonKey != null)
            {
                await Connection.DeleteAsync(virtualButtonKey);
            }
            if (scenarioInfo.VirtualButtonKey == null)
            {
                return;
            }
            virtualButtonKey = scenarioInfo.VirtualButtonKey;
            virtualButtonKey.ScenarioHandle = scenario.Handle;
            virtualButtonKey.DeviceHandle = scenario.DeviceHandle;
            virtualButtonKey.LastSave = DateTime.UtcNow;
            await Connection.InsertAsync(virtualButtonKey);
        }

        #endregion


        #region "Keys"                                               

        /// <summary>
        /// Looks only for a master key at index 0, since the two-argument call binds to the int
        /// overload with its default index.
        /// </summary>
        public async Task<bool> HasMasterKey(string deviceHandle)
        {
            return await LoadKeyByDevice(deviceHandle, Key.TypeMaster) != null;
        }

        /// <summary>
        /// Inserts a bare key with only its handle set.
        /// </summary>
        public async Task<Key> CreateKey(string keyHandle)
        {
            if (keyHandle == null)
                throw new ArgumentNullException(nameof(keyHandle));
            var key = new Key { Handle = keyHandle };
            await Connection.InsertAsync(key);
            return key;
        }

        /// <summary>
        /// Builds a key with counter 0 and a new GUID handle. The optional configure callback runs
        /// before the insert, so any fields it sets are stored by that same insert.
        /// </summary>
        public async Task<Key> CreateKey(string deviceHandle, string type, byte[] secret, Action<Key> configure)
        {
            if (deviceHandle == null)
                throw new ArgumentNullException(nameof(deviceHandle));
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (secret == null)
                throw new ArgumentNullException(nameof(secret));

            var key = new Key
            {
                Type = type,
                Handle = Guid.NewGuid().ToString(),
                DeviceHandle = deviceHandle,
                Counter = 0,
                Secret = secret,
                LastSave = DateTime.UtcNow,                
            };
            configure?.Invoke(key);
            await Connection.InsertAsync(key);
            return key;
        }

        public Task<Key> CreateRandomKey(string deviceHandle, string type, Action<Key> configure)
        {
            if (deviceHandle == null)
                throw new ArgumentNullException(nameof(deviceHandle));
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            // The secret is 16 bytes from the cryptographic random generator. The generator is
            // disposed before the key is created.
            var secret = new byte[16];
            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(secret);
            }
            return CreateKey(deviceHandle, type, secret, configure);
        }

        public async Task<Key> LoadKey(string handle)
        {
            if (handle == null)
                throw new ArgumentNullException(nameof(handle));
            return await Connection.Table<Key>().Where(x => x.Handle == handle).FirstOrDefaultAsync();
        }

        /// <summary>
        /// The index must match exactly, and it defaults to 0.
        /// </summary>
        public async Task<Key> LoadKeyByDevice(string deviceHandle, string type, int index = 0)
        {
            if (deviceHandle == null)
                throw new ArgumentNullException(nameof(deviceHandle));
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            return await Connection.Table<Key>().Where(x => x.DeviceHandle == deviceHandle && x.Type == type && x.Index == index).FirstOrDefaultAsync();
        }

        /// <summary>
        /// A null keyHandle drops the handle condition, so any key of that device and type can
        /// match. Arguments are not null-checked here.
        /// </summary>
        public Task<Key> LoadKeyByDevice(string deviceHandle, string type, string keyHandle)
        {
            return Connection.Table<Key>().Where(x => x.DeviceHandle == deviceHandle && x.Type == type && (keyHandle == null || x.Handle == keyHandle)).FirstOrDefaultAsync();
        }

        public Task<Key> LoadKeyByScenario(string scenarioHandle, string type)
        {
            if (scenarioHandle == null)
                throw new ArgumentNullException(nameof(scenarioHandle));
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            // Returns the first key of the given type attached to the scenario, or null.
            return Connection.Table<Key>().Where(x => x.ScenarioHandle == scenarioHandle && x.Type == type).FirstOrDefaultAsync();
        }

        public async Task<List<Key>> ListKeysByPlant(string plantHandle)
        {
            // A key belongs to the plant through its device, its virtual button or its device
            // button. UNION merges the three sets and drops duplicate rows.
            return await Connection.QueryAsync<Key>(@"
                    SELECT K.* 
                      FROM keys K 
                           INNER JOIN devices D ON (K.device_handle = D.handle)
                     WHERE D.plant_handle = ?
                    UNION
                    SELECT K.* 
                      FROM keys K 
                           INNER JOIN virtual_buttons V ON (K.virtual_button_handle = V.handle)
                     WHERE V.plant_handle = ?
                    UNION
                    SELECT K.* 
                      FROM keys K 
                           INNER JOIN device_buttons B ON (K.device_button_handle = B.handle)
                     WHERE B.plant_handle = ?
                ", plantHandle, plantHandle, plantHandle);
        }

        public async Task<List<Key>> ListKeysByDeviceButton(string deviceButtonHandle)
        {
            // Only Enocean-type keys are returned, across every device that uses the button.
            return await Connection.Table<Key>().Where(x => x.DeviceButtonHandle == deviceButtonHandle && x.Type == Key.TypeEnocean).ToListAsync();
        }

        public async Task<List<Key>> ListKeysByVirtualButton(string virtualButtonHandle)
        {
            // Only scenario-type keys of the virtual button are returned.
            return await Connection.Table<Key>().Where(x => x.VirtualButtonHandle == virtualButtonHandle && x.Type == Key.TypeScenario).ToListAsync();
        }

        public async Task UpdateKey(Key key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            // LastSave is stamped in UTC before the update.
            key.LastSave = DateTime.UtcNow;
            await Connection.UpdateAsync(key);
        }

        public async Task DeleteKey(Key key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            await Connection.DeleteAsync(key);
        }

        /// <summary>
        /// Advances a rolling counter and returns its value before the increment. Scenario keys
        /// keep their counter on the virtual button, and other keys keep it on the key row. The new
        /// value's low byte always ends up in 128..255.
        /// </summary>
        public async Task<int> UpdateKeyCounter(Key key, int clientSerial = 0)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            VirtualButton virtualButton = null;
            int oldValue;
            if (key.Type == Key.TypeScenario)
            {
                virtualButton = await LoadVirtualButton(key.VirtualButtonHandle);
                oldValue = virtualButton.Counter;
            }
            else
            {
                // The counter is read fresh from the database by _id rather than taken from
                // key.Counter, so a stale object still increments the stored value.
                oldValue = await Connection.ExecuteScalarAsync<int>(@"SELECT counter from keys WHERE _id = ?", key.Id);
            } 
            var newValue = oldValue + 1;
            // When the low byte drops below 128 it gets 128 added. From 127 the next value is 128,
            // from 255 it is 384 (low byte 128), and from 300 it is 429.
            if ((newValue % 256) < 128)
            {
                newValue += 128;
            }
            if (key.Type == Key.TypeScenario)
            {
                virtualButton.Counter = newValue;
                await Connection.UpdateAsync(virtualButton);
                // For scenario keys, the new counter is saved on the virtual button only.
                // key.Counter gets clientSerial in bits 24 and up, but the key row itself is not
                // updated.
                key.Counter = newValue | (clientSerial << 24);
            }   
            else
            {
                key.Counter = newValue;
                await Connection.UpdateAsync(key);
            }
            return oldValue;
        }

        public async Task DeleteDeviceKeys(string deviceHandle)
        {
            if (deviceHandle == null)
                throw new ArgumentNullException(nameof(deviceHandle));
            // Deletes every key of the device, whatever its type.
            await Connection.ExecuteAsync("DELETE FROM keys WHERE device_handle = ?", deviceHandle);
        }

        public async Task DeleteKeysNotIn(string plantHandle, string[] handles)
        {
            if (handles == null)
                throw new ArgumentNullException(nameof(handles));
            // Works out in memory which of the plant's keys are not in the handle list, then
            // deletes exactly those by handle. When all keys are listed, no statement runs.
            var keysNotIn = from x in await ListKeysByPlant(plantHandle) where Array.IndexOf(handles, x.Handle) == -1 select x;
            var handlesIn = string.Join(",", keysNotIn.Select(x => QuoteSql(x.Handle))).Trim();
            if (handlesIn.Length > 0)
            {
                await Connection.ExecuteAsync("DELETE FROM keys WHERE handle IN (" + handlesIn + ")");
            }
        }

        public async Task DeleteKeysIn(string plantHandle, string[] handles)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            if (handles == null)
                throw new ArgumentNullException(nameof(handles));
            // Deletes the listed keys by handle. plantHandle is required but is not part of the
            // delete condition.
            var handlesIn = string.Join(",", handles.Select(QuoteSql)).Trim();
            if (handlesIn.Length > 0)
            {
                await Connection.ExecuteAsync("DELETE FROM keys WHERE handle IN (" + handlesIn + ")");
            }
        }

        #endregion


        #region PlantUsers

        /// <summary>
        /// Copies the API user into a local row for the plant, including its LastSave and Status,
        /// instead of stamping the current time.
        /// </summary>
        public async Task<PlantUser> CreatePlantUser(ApiPlantUser apiPlantUser, string plantHandle)
        {
            var plantUser = new PlantUser
            {
                Handle = apiPlantUser.Handle,
                PlantHandle = plantHandle,
                FirstName = apiPlantUser.FirstName,
                LastName = apiPlantUser.LastName,
                Email = apiPlantUser.Email,
                Role = apiPlantUser.Role,
                AccessPolicy = apiPlantUser.AccessPolicy,
                AccessTo = apiPlantUser.AccessTo,
                AccessFrom = apiPlantUser.AccessFrom, 
                LastSave = apiPlantUser.LastSave,
                Status = apiPlantUser.Status
            };
            await Connection.InsertAsync(plantUser);
            return plantUser;
        }

        public async Task<PlantUser> LoadPlantUser(string userHandle, string plantHandle)
        {
            if (userHandle == null)
                throw new ArgumentNullException(nameof(userHandle));
            // The user handle is matched within one plant, since the same user can appear under
            // several plants.
            return await Connection.Table<PlantUser>().Where(x => x.Handle == userHandle && x.PlantHandle == plantHandle).FirstOrDefaultAsync();
        }

        public async Task UpdatePlantUser(PlantUser plantUser)
        {
            if (plantUser == null)
                throw new ArgumentNullException(nameof(plantUser));
            // LastSave is replaced by the current UTC time before saving.
            plantUser.LastSave = DateTime.UtcNow;
            await Connection.UpdateAsync(plantUser);
        }

        public async Task<List<PlantUser>> ListPlantUsers(string plantHandle)
        {
            // Returns all user rows of the plant, in no particular order.
            return await Connection.Table<PlantUser>().Where(x => x.PlantHandle == plantHandle).ToListAsync();
        }

        public async Task<int> RemovePlantUsers()
        {
            // Empties the plants_users table for every plant and returns the number of rows
            // removed.
            return await Connection.ExecuteAsync("DELETE FROM plants_users");
        }

        #endregion


        #region Gateways 

        public async Task<List<Device>> ListGateways(string plantHandle)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            // Gateways are the plant's devices whose tag equals DeviceInfo.FinderGateway.
            return await Connection.QueryAsync<Device>(@"
                    SELECT D.* 
                      FROM devices D 
                     WHERE D.plant_handle = ?
                       AND D.tag = ?", plantHandle, DeviceInfo.FinderGateway);
        }

        public async Task<Device> LoadGateway(string handle)
        {
            if (handle == null)
                throw new ArgumentNullException(nameof(handle));
            // Loads any devices row by handle. The tag is not checked, so a non-gateway device is
            // returned too.
            return await Connection.Table<Device>().Where(x => x.Handle == handle).FirstOrDefaultAsync();
        }

        public async Task<Device> LoadGatewayByAddress(string address)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            // Matches the address across all plants and all tags, and returns the first hit.
            return await Connection.Table<Device>().Where(x => x.Address == address).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Returns the plant's remotes that are in no room, limited for devices to those behind the
        /// given gateway. Virtual-button remotes are included whatever the gateway.
        /// </summary>
        public async Task<List<Remote>> ListGatewayRemotesNotInRooms(string plantHandle, string gatewayHandle)
        {
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            // IS compares NULL as equal to NULL, so a null gatewayHandle selects devices that have
            // no gateway. Parameters: plant, gateway, plant, plant, gateway, plant.
            return await Connection.QueryAsync<Remote>(@"
                    
                    SELECT R.* 
                      FROM remotes R 
                           INNER JOIN devices D ON (R.device_handle = D.handle)     
                     WHERE D.plant_handle = ?
                       AND d.gateway_handle IS ?

                     UNION

                    SELECT R.* 
                      FROM remotes R 
                           INNER JOIN virtual_buttons B ON (R.virtual_button_handle = B.handle)            
                     WHERE B.plant_handle = ?

                    EXCEPT
                    
                    SELECT R.* 
                      FROM remotes R 
                           INNER JOIN devices D ON (R.device_handle = D.handle)
                           INNER JOIN rooms_remotes RR ON (R.handle = RR.remote_handle)
                       WHERE D.plant_handle = ?
                         AND d.gateway_handle IS ?

                    EXCEPT

                    SELECT R.* 
                      FROM remotes R 
                           INNER JOIN virtual_buttons B ON (R.virtual_button_handle = B.handle) 
                           INNER JOIN rooms_remotes RR ON (R.handle = RR.remote_handle)           
                     WHERE B.plant_handle = ?", plantHandle, gatewayHandle, plantHandle, plantHandle, gatewayHandle, plantHandle);
        }

        public async Task<List<RoomRemote>> ListGatewayRoomRemotes(string plantHandle, string gatewayHandle)
        {

            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            // Device-bound links are limited to the gateway through IS, so null means devices with
            // no gateway. Virtual-button links are all included, and the combined result is
            // ordered by room handle.
            return await Connection.QueryAsync<RoomRemote>(@"
                    SELECT RR.* 
                      FROM rooms_remotes RR 
                           INNER JOIN remotes R ON (RR.remote_handle = R.handle)
                           INNER JOIN devices D ON (R.device_handle = D.handle)            
                     WHERE D.plant_handle = ?
                     AND D.gateway_handle IS ?

                    UNION

                    SELECT RR.* 
                      FROM rooms_remotes RR 
                           INNER JOIN remotes R ON (RR.remote_handle = R.handle)
                           INNER JOIN virtual_buttons B ON (R.virtual_button_handle = B.handle)            
                     WHERE B.plant_handle = ?

                     ORDER BY RR.room_handle", plantHandle, gatewayHandle, plantHandle);
        }

        public async Task UnassignAllDevicesFromGateway(string gatewayHandle)
        {
            if (gatewayHandle == null)
                throw new ArgumentNullException(nameof(gatewayHandle));

            // Clears gateway_handle on every device of this gateway in all plants. Those devices
            // then match the null-gateway queries above.
            await Connection.ExecuteAsync("UPDATE devices SET gateway_handle = NULL WHERE gateway_handle = ?", gatewayHandle);
        }
        #endregion 
    }
}
