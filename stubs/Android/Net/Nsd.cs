// Stand-in for Android.Net.Nsd (Mono.Android): DNS-SD discovery over the services that simulated devices register on the phone's network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Java.Net;

namespace Android.Net.Nsd
{
    public enum NsdProtocol
    {
        Dns = 1
    }

    public enum NsdFailure
    {
        InternalError = 0,
        AlreadyActive = 3,
        MaxLimit = 4
    }

    public sealed class NsdServiceInfo : Java.Lang.Object
    {
        public string ServiceName { get; set; }

        public string ServiceType { get; set; }

        public InetAddress Host { get; set; }

        public int Port { get; set; }

        public override string ToString() => $"name: {ServiceName}, type: {ServiceType}, host: {Host?.HostAddress}, port: {Port}";
    }

    public sealed class NsdManager : Java.Lang.Object
    {
        // The services on the network (simulated devices add theirs) and the running discoveries.
        static readonly List<NsdServiceInfo> network = new List<NsdServiceInfo>();
        static readonly Dictionary<IDiscoveryListener, string> discoveries = new Dictionary<IDiscoveryListener, string>();

        public interface IDiscoveryListener
        {
            void OnDiscoveryStarted(string serviceType);

            void OnDiscoveryStopped(string serviceType);

            void OnServiceFound(NsdServiceInfo serviceInfo);

            void OnServiceLost(NsdServiceInfo serviceInfo);

            void OnStartDiscoveryFailed(string serviceType, NsdFailure errorCode);

            void OnStopDiscoveryFailed(string serviceType, NsdFailure errorCode);
        }

        public interface IResolveListener
        {
            void OnResolveFailed(NsdServiceInfo serviceInfo, NsdFailure errorCode);

            void OnServiceResolved(NsdServiceInfo serviceInfo);
        }

        static string Norm(string type) => type?.Trim('.');

        // Listeners are called off the main thread; an exception escaping one crashes the app, as on Android.
        static void Deliver(Action call) => Task.Run(() =>
        {
            try
            {
                call();
            }
            catch (Exception ex)
            {
                Android.App.AndroidHost.Crash(ex);
            }
        });

        // Found services carry name and type; resolving adds host and port.
        static NsdServiceInfo Found(NsdServiceInfo s) => new NsdServiceInfo { ServiceName = s.ServiceName, ServiceType = s.ServiceType };

        // A simulated device announces (Register) or withdraws (Unregister) its service on the network.
        public static void Register(NsdServiceInfo service) => Change(service, true);

        public static void Unregister(NsdServiceInfo service) => Change(service, false);

        static void Change(NsdServiceInfo service, bool add)
        {
            KeyValuePair<IDiscoveryListener, string>[] running;
            lock (network)
            {
                if (add)
                    network.Add(service);
                else
                    network.Remove(service);
                running = discoveries.Where(d => d.Value == Norm(service.ServiceType)).ToArray();
            }
            foreach (var d in running)
                Deliver(() =>
                {
                    if (add)
                        d.Key.OnServiceFound(Found(service));
                    else
                        d.Key.OnServiceLost(Found(service));
                });
        }

        /// <summary>
        /// protocolType is ignored, and a listener already in use gets OnStartDiscoveryFailed with
        /// AlreadyActive; Android's DiscoverServices throws IllegalArgumentException in either
        /// case.
        /// </summary>
        public void DiscoverServices(string serviceType, NsdProtocol protocolType, IDiscoveryListener listener)
        {
            NsdServiceInfo[] found;
            lock (network)
            {
                if (discoveries.ContainsKey(listener))
                {
                    Deliver(() => listener.OnStartDiscoveryFailed(serviceType, NsdFailure.AlreadyActive));
                    return;
                }
                discoveries[listener] = Norm(serviceType);
                found = network.Where(s => Norm(s.ServiceType) == Norm(serviceType)).Select(Found).ToArray();
            }
            Deliver(() =>
            {
                listener.OnDiscoveryStarted(serviceType);
                foreach (var s in found)
                    listener.OnServiceFound(s);
            });
        }

        /// <summary>
        /// A listener with no running discovery gets OnStopDiscoveryFailed with a null type, where
        /// Android throws IllegalArgumentException for a listener it does not know.
        /// </summary>
        public void StopServiceDiscovery(IDiscoveryListener listener)
        {
            bool removed;
            string serviceType;
            lock (network)
                removed = discoveries.Remove(listener, out serviceType);
            Deliver(() =>
            {
                if (removed)
                    listener.OnDiscoveryStopped(serviceType);
                else
                    listener.OnStopDiscoveryFailed(serviceType, NsdFailure.InternalError);
            });
        }

        public void ResolveService(NsdServiceInfo serviceInfo, IResolveListener listener)
        {
            NsdServiceInfo service;
            lock (network)
                service = network.FirstOrDefault(s => s.ServiceName == serviceInfo.ServiceName && Norm(s.ServiceType) == Norm(serviceInfo.ServiceType));
            Deliver(() =>
            {
                // The listener gets the registered object itself, not a copy, so any change it
                // makes shows in the network list; Android builds a new resolved info instead.
                if (service != null)
                    listener.OnServiceResolved(service);
                else
                    listener.OnResolveFailed(serviceInfo, NsdFailure.InternalError);
            });
        }
    }

    // Another device's service on the network (devices file, type "service"): {"type", "name" (its service name), "serviceType"}.
    [Android.Bluetooth.Simulates("service")]
    public sealed class SimulatedService : Android.Bluetooth.SimulatedAir.Advertiser
    {
        public string ServiceType { get; set; }

        [OnDeserialized]
        void Loaded(StreamingContext context) =>
            NsdManager.Register(new NsdServiceInfo { ServiceName = Name, ServiceType = ServiceType, Host = InetAddress.GetByName("127.0.0.1"), Port = 8883 });
    }
}
