/*
 * Shows one remote as an IUIRemote. Load fetches it by handle. Update reads the stored Remote,
 * overwrites only the names and icons that were supplied, saves it, and then rebuilds the
 * displayed item from the store. Both commands share the IsBusy guard and always notify once they
 * have run.
 */
using System;
using System.Threading.Tasks;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio  {

    public class RemoteViewModel : UIModelBase {

        public IUIRemote Item { get; set; }

        public Command<string> Load { get; }
        public Command<RemoteUpdateData> Update { get; }

        public RemoteViewModel() {
            this.Load = new Command<String>(ExecuteLoadData);
            this.Update = new Command<RemoteUpdateData>(ExecuteUpdateData);
        }

        /// <summary>
        /// When the fetch throws, the exception is discarded and Item keeps its previous value.
        /// </summary>
        private async Task ExecuteLoadData(string remoteHandle) {
            if (!IsBusy) {
                IsBusy = true;
                try {
                    this.Item = await App.PlantStore.GetUIRemote(remoteHandle);
                }
                catch (Exception) {}
                finally {
                    IsBusy = false;
                }
                OnModelChanged();
            }
        }

        /// <summary>
        /// Fields left null in args keep the remote's current values. For example, setting only
        /// Name2 changes that one field.
        /// </summary>
        private async Task ExecuteUpdateData(RemoteUpdateData args) {
            if (!IsBusy) {
                IsBusy = true;
                try {
                    // Update Remote
                    var remote = await App.PlantStore.GetRemote(args.Handle);

                    if (args.Name1 != null) {
                        remote.Name1 = args.Name1;
                    }

                    if (args.Name2 != null) {
                        remote.Name2 = args.Name2;
                    }

                    if (args.Icon1 != null) {
                        remote.Icon1 = args.Icon1;
                    }

                    if (args.Icon2 != null) {
                        remote.Icon2 = args.Icon2;
                    }


                    // Item is rebuilt from the store only after the save completes, so the view
                    // reflects what was persisted. A failed save leaves Item as it was.
                    await App.PlantStore.UpdateRemote(remote);
                    
                    // Reload UI model
                    Item = await App.PlantStore.GetUIRemote(remote.Handle);

                }
                catch (Exception) {}
                finally {
                    IsBusy = false;
                }
                OnModelChanged();
            }
        }

    }
    
    
    /// <summary>
    /// Only Handle is required. Each of the other four fields is applied only when it is not null.
    /// </summary>
    public class RemoteUpdateData {
        public RemoteUpdateData(string handle) {
            Handle = handle;
        }
        
        public String Handle  { get; private set; }
        
        public String Name1 { get; set; }
        public String Name2 { get; set; }
        public String Icon1 { get; set; }
        public String Icon2 { get; set; }
    }

}
