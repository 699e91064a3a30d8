/*
 * Holds the gateway list for a plant and keeps it current from two sources: a full reload from the
 * plant store and single updates arriving from physical devices. Reloads and additions share the
 * IsBusy flag, so a request that arrives while another is running is dropped, not queued. Updates
 * are matched to items by device address and throttled per item through lastSeen. A change to an
 * existing item raises ItemChanged with the item's index, while changes to the list as a whole
 * raise OnModelChanged.
 */
using GarlaVia;
using GarlaVia.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelraRio
{
    public class GatewaysViewModel : UIModelBase
    {
        public List<UIGateway> Items { get; set; }
        public Command<string> LoadItemsCommand { get; }
        public Command<UIItemDeviceUpdate> UpdateItemFromDeviceCommand { get; }
        public Command<string> LoadGatewayData { get; }

        /// <summary>
        /// Time of the last accepted update for each item Id, in DateTime ticks; entries are only
        /// added or overwritten, never removed.
        /// </summary>
        private Dictionary<string, long> lastSeen = new Dictionary<string, long>();
        public GatewaysViewModel()
        {
            Items = new List<UIGateway>();
            LoadGatewayData = new Command<string>(ExecuteLoadGatewayData);
            LoadItemsCommand = new Command<string>(ExecuteLoadItems);
            UpdateItemFromDeviceCommand = new Command<UIItemDeviceUpdate>(UpdateItemFromDevice);
        }
        /// <summary>
        /// Returns null both when no gateway has the handle and when the store call fails, because
        /// the exception thrown below is caught by the same handler.
        /// </summary>
        private async Task<UIGateway> ExecuteLoadGatewayData(string gatewayHandle)
        {
            try
            {
                Device gateway = await App.PlantStore.GetGateway(gatewayHandle);
                if (gateway != null)
                {
                    return new UIGateway(gateway, gateway.Address);
                }
                else
                {
                    throw new Exception("There is no gateway with handle " + gatewayHandle);
                }
            }
            catch (Exception)
            { }
            return null;
        }

        private async Task ExecuteLoadItems(string plantHandle)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                List<Device> gateways = await App.PlantStore.GetGateways(plantHandle);
                // The list is cleared only after the fetch returns, so a failed fetch leaves the
                // previous items in place; OnModelChanged still fires afterwards in both cases.
                Items.Clear();
                foreach (Device device in gateways)
                {
                    Items.Add(new UIGateway(device, device.Address));
                }

            }
            catch (Exception)
            { }
            finally
            {
                IsBusy = false;
            }

            OnModelChanged();
        }


        private async Task UpdateItemFromDevice(UIItemDeviceUpdate data)
        {
            long now = DateTime.Now.Ticks;
            UIGateway[] matchingItems = Items.Where(x => x.UpdateId == data.UpdateId).ToArray();
            if (matchingItems.Length > 0)
            {
                foreach (UIGateway item in matchingItems)
                {
                    bool hasValue = lastSeen.TryGetValue(item.Id, out long lastSeenTicks);

                    // Ticks are 100 ns each, so 3,000,000 ticks is 0.3 s: an update for an item
                    // last seen 0.2 s ago is ignored, and one seen 0.5 s ago is applied.
                    int duplicationTime = 3000000;
                    App.Platform.Debug("Update from physical device: {0}, last seen = {1}", data.UpdateId, (lastSeenTicks == 0 ? 0 : now - lastSeenTicks));
                    if (!hasValue || now - lastSeenTicks > duplicationTime)
                    {
                        lastSeen[item.Id] = now;

                        if (item.Update(data.Data))
                        {
                            OnItemChanged(item);
                        }
                    }
                }
            }
            else if (!IsBusy)
            {
                IsBusy = true;
                try
                {
                    Device gateway = await App.PlantStore.GetGatewayByAddress(data.Device.Address);
                    if (gateway != null)
                    {
                        Items.Add(new UIGateway(gateway, data.BleAddress));
                    }
                    else
                    {
                        Items.Add(new UIGateway(data.Device, data.BleAddress));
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
            await Task.CompletedTask;
        }

        public event EventHandler<ItemChangedEventArgs<UIGateway>> ItemChanged;

        protected void OnItemChanged(UIGateway item)
        {
            ItemChanged?.Invoke(this, new ItemChangedEventArgs<UIGateway>(item, null, Items.IndexOf(item)));
        }
    }
}
