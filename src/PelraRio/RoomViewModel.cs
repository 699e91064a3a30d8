/*
 * Loads or edits one room and shows it as a UIRoom together with its device and scenario counts,
 * which are read from App.Database. UpdateRoomData handles both creating and editing: when there
 * is no room handle, it first creates a room in the given plant. The IsBusy flag guards both
 * commands against overlapping runs.
 */
using System;
using System.Threading.Tasks;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio  {

    public class RoomViewModel : UIModelBase {


        public Command<string> LoadRoomData;
        public Command<RoomUpdateData> UpdateRoomData;
        
        
        public UIRoom Item { get; set; }
        
        public RoomViewModel() {
            this.LoadRoomData = new Command<String>(ExecuteLoadData);
            this.UpdateRoomData = new Command<RoomUpdateData>(ExecuteUpdateData);
        }

        /// <summary>
        /// Item changes only if the room and both counts load; any exception leaves it unchanged,
        /// and the model is still notified.
        /// </summary>
        private async Task ExecuteLoadData(string roomHandle) {
            if (!IsBusy) {
                IsBusy = true;
                try {
                    var room = await App.PlantStore.GetRoom(roomHandle);
                    var devices = await App.Database.RemoteDevicesCountByRoom(roomHandle);
                    var scenarios = await App.Database.RemoteScenariosCountByRoom(roomHandle);
                    this.Item = new UIRoom(room, devices, scenarios);
                }
                catch (Exception) {}
                finally {
                    IsBusy = false;
                }
                OnModelChanged();
            }
        }

        private async Task ExecuteUpdateData(RoomUpdateData args) {
            if (!IsBusy) {
                IsBusy = true;
                try {
                    // Update Room
                    Room room;
                    // A null RoomHandle means a new room is created under args.PlantHandle and
                    // then given the supplied settings. Otherwise the existing room is fetched and
                    // edited.
                    if (args.RoomHandle == null) {
                        room = await App.PlantStore.CreateRoom(args.PlantHandle);
                    } else {
                        room = await App.PlantStore.GetRoom(args.RoomHandle);
                    }

                    // Each null field keeps the room's current value. For a newly created room,
                    // that means whatever CreateRoom assigned.
                    if (args.Icon != null) {
                        room.Icon = args.Icon;
                    }

                    if (args.Color != null) {
                        room.Color = args.Color;
                    }
                    
                    if (args.Name != null) {
                        room.Name = args.Name;
                    }
                    
                    await App.PlantStore.UpdateRoomSettings(room);
                    
                    // The counts use room.Handle rather than args.RoomHandle, which is null for a
                    // room that has just been created.
                    var devices = await App.Database.RemoteDevicesCountByRoom(room.Handle);
                    var scenarios = await App.Database.RemoteScenariosCountByRoom(room.Handle);
                    this.Item = new UIRoom(room, devices, scenarios);
                }
                catch (Exception) {}
                finally {
                    IsBusy = false;
                }
                OnModelChanged();
            }
        }

    }
    
    
    /// <summary>
    /// The plant handle is fixed at construction and is used only when RoomHandle is null. Name,
    /// Icon and Color stay unchanged when they are left null.
    /// </summary>
    public class RoomUpdateData {
        public RoomUpdateData(string plantHandle) {
            PlantHandle = plantHandle;
        }
        
        public String PlantHandle  { get; private set; }
        
        public String RoomHandle { get; set; }
        
        public String Name { get; set; }
        public String Icon { get; set; }
        public String Color { get; set; }
    }
}
