/*
 * Keeps one plant's MQTT client connections: a single toolbox server connection, marked by a null
 * gateway handle, and one connection per local gateway. It uses them to deliver a queued binary
 * command payload to the gateways. Start runs a loop that connects idle connections over TLS with
 * the user and CA certificates, and disconnects them while paused. The loop runs every five
 * seconds, or sooner when Pause or Resume wakes it. Incoming messages update gateway state
 * (reported address, remote reachability, version) before being raised through MessageReceived,
 * and connection changes surface through ConnectionStateChanged. SetIdentity and SetPlantHandle
 * must run before connecting, because client ids, topics and certificates come from them.
 */
using GarlaVia;
using GarlaVia.Model;
using MQTTnet;
using MQTTnet.Exceptions;
using MQTTnet.Formatter;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace PelraRio
{
    public class MqttService : IDisposable
    {
        /// <summary>
        /// Guarded by connectionsLock. Callers that await copy it with ToArray first, so the lock
        /// is never held across a connect, disconnect or publish.
        /// </summary>
        private readonly List<MqttServiceConnection> connections;

        string clientId;
        string userHandle;
        byte[] userCertificate;
        byte[] caCertificate;
        /// <summary>
        /// While true, the Start loop disconnects every connected client and connects none. Clear
        /// sets it for its own duration and then restores the earlier value.
        /// </summary>
        bool isPaused;
        /// <summary>
        /// Set by Resume. While false, the Start loop connects only the toolbox server and leaves
        /// gateway connections down.
        /// </summary>
        bool isDirectConnectionOk;

        /// <summary>
        /// Completed by Awake to cut the Start loop's wait short. A new instance is made at the top
        /// of each pass, so a wake-up that arrives while connections are being made still ends the
        /// following wait at once.
        /// </summary>
        TaskCompletionSource<object> awakeTaskCompletionSource;

        /// <summary>
        /// Non-null means a stop was requested. Start leaves its loop at the next check, clears
        /// this field and completes the task that Stop handed out.
        /// </summary>
        TaskCompletionSource<object> stoppedTaskCompletionSource;
        private readonly object connectionsLock = new object();

        public MqttService()
        {
            connections = new List<MqttServiceConnection>();
        }

        public string PlantHandle { get; private set; }

        public event EventHandler<MqttApplicationMessageReceivedEventArgs> MessageReceived;

        public event EventHandler<MqttServiceConnectionStateChangedArgs> ConnectionStateChanged;

        /// <summary>
        /// Command records filled by the Add methods and drained by CreatePayload. This list is not
        /// guarded by connectionsLock.
        /// </summary>
        readonly List<MqttCommand> commands = new List<MqttCommand>();

        /// <summary>
        /// Throws InvalidOperationException for the first missing value, checked in order: client
        /// id, user handle, user certificate, plant handle. The CA certificate is not checked here.
        /// </summary>
        private void Validate()
        {
            if (clientId == null)
            {
                throw new InvalidOperationException("Identity (client id) was not set");
            }

            if (userHandle == null)
            {
                throw new InvalidOperationException("Identity (user handle) was not set");
            }

            if (userCertificate == null)
            {
                throw new InvalidOperationException("Identity (user certificate) was not set");
            }

            if (PlantHandle == null)
            {
                throw new InvalidOperationException("Plant handle was not set");
            }
        }

        /// <summary>
        /// Only requests a stop; it does not wait for the Start loop to finish.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        public async Task Start()
        {
            // The loop condition is the stop signal. Stop does not wake the loop, so a stop is
            // noticed only after the current pass and its wait are over.
            while (stoppedTaskCompletionSource == null)
            {
                try
                {
                    awakeTaskCompletionSource = new TaskCompletionSource<object>();

                    MqttServiceConnection[] array;
                    lock (connectionsLock)
                    {
                        array = connections.ToArray();
                    }
                    foreach (var connection in array)
                    {
                        // A down connection is reconnected only when not paused, and only if it is
                        // the toolbox server or Resume allowed direct gateway connections.
                        if (!connection.MqttClient.IsConnected && !isPaused)
                        {
                            if (connection.IsToolboxServer || isDirectConnectionOk)
                            {
                                await Connect(connection);
                            }
                        }

                        // Pause only sets the flag and wakes the loop; this pass is what actually
                        // disconnects clients that are still connected.
                        if (connection.MqttClient.IsConnected && isPaused)
                        {
                            await connection.MqttClient.DisconnectAsync();
                        }
                    }

                    // Waits five seconds or until Awake completes the source, whichever comes
                    // first.
                    var task = await Task.WhenAny(Task.Delay(5000), awakeTaskCompletionSource.Task).ConfigureAwait(false);

                    if (task == awakeTaskCompletionSource.Task)
                    {
                        awakeTaskCompletionSource = new TaskCompletionSource<object>();
                    }
                }
                catch (Exception x)
                {
                    // Any failure in a pass is written to the console and the loop goes on, so one
                    // bad connection does not end the service.
                    Console.WriteLine("Unexpected exception:\n" + x);
                }
            }

            // The field is cleared before the task completes, so a later Start call runs its loop
            // again instead of returning at once.
            var stops = stoppedTaskCompletionSource;
            stoppedTaskCompletionSource = null;
            stops.SetResult(null);
        }

        /// <summary>
        /// Safe to call when Start is not running; the null and completion checks make repeated
        /// wake-ups harmless.
        /// </summary>
        private void Awake()
        {
            if (awakeTaskCompletionSource != null && !awakeTaskCompletionSource.Task.IsCompleted)
            {
                awakeTaskCompletionSource.TrySetResult(null);
            }
        }

        /// <summary>
        /// The returned task completes only when a running Start loop reaches its exit.
        /// </summary>
        public Task Stop()
        {
            stoppedTaskCompletionSource = new TaskCompletionSource<object>();
            return stoppedTaskCompletionSource.Task;
        }

        /// <summary>
        /// userPfx is base64 of the client certificate bytes. caCertificate is PEM text whose first
        /// and last lines are the BEGIN and END markers.
        /// </summary>
        public void SetIdentity(string userHandle, string userPfx, string clientId, string caCertificate)
        {
            this.clientId = clientId ?? throw new ArgumentNullException(nameof(clientId));
            this.userHandle = userHandle ?? throw new ArgumentNullException(nameof(userHandle));
            if (userPfx == null) throw new ArgumentNullException(nameof(userPfx));
            if (caCertificate == null) throw new ArgumentNullException(nameof(caCertificate));

            this.userCertificate = Convert.FromBase64String(userPfx);

            // Example: "-----BEGIN CERTIFICATE-----\nAB\nCD\n-----END CERTIFICATE-----" splits
            // into four lines. The two marker lines are skipped, leaving "ABCD" to be decoded.
            var caBase64 = string.Join("", caCertificate.Trim().Split('\n').Skip(1).SkipLast(1));
            this.caCertificate = Convert.FromBase64String(caBase64);
        }

        public void SetPlantHandle(string plantHandle)
        {
            PlantHandle = plantHandle ?? throw new ArgumentNullException(nameof(plantHandle));
        }

        /// <summary>
        /// CreateMqttServiceConnection matches any connection with a null gateway handle. So if a
        /// server connection with another address exists, it is kept with its old address and no
        /// second server connection is added.
        /// </summary>
        public void ConnectToToolboxServer(string address)
        {
            lock (connectionsLock)
            {
                if (!connections.Any(x => x.IsToolboxServer && x.Address == address))
                {
                    CreateMqttServiceConnection(address);
                }
            }
        }

        public bool HasToolboxServerConnection()
        {
            lock (connectionsLock)
            {
                return connections.Any(x => x.IsToolboxServer && x.MqttClient.IsConnected);
            }
        }

        /// <summary>
        /// Lock re-entry into CreateMqttServiceConnection is fine, because C# lock is reentrant on
        /// the same thread.
        /// </summary>
        public void ConnectToGateway(string address, string gatewayHandle)
        {
            lock (connectionsLock)
            {
                var existed = connections.SingleOrDefault(x => x.GatewayHandle == gatewayHandle);
                if (existed != null)
                {
                    App.Platform.Debug("MQTT: connection for local gateway {0} already exists", gatewayHandle);
                    // An existing address is replaced only when it is a .local name and its client
                    // is down. A live connection is never moved, and a non-.local address is never
                    // replaced.
                    if (existed.Address.EndsWith(".local", StringComparison.Ordinal) && !existed.MqttClient.IsConnected)
                    {
                        App.Platform.Debug("MQTT: replacing {1} with {2} (handle = {0})", gatewayHandle, existed.Address, address);
                        existed.Address = address;
                    }
                }
                else
                {
                    CreateMqttServiceConnection(address, gatewayHandle);
                }
            }
        }

        /// <summary>
        /// True when at least one gateway connection (not the server) is connected directly.
        /// </summary>
        public bool HasAnyLocalGatewayConnection()
        {
            lock (connectionsLock)
            {
                return connections.Count > 0 && connections.Any(x => !x.IsToolboxServer && x.MqttClient.IsConnected);
            }
        }

        /// <summary>
        /// Every gateway must be reachable, directly or as reported through the server. A list
        /// holding only the server connection also returns true.
        /// </summary>
        public bool HasAllGatewayConnections()
        {
            lock (connectionsLock)
            {
                return connections.Count > 0 && connections.All(x => x.IsToolboxServer || x.MqttClient.IsConnected || x.IsConnectedToToolboxServer);
            }
        }

        /// <summary>
        /// Needs at least one gateway connection, and every gateway must be connected directly; the
        /// server connection is ignored.
        /// </summary>
        public bool HasAllLocalGatewayConnections()
        {
            lock (connectionsLock)
            {
                return connections.Any(x => !x.IsToolboxServer) && connections.All(x => x.IsToolboxServer || x.MqttClient.IsConnected);
            }
        }

        /// <summary>
        /// True when the list is not empty and every gateway has reported a non-empty ip payload
        /// through the server.
        /// </summary>
        public bool HasAllRemoteGatewayConnections()
        {
            lock (connectionsLock)
            {
                return connections.Count > 0 && connections.All(x => x.IsToolboxServer || x.IsConnectedToToolboxServer);
            }
        }

        public bool HasLocalGatewayConnection(string gatewayHandle)
        {
            lock (connectionsLock)
            {
                var connection = connections.SingleOrDefault(x => x.GatewayHandle == gatewayHandle);
                return connection != null && connection.MqttClient.IsConnected;
            }
        }

        public bool HasRemoteGatewayConnection(string gatewayHandle)
        {
            lock (connectionsLock)
            {
                var connection = connections.SingleOrDefault(x => x.GatewayHandle == gatewayHandle);
                return connection != null && connection.IsConnectedToToolboxServer;
            }
        }

        /// <summary>
        /// Returns 0 when the gateway is unknown or has not yet published a version.
        /// </summary>
        public int GetGatewayVersion(string gatewayHandle)
        {
            lock (connectionsLock)
            {
                var connection = connections.SingleOrDefault(x => x.GatewayHandle == gatewayHandle);
                return connection != null ? connection.GatewayVersion : 0;
            }
        }

        /// <summary>
        /// Returns the existing connection for the same gateway handle, or for the server when the
        /// handle is null. Otherwise it makes a new client and adds it to the list.
        /// </summary>
        private MqttServiceConnection CreateMqttServiceConnection(string address, string gatewayHandle = null)
        {
            lock (connectionsLock)
            {
                var connection = connections.SingleOrDefault(x => x.GatewayHandle == gatewayHandle);
                if (connection == null)
                {
                    App.Platform.Debug("MQTT: creating new connection to {0} (handle = {1})", address, gatewayHandle ?? "SERVER");
                    var mqttClient = new MqttClientFactory().CreateMqttClient();

                    // The handlers capture the connection variable rather than its value. The
                    // variable is assigned below before the client can connect, so the handlers
                    // see the finished object.
                    mqttClient.ApplicationMessageReceivedAsync += args => { OnApplicationMessageReceived(connection, args); return Task.CompletedTask; };

                    mqttClient.ConnectedAsync += async args =>
                    {
                        App.Platform.Debug("MQTT: connected to {0} (handle = {1})", connection.Address, gatewayHandle ?? "SERVER");

                        // One builder is reused; each WithTopic call replaces the topic before
                        // Build, so each filter gets its own topic.
                        var tsb = new MqttTopicFilterBuilder();

                        try
                        {
                            // The server connection subscribes only to ip, version, status and
                            // upgrade-progress topics of every gateway in the plant. A gateway
                            // connection subscribes to everything under the plant.
                            if (connection.IsToolboxServer)
                            {
                                await mqttClient.SubscribeAsync(new MqttClientSubscribeOptionsBuilder()
                                    .WithTopicFilter(tsb.WithTopic($"{PlantHandle}/+/ip").Build())
                                    .WithTopicFilter(tsb.WithTopic($"{PlantHandle}/+/version").Build())
                                    .WithTopicFilter(tsb.WithTopic($"{PlantHandle}/+/status/+/+").Build())
                                    .WithTopicFilter(tsb.WithTopic($"{PlantHandle}/+/upgrade/progress").Build()).Build());
                            }
                            else
                            {
                                await mqttClient.SubscribeAsync(tsb.WithTopic($"{PlantHandle}/#").Build());
                            }

                            // Raised only after the subscription succeeds. If subscribing throws,
                            // the error is logged and no Connect event is sent.
                            ConnectionStateChanged?.Invoke(this, new MqttServiceConnectionStateChangedArgs(connection, MqttServiceConnectionStateChangedEvent.Connect));
                        }
                        catch (MqttCommunicationException)
                        {
                            App.Platform.Error(null, "MQTT: server disconnect in client Connected event from {0}", connection.Address);
                        }
                        catch (Exception e)
                        {
                            App.Platform.Error(e, "MQTT: unknown error during client Connected event from {0}", connection.Address);
                        }
                    };

                    mqttClient.DisconnectedAsync += async args =>
                    {
                        App.Platform.Debug("MQTT: disconnected from {0} (handle = {1})", connection.Address, gatewayHandle ?? "SERVER");
                        ConnectionStateChanged?.Invoke(this, new MqttServiceConnectionStateChangedArgs(connection, MqttServiceConnectionStateChangedEvent.Disconnect));
                    };

                    // IsToolboxServer is derived from the null gateway handle given here.
                    connection = new MqttServiceConnection
                    {
                        GatewayHandle = gatewayHandle,
                        Address = address,
                        MqttClient = mqttClient
                    };

                    connections.Add(connection);
                }
                else
                {
                    App.Platform.Debug("MQTT: connection to {0} (handle = {1}) aready exists: connected = {2}", address, gatewayHandle ?? "SERVER", connection.MqttClient.IsConnected);
                }

                return connection;
            }
        }

        private void OnApplicationMessageReceived(MqttServiceConnection connection, MqttApplicationMessageReceivedEventArgs args)
        {
            var topic = args.ApplicationMessage.Topic;

            if (!string.IsNullOrEmpty(topic))
            {
                // Topics have the form plant/gateway/..., so the second segment is the gateway
                // handle. Messages for gateways not in the list are dropped without raising
                // MessageReceived.
                var gatewayHandle = topic.Split('/')[1];

                MqttServiceConnection gatewayConnection;

                lock (connectionsLock)
                {
                    gatewayConnection = connections.SingleOrDefault(x => x.GatewayHandle == gatewayHandle);
                    if (gatewayConnection == null)
                    {
                        return;
                    }
                }

                // Any topic whose text ends in "ip" is handled here. A non-empty payload is the
                // gateway's address as UTF-8 and marks it as reachable through the server. An
                // empty payload clears that mark.
                if (topic.EndsWith("ip", StringComparison.Ordinal))
                {
                    if (args.ApplicationMessage.Payload.Length > 0)
                    {
                        lock (connectionsLock)
                        {
                            gatewayConnection.Address = Encoding.UTF8.GetString(args.ApplicationMessage.Payload);
                            gatewayConnection.IsConnectedToToolboxServer = true;
                        }
                    }
                    else
                    {
                        lock (connectionsLock)
                        {
                            gatewayConnection.IsConnectedToToolboxServer = false;
                        }
                    }

                    // ip messages stop here and are never passed to MessageReceived.
                    ConnectionStateChanged?.Invoke(this, new MqttServiceConnectionStateChangedArgs(gatewayConnection, MqttServiceConnectionStateChangedEvent.Gateway));
                    return;
                }
                else if (topic.EndsWith("version", StringComparison.Ordinal) && topic.Split('/').Length == 3 && args.ApplicationMessage.Payload.Length > 0)
                {
                    lock (connectionsLock)
                    {
                        // Only the first payload byte is kept, so versions range from 0 to 255.
                        // For a payload of 07 01, the version is 7.
                        gatewayConnection.GatewayVersion = args.ApplicationMessage.Payload.FirstSpan[0];
                    }
                }
            }

            // Reached for every other topic, and for an empty topic with no gateway lookup at all.
            MessageReceived?.Invoke(this, args);
        }

        /// <summary>
        /// Builds TLS options that present the client certificate together with the CA certificate,
        /// and checks the server with ValidateServerCertificate.
        /// </summary>
        private async Task<bool> Connect(MqttServiceConnection connection)
        {
            var clientCert = new X509Certificate2(userCertificate);

            var tls = new MqttClientTlsOptionsBuilder()
                .UseTls(true)
                .WithCertificateValidationHandler(args => ValidateServerCertificate(args.Certificate, args.SslPolicyErrors))
                .WithClientCertificates(new[] { clientCert, new X509Certificate2(caCertificate) })
                .Build();

            MqttClientOptions options = new MqttClientOptionsBuilder()
              .WithProtocolVersion(MqttProtocolVersion.V311)
              .WithClientId(connection.IsToolboxServer ? $"{PlantHandle}/{userHandle}/{clientId}" : userHandle)
              .WithTcpServer(connection.Address, 8883)
              .WithTlsOptions(tls)
              .WithCleanSession(true)
              .Build();

            try
            {
                // Resolving the name first means a name with no addresses skips the connect. A
                // resolution failure throws and lands in the general catch, which returns false.
                var hostAddresses = Dns.GetHostAddresses(connection.Address);
                if (hostAddresses != null && hostAddresses.Length > 0)
                {
                    await connection.MqttClient.ConnectAsync(options);
                }
            }
            catch (MqttCommunicationException x)
            {
                if (x.InnerException is SocketException)
                {
                    App.Platform.Error(null, "MQTT: no route to host {0}", connection.Address);
                }

                App.Platform.Error(null, "MQTT: error during client connect to {0}", connection.Address);
            }
            catch (Exception x)
            {
                App.Platform.Error(x, "MQTT: unknown error during client connect to {0}", connection.Address);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts a certificate with no policy errors. Otherwise the certificate must chain up to
        /// the configured CA.
        /// </summary>
        private bool ValidateServerCertificate(X509Certificate certificate, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            if (certificate == null || caCertificate == null || (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
            {
                return false;
            }

            try
            {
                var ca = new X509Certificate2(caCertificate);
                var chain = new X509Chain();
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                // AllowUnknownCertificateAuthority lets the chain end at a root that is not in the
                // system store. The thumbprint comparison below is what ties that root to the
                // configured CA.
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                chain.ChainPolicy.ExtraStore.Add(ca);

                if (!chain.Build(new X509Certificate2(certificate)) || chain.ChainElements.Count == 0)
                {
                    return false;
                }

                var root = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
                // The last chain element is the root. Thumbprints are hex strings, so letter case
                // is ignored.
                return string.Equals(root.Thumbprint, ca.Thumbprint, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception x)
            {
                App.Platform.Error(x, "MQTT: error during server certificate validation");
                return false;
            }
        }

        /// <summary>
        /// Pausing during the loop keeps the Start loop from connecting while the list is emptied.
        /// Disconnect errors are ignored so that every client is still disposed.
        /// </summary>
        public async Task Clear()
        {
            var oldPaused = isPaused;
            isPaused = true;
            
            IEnumerable<MqttServiceConnection> oldConnections;
            lock (connectionsLock)
            {
                oldConnections = connections.ToArray();
                connections.Clear();
            }

            foreach (var connection in oldConnections)
            {
                // The gateway's reachable-through-server mark is reset before disconnecting.
                connection.IsConnectedToToolboxServer = false;

                try
                {
                    await connection.MqttClient.DisconnectAsync();
                }
                catch
                {
                }

                connection.MqttClient.Dispose();
            }
            isPaused = oldPaused;
        }

        /// <summary>
        /// Takes effect when the woken Start loop runs its next pass.
        /// </summary>
        public Task Pause()
        {
            isPaused = true;
            Awake();
            return Task.CompletedTask;
        }

        /// <summary>
        /// isDirectConnectionOk decides whether the Start loop may connect gateway connections, not
        /// just the server.
        /// </summary>
        public Task Resume(bool isDirectConnectionOk)
        {
            isPaused = false;
            this.isDirectConnectionOk = isDirectConnectionOk;

            Awake();
            return Task.CompletedTask;
        }

        /// <summary>
        /// A direct connection takes precedence over reachability through the server. A device
        /// without a gateway handle returns None.
        /// </summary>
        public MqttGatewayConnection HasGatewayConnection(Device device)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));

            if (device.GatewayHandle != null)
            {
                if (HasLocalGatewayConnection(device.GatewayHandle))
                {
                    return MqttGatewayConnection.Local;
                }
                else if (HasRemoteGatewayConnection(device.GatewayHandle))
                {
                    return MqttGatewayConnection.Remote;
                }
            }

            return MqttGatewayConnection.None;
        }

        /// <summary>
        /// The answer depends only on the state of all gateways, not on the button: Local when all
        /// gateways are directly connected, Remote when each is reachable one way or the other.
        /// </summary>
        public MqttGatewayConnection HasGatewayConnection(VirtualButton virtualButton)
        {
            if (virtualButton == null) throw new ArgumentNullException(nameof(virtualButton));

            if (HasAllGatewayConnections())
            {
                if (HasAllLocalGatewayConnections())
                {
                    return MqttGatewayConnection.Local;
                }
                else
                {
                    return MqttGatewayConnection.Remote;
                }
            }

            return MqttGatewayConnection.None;
        }

        /// <summary>
        /// The handle string is parsed as a Guid and written as its 16 bytes in Guid.ToByteArray
        /// order. With two data bytes, the record is 1 + 16 + 2 = 19 bytes.
        /// </summary>
        public void AddCommand(Device device, byte[] data)
        {
            commands.Add(new MqttCommand
            {
                Command = (byte)CmdTag.CmdDeviceValue,
                DeviceHandle = new Guid(device.Handle).ToByteArray(),
                Data = data
            });

            App.Platform.Debug("MQTT: added device command");
        }

        public void AddCommand(VirtualButton virtualButton, byte[] data)
        {
            commands.Add(new MqttCommand
            {
                Command = (byte)CmdTag.CmdScenarioValue,
                DeviceHandle = new Guid(virtualButton.Handle).ToByteArray(),
                Data = data
            });

            App.Platform.Debug("MQTT: added scenario command");
        }

        /// <summary>
        /// Writes ms as four big-endian bytes. Example: 1000 gives 0, 0, 3, 232 (1000 / 256 = 3,
        /// 1000 % 256 = 232). The casts keep only the low byte of each quotient.
        /// </summary>
        public void AddSleep(int ms)
        {
            commands.Add(new MqttCommand
            {
                Command = (byte)CmdTag.CmdSleep,
                Data = new[] { (byte)(ms / 16777216), (byte)(ms / 65536), (byte)(ms / 256), (byte)(ms % 256) }
            });

            App.Platform.Debug("MQTT: added sleep");
        }

        public void AddOnOffActivityMask(Device device, int channel)
        {
            // (1 << 4) | 1 = 17, placed at index 6 of the 11 data bytes. The record has no handle,
            // so it takes 12 bytes.
            var mask = (1 /* onoff */ << 4) | 1;
            var data = new byte[] { 0, 0, 0, 0, 0, 0, (byte)mask, 0, 0, 0, 0 };

            commands.Add(new MqttCommand { Command = (byte)CmdTag.CmdActivityMask, Data = data });

            App.Platform.Debug("MQTT: added activity mask");
        }

        public void AddBrightnessActivityMask(Device device)
        {
            // Same 11-byte layout as the on/off mask, with 255 at index 4.
            var data = new byte[] { 0, 0, 0, 0, 255, 0, 0, 0, 0, 0, 0 };

            commands.Add(new MqttCommand { Command = (byte)CmdTag.CmdActivityMask, Data = data });

            App.Platform.Debug("MQTT: added activity mask");
        }

        /// <summary>
        /// Sends a text payload at QoS 1 only through the server connection, to
        /// plant/gateway/topic. Not-connected errors during publish are swallowed without logging.
        /// </summary>
        public async Task SendToToolboxServer(string gatewayHandle, string topic, string payload)
        {
            IMqttClient client;
            lock (connectionsLock)
            {
                client = connections.SingleOrDefault(x => x.IsToolboxServer)?.MqttClient;
            }

            if (client == null || !client.IsConnected)
            {
                App.Platform.Error(null, "MQTT: trying to send command without any valid client");
                return;
            }

            var message = new MqttApplicationMessageBuilder()
                .WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce)
                .WithTopic($"{PlantHandle}/{gatewayHandle}/{topic}")
                .WithPayload(payload)
                .Build();

            try
            {
                await client.PublishAsync(message);
                App.Platform.Debug("MQTT: sent command to toolbox server");
            }
            catch (MqttClientNotConnectedException)
            {
            }
            catch (Exception x)
            {
                App.Platform.Error(x, "MQTT: error during publish");
            }
        }

        public async Task SendCommands(bool preferLocalGateway, string gatewayHandle)
        {
            // The queue is drained before any client is chosen, so the commands are discarded if
            // no client is found.
            var payload = CreatePayload();

            IMqttClient client = null;

            if (preferLocalGateway)
            {
                lock (connectionsLock)
                {
                    client = connections.SingleOrDefault(x => x.GatewayHandle == gatewayHandle)?.MqttClient;
                }
            }

            // Falls back to the server connection when the gateway client is not wanted, unknown
            // or down.
            if (client == null || !client.IsConnected)
            {
                lock (connectionsLock)
                {
                    client = connections.SingleOrDefault(x => x.IsToolboxServer)?.MqttClient;
                }
            }

            if (client == null || !client.IsConnected)
            {
                App.Platform.Error(null, "MQTT: trying to send command without any valid client");
                return;
            }

            var message = new MqttApplicationMessageBuilder()
                .WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce)
                .WithTopic($"{PlantHandle}/{gatewayHandle}/commands")
                .WithPayload(payload)
                .Build();

            await SendMessage(client, message);
        }

        /// <summary>
        /// Sends the same payload to the commands topic of every gateway connection, choosing
        /// direct or server delivery per gateway. With no gateway connections, the drained commands
        /// are sent nowhere.
        /// </summary>
        public async Task SendCommands(bool preferLocalGateway)
        {
            var payload = CreatePayload();

            var messageBuilder = new MqttApplicationMessageBuilder()
                .WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce)
                .WithPayload(payload);

            MqttServiceConnection serverConnection;
            MqttServiceConnection[] gatewayConnections;
            lock (connectionsLock)
            {
                serverConnection = connections.SingleOrDefault(x => x.IsToolboxServer);
                gatewayConnections = connections.Where(x => !x.IsToolboxServer).ToArray();
            }

            foreach (var connection in gatewayConnections)
            {
                // The shared builder's topic is replaced on each iteration. Every message carries
                // the same payload bytes.
                var message = messageBuilder
                    .WithTopic($"{PlantHandle}/{connection.GatewayHandle}/commands")
                    .Build();

                if (preferLocalGateway && connection.MqttClient.IsConnected)
                {
                    await SendMessage(connection.MqttClient, message);
                }
                else if (serverConnection != null && serverConnection.MqttClient.IsConnected)
                {
                    await SendMessage(serverConnection.MqttClient, message);
                }
                else
                {
                    App.Platform.Error(null, "MQTT: trying to send command without any valid client");
                }
            }
        }

        /// <summary>
        /// The size is the sum of 1 + handle length + data length over all records. Example: a
        /// device command with 2 data bytes plus a sleep gives 19 + 5 = 24 bytes. Records are
        /// written in the order they were queued.
        /// </summary>
        private byte[] CreatePayload()
        {
            var offset = 0;

            var payload = new byte[commands.Select(x => (x.Data?.Length ?? 0) + (x.DeviceHandle?.Length ?? 0) + 1).Sum()];

            foreach (var command in commands)
            {
                payload[offset++] = command.Command;

                if (command.DeviceHandle != null)
                {
                    Array.Copy(command.DeviceHandle, 0, payload, offset, command.DeviceHandle.Length);
                    offset += command.DeviceHandle.Length;
                }

                if (command.Data != null)
                {
                    Array.Copy(command.Data, 0, payload, offset, command.Data.Length);
                    offset += command.Data.Length;
                }
            }

            // Draining here means every build consumes the queue, even if the payload is never
            // sent.
            commands.Clear();
            return payload;
        }

        /// <summary>
        /// Publish failures are logged and the message is dropped with no retry. The log line shows
        /// the payload as space-separated hex.
        /// </summary>
        private async Task SendMessage(IMqttClient client, MqttApplicationMessage message)
        {
            try
            {
                await client.PublishAsync(message);
                App.Platform.Debug("MQTT: sent message to broker: {0} {1}", message.Topic, BitUtils.EncodeHexString(message.Payload.ToArray(), " "));
            }
            catch (MqttClientNotConnectedException)
            {
                App.Platform.Debug("MQTT: connection was closed before publish; message lost");
            }
            catch (Exception x)
            {
                App.Platform.Error(x, "MQTT: error during publish; message lost");
            }
        }

        /// <summary>
        /// One payload record: a CmdTag byte, an optional 16-byte handle, then optional data.
        /// </summary>
        class MqttCommand
        {
            public byte Command { get; set; }
            public byte[] DeviceHandle { get; set; }
            public byte[] Data { get; set; }
        }
    }

    /// <summary>
    /// Shared between MqttService and event handlers. MqttService changes Address,
    /// IsConnectedToToolboxServer and GatewayVersion under its connectionsLock.
    /// </summary>
    public class MqttServiceConnection
    {
        public string GatewayHandle { get; set; }

        /// <summary>
        /// Version of gateway software that published to MQTT.
        /// </summary>
        public int GatewayVersion { get; set; }

        public string Address { get; set; }

        public IMqttClient MqttClient { get; set; }

        /// <summary>
        /// Set from the ip topic relayed by the server: true for a non-empty payload, false for an
        /// empty one, and reset by Clear.
        /// </summary>
        public bool IsConnectedToToolboxServer { get; set; }

        /// <summary>
        /// A null gateway handle is what marks the toolbox server connection.
        /// </summary>
        public bool IsToolboxServer => GatewayHandle == null;
    }

    // Record tags of the commands payload.
    public enum CmdTag : byte
    {
        CmdDeviceValue = 1,
        CmdScenarioValue = 2,
        /// <summary>
        /// The sleep record has no handle, only four big-endian millisecond bytes.
        /// </summary>
        CmdSleep = 3,
        CmdActivityMask = 4
    }

    /// <summary>
    /// Carries Connect after a successful subscription, Disconnect when a client drops, and Gateway
    /// after an ip message from the server.
    /// </summary>
    public class MqttServiceConnectionStateChangedArgs : EventArgs
    {
        public MqttServiceConnectionStateChangedArgs(MqttServiceConnection connection, MqttServiceConnectionStateChangedEvent evt)
        {
            Connection = connection;
            Event = evt;
        }

        public MqttServiceConnection Connection { get; }

        public MqttServiceConnectionStateChangedEvent Event { get; }

    }
}
