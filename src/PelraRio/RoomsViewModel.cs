/*
 * Lists the rooms of one plant, fixed at construction, as selectable UIRoom items, each with its
 * device and scenario counts. When asked, it can add a synthetic item for devices that are not
 * assigned to any room. Every item starts out selected, and ToggleSelected then flips one entry at
 * a time, matched by Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio {

    
    public class RoomsViewModel : UIModelBase
    {
        private readonly string plantHandle;
        
        public List<IUIListItem> Items { get; set; }
        
        public Command<bool> LoadRoomsCommand { get; }

        public RoomsViewModel(string plantHandle) {
            this.Items = new List<IUIListItem>();
            this.LoadRoomsCommand = new Command<bool>(ExecuteLoadItems);
            this.plantHandle = plantHandle;
        }
        
        
        /// <summary>
        /// The list is filled in place only after every fetch succeeds, so the Items instance that
        /// bindings hold stays the same.
        /// </summary>
        private async Task ExecuteLoadItems(bool includeOtherDevicesItem) {
            if (!IsBusy) {
                IsBusy = true;
                try {
                    List<IUIListItem> items = new List<IUIListItem>();
                    var rooms = await App.PlantStore.GetRooms(plantHandle);
                    
                    foreach (var room in rooms) {
                        var devices = await App.PlantStore.GetRemoteDevicesCountByRoom(room.Handle);
                        var scenarios = await App.PlantStore.GetRemoteScenariosCountByRoom(room.Handle);
                        var uiroom = new UIRoom(room, devices, scenarios);
                        uiroom.UISelectedState = true;
                        items.Add(uiroom); //Set them to active since they are activated when coming from NewDeviceSetup
                    }

                    // The extra item appears only when it is requested and the plant has at least
                    // one room. Its fixed Id keeps it apart from real room handles in
                    // ToggleSelected.
                    if (includeOtherDevicesItem && rooms.Count > 0) {
                        UIListItem unassignedDevicesItem = new UIListItem{ Id = "--unassigned-devices--", UITitle = "shareroom_fake_room", UISelectedState = true, UIItemType = UIListItemType.RoomUnassignedDevices};
                        items.Add(unassignedDevicesItem);
                    }

                    this.Items.Clear();
                    this.Items.AddRange(items);
                }
                catch (Exception) { }
                finally {
                    IsBusy = false;
                }
                OnModelChanged();
            }
        }
        
        /// <summary>
        /// The match is by Id rather than by reference, so a copy of an item works too. An unknown
        /// Id changes nothing but still notifies. Duplicate Ids make SingleOrDefault throw.
        /// </summary>
        public void ToggleSelected(IUIListItem item) {
            var matchingItem = Items.SingleOrDefault(_ => _.Id == item.Id);
            
            //Toggle Selected state for item if exists
            if (matchingItem != null) {
                matchingItem.UISelectedState = !matchingItem.UISelectedState;
            }
            
            OnModelChanged();
        }


    }

}
