/*
 * Wraps gateway devices for list display. UIItemDeviceUpdate carries a device reading plus the BLE
 * address it came from, and UIGateway turns a device into a list item identified by the device
 * address. UpdateId on both types reads Device.Address, which is how GatewaysViewModel matches an
 * incoming update to an existing item.
 */
using System.Collections.Concurrent;
using GarlaVia;
using GarlaVia.Model;
using Newtonsoft.Json.Linq;
using System;

namespace PelraRio
{
    public class UIItemDeviceUpdate
    {
        public UIItemDeviceUpdate(Device device, string bleAddress)
        {
            Device = device;
            BleAddress = bleAddress;
        }

        public Device Device { get; set; }
        public string BleAddress { get; set; }
        /// <summary>
        /// Read live from Device, so assigning a new Device changes both the id and the data.
        /// </summary>
        public string UpdateId => Device.Address;
        public byte[] Data => Device.Data;
    }
    public class UIGateway : IUIListItem
    {
        public UIGateway(Device device, string bleAddress)
        {
            if (device == null)
                throw new ArgumentNullException("device");

            Device = device;
            BleAddress = bleAddress;
            // Configuration is JSON text, and JObject.Parse throws on malformed text. A null
            // configuration leaves DeviceConfiguration null, so IsConfigured is false.
            if (device.Configuration != null)
            {
                DeviceConfiguration = JObject.Parse(device.Configuration);
            }
        }

        public Device Device { get; }
        public JObject DeviceConfiguration { get; }
        public string BleAddress { get; }

        #region IUIListItem

        /// <summary>
        /// Id falls back to an empty string, while UpdateId keeps a null address as null.
        /// </summary>
        public string Id => Device.Address ?? "";
        public string Handle => Device.Handle;
        public string UpdateId => Device.Address;

        public string UITitle
        {
            get
            {
                if (!string.IsNullOrEmpty(Device.Name))
                    return Device.Name;
                return "Gateway";
            }
        }

        public string UIText => null;
        public string UIText2 => null;

        public string UIIcon => null;

        public string UIColor => "blue";

        public string UIAction => null;

        public string UIItemType => UIListItemType.Gateway;

        public bool UISelectedState { get; set; }

        public int UIChannelsCount => 1;

        public int UIDevicesCount => 1;

        public bool IsConfigured
        {
            get { return DeviceConfiguration != null; }
        }

        #endregion

        /// <summary>
        /// Returns false for any payload, so GatewaysViewModel raises no ItemChanged for gateways.
        /// </summary>
        public bool Update(byte[] data)
        {
            return false;
        }

        public override string ToString()
        {
            return "[Device=" + Device.Address + " Type=Gateway]";
        }
    }
}
