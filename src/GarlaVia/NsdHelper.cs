/*
 * Finds services of one DNS-SD type on the local network through Android's NsdManager and raises
 * ServiceResolved for each one it resolves. Resume starts discovery with a fresh listener, each
 * found service is passed to ResolveService, and the resolve listener raises the event. Pause
 * stops discovery. Lost services are only logged, and discovery or resolve failures are ignored.
 */
using System;
using Android.Content;
using Android.Net.Nsd;
using Android.Util;
using Java.Lang;

namespace GarlaVia
{
    public class NsdHelper
    {
        /// <summary>
        /// Every public method returns early when this is null.
        /// </summary>
        readonly NsdManager nsdManager;

        readonly string serviceType;

        /// <summary>
        /// Non-null only while discovery runs, because stopping discovery needs the same listener
        /// instance.
        /// </summary>
        DiscoveryListener nsdDiscoveryListener;

        public event EventHandler<ServiceResolvedEventArgs> ServiceResolved;

        public NsdHelper(Context context, string serviceType)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            this.serviceType = serviceType ?? throw new ArgumentNullException(nameof(serviceType));
            nsdManager = (NsdManager)context.GetSystemService(Context.NsdService);
        }

        public void Pause()
        {
            if (nsdManager == null)
                return;
            // Checking the listener makes a second Pause do nothing.
            if (nsdDiscoveryListener != null)
            {
                nsdManager.StopServiceDiscovery(nsdDiscoveryListener);
                nsdDiscoveryListener = null;
            }
        }

        public void Resume()
        {
            if (nsdManager == null)
                return;
            // Stops any running discovery first, so repeated Resume calls leave one listener
            // registered instead of stacking them.
            Pause();
            nsdDiscoveryListener = new DiscoveryListener(this);
            nsdManager.DiscoverServices(serviceType, NsdProtocol.Dns, nsdDiscoveryListener);
        }

        void LocalMqttServiceDiscovered(NsdServiceInfo serviceInfo)
        {
            Log.Debug("GARLAVIA", "DNS-SD service discovered: {0}", serviceInfo);
            if (nsdManager != null)
                nsdManager.ResolveService(serviceInfo, new ResolveListener(this));
        }

        void LocalMqttServiceResolved(NsdServiceInfo serviceInfo)
        {
            Log.Debug("GARLAVIA", "DNS-SD service resolved: {0}", serviceInfo);
            // Subscribers receive the resolved NsdServiceInfo, which carries the service's host
            // and port.
            ServiceResolved?.Invoke(this, new ServiceResolvedEventArgs(serviceInfo));
        }

        /// <summary>
        /// Only logs; subscribers get no event when a service disappears.
        /// </summary>
        void LocalMqttServiceLost(NsdServiceInfo serviceInfo)
        {
            Log.Debug("GARLAVIA", "DNS-SD service lost: {0}", serviceInfo);
        }

        class DiscoveryListener : Java.Lang.Object, NsdManager.IDiscoveryListener
        {
            readonly NsdHelper helper;

            public DiscoveryListener(NsdHelper helper)
            {
                this.helper = helper;
            }

            public void OnDiscoveryStarted(string serviceType)
            {
            }

            public void OnDiscoveryStopped(string serviceType)
            {
            }

            public void OnServiceFound(NsdServiceInfo serviceInfo)
            {
                helper.LocalMqttServiceDiscovered(serviceInfo);
            }

            public void OnServiceLost(NsdServiceInfo serviceInfo)
            {
                helper.LocalMqttServiceLost(serviceInfo);
            }

            /// <summary>
            /// Start and stop failures are ignored, so subscribers see only an absence of events.
            /// </summary>
            public void OnStartDiscoveryFailed(string serviceType, NsdFailure errorCode)
            {
            }

            public void OnStopDiscoveryFailed(string serviceType, NsdFailure errorCode)
            {
            }
        }

        class ResolveListener : Java.Lang.Object, NsdManager.IResolveListener
        {
            readonly NsdHelper helper;

            public ResolveListener(NsdHelper helper)
            {
                this.helper = helper;
            }

            /// <summary>
            /// A failed resolve is dropped, and no event is raised for that service.
            /// </summary>
            public void OnResolveFailed(NsdServiceInfo serviceInfo, NsdFailure errorCode)
            {
            }

            public void OnServiceResolved(NsdServiceInfo serviceInfo)
            {
                helper.LocalMqttServiceResolved(serviceInfo);
            }
        }
    }

    public class ServiceResolvedEventArgs : EventArgs
    {
        public ServiceResolvedEventArgs(NsdServiceInfo serviceInfo)
        {
            ServiceInfo = serviceInfo;
        }

        public NsdServiceInfo ServiceInfo { get; }
    }
}
