// Stands in for the YESLY cloud's gateway side: gateway registration with certificates from its CA, gateway info, and its MQTT broker (TLS on 127.0.0.1:8883, client certificates from the CA).
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MQTTnet;
using MQTTnet.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cloud;

public class Gateway
{
    public string Handle = Guid.NewGuid().ToString(), PlantHandle, Address;
    public int Flags, ClientKeyIndex;

    /// <summary>The gateway's name on the network and in its certificate: its handle's GUID bytes in base64url.</summary>
    [JsonIgnore] public string Id => Convert.ToBase64String(Guid.Parse(Handle).ToByteArray()).Replace('+', '-').Replace('/', '_').TrimEnd('=');
}

public partial class State
{
    public List<Gateway> Gateways = new();
    [JsonIgnore] public MqttServer Broker;
}

static partial class Api
{
    /// <summary>The broker's address handed to apps (GatewayData), from the setting YESLY_MQTT_BASE; the broker listens on it when it is a loopback address (127.x.y.z).</summary>
    static string MqttAddress => Environment.GetEnvironmentVariable("YESLY_MQTT_BASE") ?? "127.0.0.1";

    static void MapGateways(WebApplication app, State s)
    {
        app.MapPost("/_api/v1.2/gateways/register", c => Reply(c, s, (r, c) =>
        {
            var user = s.FindByToken(c.Request.Query["token"]);
            if (user == null)
                return Error("UNAUTHORIZED");
            var plant = s.Plants.FirstOrDefault(p => p.Handle == (string)r["plantHandle"] && p.Status != "DELETED");
            var member = plant?.Member(user);
            if (member == null || !Rights(member).edit)
                return Error("UNAUTHORIZED");
            var address = (string)r["gatewayAddress"];
            var gw = s.Gateways.FirstOrDefault(g => g.PlantHandle == plant.Handle && Plant.Same(g.Address, address));
            var used = plant.Users.Select(m => m.ClientKeyIndex).Concat(s.Gateways.Where(g => g.PlantHandle == plant.Handle && g != gw).Select(g => (int?)g.ClientKeyIndex)).ToHashSet();
            var index = (plant.Data?["keys"] ?? new JArray()).Where(k => (string)k["Type"] == "AES128/SLAVE").Select(k => (int?)k["Index"]).Distinct().OrderBy(i => i).FirstOrDefault(i => !used.Contains(i));
            if (index == null)
                return Error("TOO-MANY-CLIENTS");
            if (gw == null)
                s.Gateways.Add(gw = new Gateway { PlantHandle = plant.Handle, Address = address });
            gw.Flags = (int?)r["flags"] ?? 0;
            gw.ClientKeyIndex = index.Value;
            // A gateway gets a small P-256 key and certificate: the app writes them to it over BLE, 20 bytes at a time.
            var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var cert = new CertificateRequest($"CN={gw.Id}, O=YESLY", key, HashAlgorithmName.SHA256).Create(s.Ca.SubjectName,
                X509SignatureGenerator.CreateForRSA(s.Ca.GetRSAPrivateKey(), RSASignaturePadding.Pkcs1), DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10), BitConverter.GetBytes(DateTime.UtcNow.Ticks).Reverse().ToArray());
            StartBroker(app, s);
            Console.WriteLine($"[cloud] gateway {gw.Handle} ({address}) registered in plant {plant.Handle}, client key index {index}");
            return Ok(new
            {
                caCertificate = s.Ca.ExportCertificatePem(), serverCertificate = s.Broker == null ? null : BrokerCertificate.ExportCertificatePem(), gatewayId = gw.Id, gatewayHandle = gw.Handle,
                gatewayCrt = cert.ExportCertificatePem(), gatewayKey = key.ExportPkcs8PrivateKeyPem(), clientKeyIndex = index
            });
        }));

