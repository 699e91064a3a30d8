/*
 * Implements IKeyStore by handing the read and counter operations to App.Database. These are
 * checking for a master key, loading a key for a client serial and updating a key's counter. Every
 * member that would create, load a master key, update, delete or look up keys by handle throws
 * NotSupportedException instead, so callers of this store can only read keys and advance counters.
 */
using System;
using System.Threading.Tasks;
using GarlaVia;
using GarlaVia.Model;


namespace PelraRio {

    public class KeyStore : IKeyStore
    {
        
        public Task<bool> HasMasterKey(string deviceHandle) { 
            return App.Database.HasMasterKey(deviceHandle);
        }
        
        public Task<Key> CreateDeviceKey(string deviceHandle, byte[] secret, int? index) { 
            throw new NotSupportedException("This should not be called in DORRIRIA");
        }
        
        public Task<Key> LoadDeviceMasterKey(string deviceHandle) {
            throw new NotSupportedException("This should not be called in DORRIRIA");
        }

        /// <summary>
        /// Always asks the database for a key of type Key.TypeSlave, so the key is looked up only
        /// by device handle and client serial.
        /// </summary>
        public Task<Key> LoadDeviceKey(string deviceHandle, int clientSerial) {
            return App.Database.LoadKeyByDevice(deviceHandle, Key.TypeSlave, clientSerial);
        }

        public Task DeleteDeviceKeys(string deviceHandle) {
            throw new NotSupportedException("This should not be called in DORRIRIA");
        }

        public Task<Key> UpdateKey(Key key) {
            throw new NotSupportedException("This should not be called in DORRIRIA");
        }

        public Task DeleteKey(Key key) {
            throw new NotSupportedException("This should not be called in DORRIRIA");
        }

        /// <summary>
        /// Passes the counter update straight to the database and returns its integer result
        /// unchanged.
        /// </summary>
        public Task<int> UpdateKeyCounter(Key key, int clientSerial) {
            return App.Database.UpdateKeyCounter(key, clientSerial);
        }

        
        public Task<Key> LoadKeyByDevice(string deviceHandle, string type, string keyHandle) {
            throw new NotSupportedException("This should not be called in DORRIRIA");
        }
        
    }
    
}
