/*
 * Describes a device found by a scan: its model Device, raw scan result, offline flag and display
 * texts, which can be refreshed from another scan entry or from new texts.
 */
using GarlaVia.Model;

namespace GarlaVia
{
    public interface IScanDevice
    {
        string Id { get; }
        string UpdateId { get; }

        Device Device { get; }
        object ScanResult { get; }
        bool IsOffline { get; }
        string Title { get; }
        string Description { get; }
        string Info1 { get; }
        string Info2 { get; }
        string Icon { get; }

        /// <summary>
        /// Both Update overloads return a bool rather than void.
        /// </summary>
        bool Update(IScanDevice update);
        bool Update(string description, string info1, string info2);
        void SetOffline(bool isOffline);
    }


}
