/*
 * Gathers the state passed between the steps of editing a device: the plant, device and model
 * info, an optional scan result, keys, the channel and name, and the scenario being edited.
 */
using System.Collections.Generic;
using GarlaVia.Model;

namespace GarlaVia
{
    public class YeslyEditData
    {
        public Plant Plant { get; set; }
        public Device Device { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
        public object ScanResult { get; set; }
        /// <summary>
        /// Derived rather than stored, so clearing ScanResult also clears this flag.
        /// </summary>
        public bool HasScanResult => ScanResult != null;

        public bool HasMasterKey { get; set; }
        public Key MasterKey { get; set; }
        /// <summary>
        /// Created once per instance and has no setter; steps add secrets to this one list rather
        /// than replacing it.
        /// </summary>
        public List<byte[]> SlaveKeysSecrets { get; } = new List<byte[]>();

        public string Name { get; set; }
        public int Channel { get; set; }

        public int ScenarioIndex { get; set; }
        public VirtualButton ScenarioButton { get; set; }
        public byte[] ScenarioData { get; set; }
        public ScenarioConfiguration ScenarioConfiguration { get; set; }
    }
}