        app.MapGet("/_api/v1.2/gateways/{handle}", (HttpContext c, string handle) => Reply(c, s, (r, c) =>
        {
            var user = s.FindByToken(c.Request.Query["token"]);
            var gw = s.Gateways.FirstOrDefault(g => g.Handle == handle);
            if (user == null || gw == null || s.Plants.FirstOrDefault(p => p.Handle == gw.PlantHandle)?.Member(user) == null)
                return Error(user == null ? "UNAUTHORIZED" : "NOT-FOUND");
            return Ok(new { mqttEndpointAddress = MqttAddress });
        }));

        // After each plant update the gateways of the plant get their devices again.
        app.Use(async (c, next) =>
        {
            await next();
            if (c.Request.Path == "/_api/v1.2/plants/update")
                lock (s)
                    foreach (var gw in s.Gateways.ToArray())
                        PublishDevices(s, gw);
        });
        if (s.Gateways.Count > 0)
            StartBroker(app, s);
    }

    static X509Certificate2 BrokerCertificate;

    /// <summary>Starts the broker once a gateway exists (its port is fixed, so clouds without gateways leave it free).</summary>
    static void StartBroker(WebApplication app, State s)
    {
        if (s.Broker != null)
            return;
        BrokerCertificate = s.Issue("CN=127.0.0.1, O=YESLY");
        var options = new MqttServerOptionsBuilder().WithoutDefaultEndpoint().WithEncryptedEndpoint()
            .WithEncryptedEndpointBoundIPAddress(IPAddress.TryParse(MqttAddress, out var ip) ? ip : IPAddress.Loopback).WithEncryptedEndpointBoundIPV6Address(IPAddress.None).WithEncryptedEndpointPort(8883)
            .WithEncryptionCertificate(BrokerCertificate).WithClientCertificate(ClientCertificateValid(s)).Build();
        var broker = new MqttServerFactory().CreateMqttServer(options);
        broker.ClientConnectedAsync += e =>
        {
            Console.WriteLine($"[cloud] MQTT client {e.ClientId} connected");
            lock (s)
                foreach (var gw in s.Gateways.Where(g => e.ClientId == g.Id))
                    PublishDevices(s, gw);
            return Task.CompletedTask;
        };
        try
        {
            broker.StartAsync().GetAwaiter().GetResult();
            s.Broker = broker;
            app.Lifetime.ApplicationStopping.Register(() => broker.StopAsync().GetAwaiter().GetResult());
        }
        catch (Exception e)
        {
            Console.WriteLine($"[cloud] MQTT broker not started on {MqttAddress}:8883: {e.Message}");
        }
    }

    /// <summary>Accepts a client only with a certificate the CA issued.</summary>
    static RemoteCertificateValidationCallback ClientCertificateValid(State s) => (sender, certificate, chain, errors) =>
    {
        if (certificate == null)
            return false;
        using var check = new X509Chain();
        check.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        check.ChainPolicy.CustomTrustStore.Add(s.Ca);
        check.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        return check.Build(new X509Certificate2(certificate));
    };

    /// <summary>What a gateway must know to act for the plant (retained on {plant}/{gateway}/devices): its devices with their keys at its client key index, and the scenario keys.</summary>
    static void PublishDevices(State s, Gateway gw)
    {
        var plant = s.Plants.FirstOrDefault(p => p.Handle == gw.PlantHandle);
        if (s.Broker == null || plant?.Data == null)
            return;
        var keys = (plant.Data["keys"] ?? new JArray()).Where(k => (string)k["Type"] == "AES128/SCENARIO" || (string)k["Type"] == "AES128/SLAVE" && (int?)k["Index"] == gw.ClientKeyIndex);
        var payload = new JObject
        {
            ["devices"] = new JArray((plant.Data["devices"] ?? new JArray()).Where(d => (string)d["GatewayHandle"] == gw.Handle).Select(d => new JObject { ["Handle"] = d["Handle"], ["Address"] = d["Address"], ["Tag"] = d["Tag"] })),
            ["keys"] = new JArray(keys),
        };
        s.Broker.InjectApplicationMessage(new InjectedMqttApplicationMessage(new MqttApplicationMessageBuilder()
            .WithTopic($"{plant.Handle}/{gw.Handle}/devices").WithPayload(payload.ToString(Formatting.None)).WithRetainFlag().Build())).GetAwaiter().GetResult();
    }
}
