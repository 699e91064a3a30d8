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

        private async Task ExecuteUpdateData(RemoteUpdateData args) {
            if (!IsBusy) {
                IsBusy = true;
                try {
                    // Update Device
                    var device = await App.PlantStore.GetRemote(args.Handle);

                    if (args.Name1 != null) {
                        device.Name1 = args.Name1;
                    }

                    if (args.Name2 != null) {
                        device.Name2 = args.Name2;
                    }

                    if (args.Icon1 != null) {
                        device.Icon1 = args.Icon1;
                    }

                    if (args.Icon2 != null) {
                        device.Icon2 = args.Icon2;
                    }


                    await App.PlantStore.UpdateRemote(device);
                    
                    // Reload UI model
                    Item = await App.PlantStore.GetUIRemote(device.Handle);

                }
                catch (Exception) {}
                finally {
                    IsBusy = false;
                }
                OnModelChanged();
            }
        }

    }
    
    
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
