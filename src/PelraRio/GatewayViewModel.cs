/*
 * Builds and edits the list of remotes shown for one gateway of a plant, and assigns or unassigns
 * their devices to that gateway through App.PlantStore. ExecuteLoadDevices gathers remotes into
 * sections: those on this gateway, those on none, then one section per other gateway. BuildList
 * fills each section with room headers, remote rows and an "unmatched" group for remotes outside
 * rooms. Assign, unassign and assign-all write each device's GatewayHandle, then reload the whole
 * list so rows reflect stored state. IsBusy keeps these operations from overlapping, and
 * exceptions in their guarded blocks are swallowed, leaving the previous Items in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio
{
    public class GatewayViewModel : UIModelBase
    {
        /// <summary>
        /// Each device's GatewayHandle is compared with this value to decide whether it counts as
        /// assigned here or to another gateway.
        /// </summary>
        private string gatewayHandle;
        private string plantHandle;

        public List<GatewayRemoteItem> Items { get; private set; }
        public UIGateway UIGateway { get; private set; }

        public Command LoadDevicesCommand { get; }
        public Command<GatewayRemoteItem> AssignDeviceToGateway { get; }
        public Command AssignAllDevicesToGateway { get; }
        public Command<GatewayRemoteItem> UnassignDeviceToGateway { get; }
        public Command<string> LoadGateway { get; }
        public Command<GatewayUpdateData> UpdateGateway { get; }


        public GatewayViewModel(string gatewayHandle, string plantHandle)
        {
            this.gatewayHandle = gatewayHandle;
            this.plantHandle = plantHandle;
            // Items starts empty so the two count properties return 0 before the first load
            // instead of failing.
            this.Items = new List<GatewayRemoteItem>();

            this.LoadGateway = new Command<string>(ExecuteLoadGateway);
            this.UpdateGateway = new Command<GatewayUpdateData>(ExecuteUpdateGateway);
            this.LoadDevicesCommand = new Command(ExecuteLoadDevices);
            this.AssignDeviceToGateway = new Command<GatewayRemoteItem>(ExecuteAssignDevice);
            this.UnassignDeviceToGateway = new Command<GatewayRemoteItem>(ExecuteUnassignDevice);
            this.AssignAllDevicesToGateway = new Command(ExecuteAssignAllDevices);
        }

        /// <summary>
        /// Counts only Remote rows, so section headers, room rows and the unmatched header are left
        /// out.
        /// </summary>
        public int DevicesCount { get => Items.Count((x) => x.ItemType == UIListItemType.Remote); }
        /// <summary>
        /// Counts Remote rows whose Assigned is 1, meaning the stored device points at this
        /// gateway; rows with 0 or 2 are excluded.
        /// </summary>
        public int AssignedDevicesCount { get => Items.Count((x) => x.ItemType == UIListItemType.Remote && x.Assigned == GatewayRemoteItem.AssignmentState.Assigned); }

        /// <summary>
        /// The BLE address is optional and only passed into UIGateway; the gateway itself is looked
        /// up by the handle given at construction.
        /// </summary>
        private async Task ExecuteLoadGateway(string gatewayBleAddress = null)
        {
            var gw = await App.PlantStore.GetGateway(this.gatewayHandle);
            // Replaces UIGateway without calling OnModelChanged, so listeners learn of the change
            // only through a later notification.
            this.UIGateway = new UIGateway(gw, gatewayBleAddress);
        }

        private async Task ExecuteUpdateGateway(GatewayUpdateData args)
        {
            await App.PlantStore.UpdateGateway(args);
        }

        private async Task ExecuteLoadDevices()
        {


            // Returns silently when another operation holds IsBusy, so no reload happens in that
            // case.
            if (IsBusy)
                return;

            IsBusy = true;

            // Results are built in a local list and assigned to Items only after every query
            // succeeds, so a failure keeps the old list.
            var items = new List<GatewayRemoteItem>();
            try
            {
                var uiRemotes = await App.PlantStore.GetUIRemotesAll(this.plantHandle);
                var assignedItems = await this.GetAssignedItems(uiRemotes);
                var unassignedItems = await this.GetUnassignedItems(uiRemotes);
                // The current gateway is excluded because its remotes already fill the assigned
                // section above.
                var otherGateways = (await App.PlantStore.GetGateways(this.plantHandle)).Where(x => x.Handle != this.gatewayHandle);

                // A header is added only when its section has rows; the GatewayName of these two
                // headers holds a localization key, not a gateway name.
                if (assignedItems.Count != 0)
                {
                    items.Add(new GatewayRemoteItem()
                    {
                        ItemType = UIListItemType.GatewayAssignedDevicesHeader,
                        GatewayName = "gateway_devices_list_header_assigned",
                    });
                    items.AddRange(assignedItems);
                }

                if (unassignedItems.Count != 0)
                {
                    items.Add(new GatewayRemoteItem()
                    {
                        ItemType = UIListItemType.GatewayUnassignedDevicesHeader,
                        GatewayName = "gateway_devices_list_header_unassigned",
                    });
                    items.AddRange(unassignedItems);
                }

                // Each other gateway gets its own store query and, when it has rows, a header
                // carrying that gateway's actual Name, in the order GetGateways returns them.
                foreach(var gateway in otherGateways)
                {
                    var otherGatewayItems = await this.GetOtherGatewaysItems(uiRemotes, gateway.Handle);
                    if (otherGatewayItems.Count != 0)
                    {
                        items.Add(new GatewayRemoteItem()
                        {
                            ItemType = UIListItemType.OtherGatewayDevicesHeader,
                            GatewayName = gateway.Name,
                        });
                        items.AddRange(otherGatewayItems);
                    }
                }

                this.Items = items;
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
            // Runs after failures too, so the view is told to refresh even when Items did not
            // change.
            this.OnModelChanged();
        }


        private async Task<List<GatewayRemoteItem>> GetAssignedItems(IList<IUIRemote> uiRemotes)
        {
            var roomRemotes = await App.PlantStore.GetGatewayRoomRemotes(this.plantHandle, this.gatewayHandle);
            return await this.BuildList(uiRemotes, roomRemotes, this.gatewayHandle);
        }


        private async Task<List<GatewayRemoteItem>> GetUnassignedItems(IList<IUIRemote> uiRemotes)
        {
            var roomRemotes = await App.PlantStore.GetGatewayRoomRemotes(this.plantHandle, null);
            return await this.BuildList(uiRemotes, roomRemotes, null);
        }

        
        private async Task<List<GatewayRemoteItem>> GetOtherGatewaysItems(IList<IUIRemote> uiRemotes, string otherGatewayHandle)
        {
            var roomRemotes = await App.PlantStore.GetGatewayRoomRemotes(this.plantHandle, otherGatewayHandle);
            return await this.BuildList(uiRemotes, roomRemotes, otherGatewayHandle);
        }

        /// <summary>
        /// Walks roomRemotes in their given order and adds a Room row whenever the room handle
        /// differs from the previous one, so it relies on grouping by room: rooms A, A, B, A give
        /// three headers A, B, A. Room remotes with no match in uiRemotes are skipped.
        /// </summary>
        private async Task<List<GatewayRemoteItem>> BuildList(IList<IUIRemote> uiRemotes, List<RoomRemote> roomRemotes, string gwhandle)
        {
            var items = new List<GatewayRemoteItem>();
            string oldHandle = null;
            string deviceColor = "blue_grey";

            foreach (var roomRemote in roomRemotes)
            {
                // SingleOrDefault throws if two UI remotes share a handle; the exception ends
                // BuildList and ExecuteLoadDevices discards the whole reload.
                var uiRemote = uiRemotes.SingleOrDefault(x => x.Remote.Handle == roomRemote.RemoteHandle);

                if (uiRemote != null)
                {
                    var newHandle = roomRemote.RoomHandle;
                    // The null check forces a Room row for the first remote even when its room
                    // handle is null, and for every following remote that also has a null room
                    // handle.
                    if (oldHandle != newHandle || oldHandle == null)
                    {
                        Room room = await App.PlantStore.GetRoom(newHandle);

                        items.Add(new GatewayRemoteItem()
                        {
                            ItemType = UIListItemType.Room,
                            Room = room,
                            Color = room.Color,
                        });
                        // Remote rows inherit this color until the next Room row changes it;
                        // before any room is seen it stays blue_grey.
                        deviceColor = room.Color;
                    }

                    oldHandle = newHandle;

                    // Assigned comes from the device's stored GatewayHandle, not from gwhandle, so
                    // it reflects what is actually saved for that device.
                    items.Add(new GatewayRemoteItem()
                    {
                        ItemType = UIListItemType.Remote,
                        Color = deviceColor,
                        UIRemote = uiRemote,
                        OutOfRange = false,
                        Assigned = await this.CheckIfAssigned(uiRemote.Remote.DeviceHandle),
                    });
                }
            }

            // gwhandle null asks for remotes on no gateway, matching how GetUnassignedItems calls
            // this method.
            var remotesWithoutRooms = await App.PlantStore.GetGatewayRemotesNotInRooms(this.plantHandle, gwhandle);
            // The unmatched section appears only when at least one such remote has a DeviceHandle;
            // otherwise none of these remotes get rows.
            if (remotesWithoutRooms.Any(x => x.DeviceHandle != null))
            {
                // A throwaway Room carries the header text, a localization key, because
                // LocalizableHeader rows read their label from Room.Name.
                items.Add(new GatewayRemoteItem()
                {
                    Room = new Room() { Name = "remotecustomization_unmatched" },
                    ItemType = UIListItemType.LocalizableHeader,
                });

                foreach (var r in remotesWithoutRooms)
                {
                    var uiRemote = uiRemotes.SingleOrDefault(x => x.Remote.Handle == r.Handle);

                    if(uiRemote != null)
                    {
                        items.Add(new GatewayRemoteItem()
                        {
                            UIRemote = uiRemote,
                            ItemType = UIListItemType.Remote,
                            Color = "blue_grey",
                            Assigned = await this.CheckIfAssigned(r.DeviceHandle),
                         });
                     }
                }
            }
            return items;
        }


        /// <summary>
        /// A remote can appear in several rows, for example under more than one room, so every row
        /// with the same remote handle is processed. Each row's device has its GatewayHandle
        /// cleared and is saved, and the list is then reloaded from the store.
        /// </summary>
        private async Task ExecuteUnassignDevice(GatewayRemoteItem item)
        {
            
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // item.Remote must be non-null; a header or room row throws here and the catch
                // below swallows it, so nothing is changed.
                var devices = this.Items.Where((x) => x.Remote != null && x.Remote.Handle == item.Remote.Handle).ToList();
                foreach (var gwRemoteItem in devices)
                {
                    // This local state is replaced by the reload below; it only shows until that
                    // reload finishes.
                    gwRemoteItem.Assigned = GatewayRemoteItem.AssignmentState.NotAssigned;
                    var device = await App.PlantStore.GetDevice(gwRemoteItem.Remote.DeviceHandle);
                    device.GatewayHandle = null;
                    await App.PlantStore.UpdateDevice(device);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
            // IsBusy was cleared in finally first; otherwise ExecuteLoadDevices would return at
            // its busy check and skip the reload.
            await this.ExecuteLoadDevices();
            this.OnModelChanged();

        }

        /// <summary>
        /// Mirrors ExecuteUnassignDevice but points each matching device at this gateway, which
        /// also moves a device away from any other gateway it was on.
        /// </summary>
        private async Task ExecuteAssignDevice(GatewayRemoteItem item)
        {
             
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {

                var devices = this.Items.Where((x) => x.Remote != null && x.Remote.Handle == item.Remote.Handle).ToList();
                foreach (var gwRemoteItem in devices)
                {
                    gwRemoteItem.Assigned = GatewayRemoteItem.AssignmentState.Assigned;
                    var device = await App.PlantStore.GetDevice(gwRemoteItem.Remote.DeviceHandle);
                    device.GatewayHandle = this.gatewayHandle;
                    await App.PlantStore.UpdateDevice(device);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
            await this.ExecuteLoadDevices();
            this.OnModelChanged();

        }

        /// <summary>
        /// Assigns every listed remote that is on no gateway; devices on another gateway (state 2)
        /// and those already here are left alone.
        /// </summary>
        private async Task ExecuteAssignAllDevices()
        {

            if (IsBusy)
                return;

            IsBusy = true;

            try
            {

                // For rows in states 1, 0, 2, 0, only the two rows in state 0 are selected, so two
                // devices are updated.
                var remotes = this.Items.Where((x) => x.Remote != null && x.Assigned==GatewayRemoteItem.AssignmentState.NotAssigned).ToList();

                foreach (var gwRemoteItem in remotes)
                {
                    gwRemoteItem.Assigned = GatewayRemoteItem.AssignmentState.Assigned;
                    var device = await App.PlantStore.GetDevice(gwRemoteItem.Remote.DeviceHandle);
                    device.GatewayHandle = this.gatewayHandle;
                    await App.PlantStore.UpdateDevice(device);
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }



            // Runs after IsBusy is cleared so the reload is not skipped by its own busy check.
            await this.ExecuteLoadDevices();
            this.OnModelChanged();
        }

        /// <summary>
        /// Maps the stored device to the AssignmentState codes: null GatewayHandle gives 0, this
        /// gateway gives 1, any other handle gives 2. A failing lookup propagates to the caller's
        /// catch.
        /// </summary>
        private async Task<int> CheckIfAssigned(string deviceHandle)
        {
            var device = await App.PlantStore.GetDevice(deviceHandle);
            if (device.GatewayHandle == null) return GatewayRemoteItem.AssignmentState.NotAssigned;
            if (device.GatewayHandle == this.gatewayHandle) return GatewayRemoteItem.AssignmentState.Assigned;
            return GatewayRemoteItem.AssignmentState.AssignedToOtherGateway;

        }

    }

    /// <summary>
    /// One row type serves every list row, and ItemType decides which fields matter: headers use
    /// GatewayName or Room, Room rows use Room and Color, Remote rows use UIRemote, Color and
    /// Assigned.
    /// </summary>
    public class GatewayRemoteItem
    {
        // Assigned: 0 to no gateway, 1 to this gateway, 2 to another one
        public static class AssignmentState
        {
            /// <summary>
            /// These codes are what CheckIfAssigned returns and what the Assigned property holds.
            /// </summary>
            public const int NotAssigned = 0, Assigned = 1, AssignedToOtherGateway = 2;
        }

        public enum Assignment
        {
            NotAssigned, Assigned, RequiresAddAllChannels
        }

        public string GatewayName { get; set; }
        public string ItemType { get; set; }
        public Room Room { get; set; }
        public IUIRemote UIRemote { get; set; }
        public string Color { get; set; }
        public int Assigned { get; set; }
        public bool OutOfRange { get; set; }

        /// <summary>
        /// Remote is null for header and room rows, which is why the filters above test Remote !=
        /// null before reading its handle.
        /// </summary>
        public Remote Remote
        {
            get => this.UIRemote?.Remote;
        }
    }

    public class GatewayUpdateData
    {
        public string Handle { get; set; }
        public string Name { get; set; }
    }
}
