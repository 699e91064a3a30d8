using GarlaVia;
using System;
using System.Threading.Tasks;

namespace PelraRio
{
    public static class App
    {
        public static void Initialize()
        {
            var api = new ApiService(
                () => Platform,
                () => Database,
                () => Configuration,
                (configuration) => Database.UpdateConfiguration(configuration));

            ServiceLocator.Instance.Register<IApiService, ApiService>(api);
            ServiceLocator.Instance.Register<IUserSettings, UserSettings>();
            ServiceLocator.Instance.Register<IPlantStore, PlantStore>();
            ServiceLocator.Instance.Register<IShareStore, ShareStore>();
            ServiceLocator.Instance.Register<IKeyStore, KeyStore>();

            MqttService = new MqttService();
            Task.Run(MqttService.Start);
        }

        public static Task<Configuration> InitializeDatabase()
        {
            var database = new Database(Platform.CreateDatabaseConnection());
            var tcs = new TaskCompletionSource<Configuration>();

            Task.Run(() =>
            {
                try
                {
                    Configuration = database.UpgradeSchema();
                    Database = database;
                    tcs.SetResult(Configuration);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });

            return tcs.Task;
        }

        public static async Task InitializeClientId(string clientId, string clientModel)
        {
            if (Configuration.ClientId == null)
            {
                Configuration.ClientId = clientId;
                Configuration.ClientModel = clientModel;
                await Database.UpdateConfiguration(Configuration);
            }
        }

        public static async Task<bool> InitializeVersionCheck(string applicationName, int buildVersion)
        {
            VersionCheck = new VersionCheckViewModel();

            var ok = await VersionCheck.Check(applicationName, buildVersion);

            return ok;
        }

        public static bool HasDatabase => Database != null;
        public static IUserSettings UserSettings => ServiceLocator.Instance.Get<IUserSettings>();
        public static IPlatformService Platform => ServiceLocator.Instance.Get<IPlatformService>();
        public static IHardwareService Hardware => ServiceLocator.Instance.Get<IHardwareService>();
        public static IApiService Api => ServiceLocator.Instance.Get<IApiService>();
        public static IPlantStore PlantStore => ServiceLocator.Instance.Get<IPlantStore>();
        public static IShareStore ShareStore => ServiceLocator.Instance.Get<IShareStore>();
        public static MqttService MqttService { get; private set; }

        public static Database Database { get; private set; }
        public static Configuration Configuration { get; private set; }
        public static VersionCheckViewModel VersionCheck { get; private set; }
    }
}
