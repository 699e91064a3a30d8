/*
 * Declares the platform hardware contract: flags for readiness, Bluetooth presence, enablement and
 * permissions, plus async steps, each taking an untyped platform context, that check hardware,
 * enable Bluetooth and create BLE scanner and advertiser objects.
 */
using System;
using System.Threading.Tasks;

namespace GarlaVia
{
    /// <summary>
    /// Abstraction for the platform services
    /// </summary>
    public interface IHardwareService
    {
        bool IsInitialized { get; }
        bool IsBluetoothAvailable { get; }
        bool IsBluetoothEnabled { get; }
        bool IsBluetoothPermissionGranted { get; }
        bool IsAccessLocationPermissionGranted { get; }

        Task Initialize(object context);
        Task CheckHardware(object context);
        Task SwitchBluetoothOn(object context);
        /// <summary>
        /// Takes a callback for the permission result and hands back an Action&lt;bool&gt; as the
        /// task result.
        /// </summary>
        Task<Action<bool>> RequireBluetoothPermission(object context, Action<bool> permissionCallback);
        Task<IHardwareBleScanner> CreateBleScanner(object context);
        Task<IHardwareBleAdvertiser> CreateBleAdvertiser(object context);
    }
}
