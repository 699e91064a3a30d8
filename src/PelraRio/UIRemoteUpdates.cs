using System.Linq;
using GarlaVia;

namespace PelraRio
{
    // command to update this remote from data sent from the device
    public class UIRemoteDeviceUpdate
    {
        /// <summary>
        /// With every flag left false, an update is direct, keeps its delays and is delivered
        /// whether or not the remote is reachable.
        /// </summary>
        public UIRemoteDeviceUpdate(string updateId, byte[] data, bool ignoreDelays = false, bool isUnreachable = false, bool ignoreIfUnreachable = false, bool isIndirect = false)
        {
            this.UpdateId = updateId;
            this.Data = data;
            this.IgnoreDelays = ignoreDelays;
            this.IsUnreachable = isUnreachable;
            // The flags are stored exactly as passed, and nothing here checks them against one
            // another.
            this.IgnoreIfUnreachable = ignoreIfUnreachable;
            this.IsIndirect = isIndirect;
        }

        public string UpdateId { get; set; }
        /// <summary>
        /// The array is kept by reference, so later changes made by the caller show up here.
        /// </summary>
        public byte[] Data { get; set; }

        public bool IgnoreDelays { get; set; }
        public bool IgnoreIfUnreachable { get; set; }
        public bool IsUnreachable { get; set; }

        // is this true will delivery of responses be restricted if the remote's gateway is unconnected
        //also, the gateway will be checked for being connected before delivering the update
        public bool IsIndirect { get; set; }
    }

    // command to update this remote from activity in the user interface
    public class UIRemoteClientUpdate
    {
        /// <summary>
        /// Both click flags may be true together, since nothing here rules that out.
        /// </summary>
        public UIRemoteClientUpdate(IUIRemote remote, bool isLongClick, bool isRightClick)
        {
            this.Remote = remote;
            this.IsLongClick = isLongClick;
            this.IsRightClick = isRightClick;
        }

        public IUIRemote Remote { get; set; }

        public bool IsLongClick { get; set; }
        public bool IsRightClick { get; set; }
    }
}
