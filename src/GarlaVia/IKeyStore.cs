/*
 * Declares storage of keys per device, addressed by a device handle: checking for and loading a
 * master key, creating keys from a secret, lookup by type and key handle, deletion and counter
 * updates.
 */
using GarlaVia.Model;
using System.Threading.Tasks;

namespace GarlaVia
{
    public interface IKeyStore
    {
        Task<bool> HasMasterKey(string deviceHandle);
        Task<Key> CreateDeviceKey(string deviceHandle, byte[] secret, int? index = null);
        Task<Key> LoadDeviceMasterKey(string deviceHandle);
        Task<Key> LoadDeviceKey(string deviceHandle, int clientSerial = 0);
        Task<Key> LoadKeyByDevice(string deviceHandle, string type, string keyHandle);
        Task DeleteDeviceKeys(string deviceHandle);
        Task<Key> UpdateKey(Key key);
        Task DeleteKey(Key key);
        /// <summary>
        /// clientSerial defaults to 0 here and in LoadDeviceKey, so callers that omit it pass the
        /// same serial to both.
        /// </summary>
        Task<int> UpdateKeyCounter(Key key, int clientSerial = 0);
    }
}
