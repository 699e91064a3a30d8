// Stands in for the YESLY cloud's HTTP API: the endpoints ApiService calls, answering in its {"result","resultCode","data"} envelope.
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cloud;

static partial class Api
{
    public static void Map(WebApplication app, State s)
    {
        MapFirmware(app, s);
        void Post(string path, Func<JObject, HttpContext, object> handler) => app.MapPost(path, c => Reply(c, s, handler));

        MapGateways(app, s);

        object SignedIn(User u) => Ok(new { id = u.Id, handle = u.Handle, email = u.Email, givenName = u.GivenName, lastName = u.LastName, mobileToken = s.NewToken(u) });

        Post("/_api/v1/auth/mobile/register", (r, c) =>
        {
            var email = (string)r["email"] ?? (string)r["username"];
            var password = (string)r["password"];
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
                return Error("INVALID-REQUEST");
            if (s.FindUser(email) != null)
                return Error("USER-ALREADY-EXISTS");
            return SignedIn(s.AddUser(email, (string)r["givenName"], (string)r["lastName"], password));
        });

        Post("/_api/v1/auth/mobile/signin", (r, c) =>
        {
            var user = s.FindUser((string)r["username"]);
            return State.Verify(user, (string)r["password"]) ? SignedIn(user) : Error("UNAUTHORIZED");
        });

        // The sign-in stand-ins hand out identity tokens "google:<email>:<name>" and "facebook:<email>:<name>".
        foreach (var provider in new[] { "google", "facebook" })
            Post("/_api/v1/auth/" + provider, (r, c) =>
            {
                var token = ((string)r["identityToken"] ?? "").Split(':', 3);
                if (token.Length < 3 || token[0] != provider || !token[1].Contains('@'))
                    return Error("UNAUTHORIZED");
                var names = token[2].Split(' ', 2);
                return SignedIn(s.FindUser(token[1]) ?? s.AddUser(token[1], names[0], names.ElementAtOrDefault(1), null));
            });

        Post("/_api/v1/auth/password/send-update-email", (r, c) =>
        {
            var username = (string)r["username"];
            s.ResetRequests.Add(new JObject { ["username"] = username, ["language"] = r["language"], ["known"] = s.FindUser(username) != null, ["at"] = DateTime.UtcNow });
            Console.WriteLine($"[cloud] password reset requested for {username}");
            return Ok(null);
        });

        Post("/_api/v1.2/clients/register", (r, c) =>
        {
            var user = s.FindByToken(c.Request.Query["token"]);
            if (user == null)
                return Error("UNAUTHORIZED");
            var pfx = s.Issue($"CN={user.Handle}, O=YESLY").Export(X509ContentType.Pkcs12);
            return Ok(new { caCertificate = s.Ca.ExportCertificatePem() + "\n", userId = user.Handle, userPfx = Convert.ToBase64String(pfx) });
        });

        app.MapGet("/_api/v1/version_management", c => Reply(c, s, (r, c) =>
        {
            int.TryParse(c.Request.Query["build"], out var build);
            return Ok(s.Versions.Where(v => Plant.Same((string)v["application"], c.Request.Query["app"]) && (int)v["build"] > build
                && ((DateTime?)v["validFrom"] ?? DateTime.MinValue) <= DateTime.UtcNow).ToList());
        }));

        Post("/_api/v1.2/plants/check", (r, c) =>
        {
            var user = s.FindByToken(c.Request.Query["token"]);
            if (user == null)
                return Error("UNAUTHORIZED");
            return Ok(new { plants = s.Plants.Where(p => p.Status != "DELETED" && p.Member(user) != null).Select(p => View(p, p.Member(user))).ToList() });
        });

        Post("/_api/v1.2/plants/update", (r, c) =>
        {
            var user = s.FindByToken(c.Request.Query["token"]);
            if (user == null)
                return Error("UNAUTHORIZED");
            var plant = s.Plants.FirstOrDefault(p => p.Handle == (string)r["handle"]);
            var member = plant?.Member(user);
            if (member == null)
                return Error("NOT-FOUND");
            if (plant.Status == "DELETED")
                return Ok(new { plant = View(plant, member) });
            var canEdit = Rights(member).edit;
            if ((string)r["status"] == "DELETED")
            {
                // An owner or technician deletes the plant for everyone; any other user only leaves it.
                if (canEdit)
                    plant.Status = "DELETED";
                else
                    plant.Users.Remove(member);
                plant.Version++;
                Console.WriteLine($"[cloud] plant {plant.Handle} deleted for {(canEdit ? "everyone" : user.Email)}");
                return Ok(new { plant = View(plant, member, "DELETED") });
            }

            // A request made from an older version than the stored one is discarded: the reply brings the stored plant back.
            if ((int?)r["version"] >= plant.Version)
            {
                if (canEdit && r["name"]?.Type == JTokenType.String)
                    plant.Name = (string)r["name"];
                if (canEdit && r["data"]?.Type == JTokenType.String)
                    plant.Data = Parse((string)r["data"]);
                if (r["homeSettings"]?.Type == JTokenType.String)
                {
                    member.HomeSettings = Parse((string)r["homeSettings"]);
                    member.HomeSettingsVersion++;
                    member.SyncHomeSettings = (bool?)r["syncHomeSettings"] ?? false;
                }
                member.ShowInHome = (bool?)r["showInHome"] ?? member.ShowInHome;
                plant.Version++;
                plant.LastSave = DateTime.UtcNow;
            }
            return Ok(new { plant = View(plant, member) });
        });

        MapSharing(app, s);
    }

    /// <summary>A member's rights: owners do everything; technicians within their access policy edit, manage gateways and play; users within it play.</summary>
    static (bool valid, bool edit, bool owner) Rights(Member m)
    {
        var now = DateTime.UtcNow;
        var owner = m.Role == "OWNER";
        var valid = owner || m.AccessPolicy is null or "forever" || m.AccessFrom <= now && now <= m.AccessTo;
        return (valid, owner || valid && m.Role == "TECH", owner);
    }

    /// <summary>The plant as one of its users sees it (ApiPlant).</summary>
    static object View(Plant p, Member m, string status = null)
    {
        m.ClientKeyIndex ??= State.FreeIndex(p);
        var (valid, edit, owner) = Rights(m);
        var available = valid && m.ClientKeyIndex != null;
        return new
        {
            handle = p.Handle, version = p.Version, name = p.Name, data = available ? p.Data : null, status = status ?? p.Status,
            homeSettings = available ? (m.HomeSettings ?? p.HomeSettings)?.ToString(Formatting.None) : null, homeSettingsVersion = m.HomeSettingsVersion, syncHomeSettings = m.SyncHomeSettings,
            showInHome = m.ShowInHome, role = m.Role, accessPolicy = m.AccessPolicy, accessFrom = m.AccessFrom, accessTo = m.AccessTo,
            hasOwner = p.Users.Any(x => x.Role == "OWNER"), lastSave = p.LastSave,
            userCanEdit = edit, userCanManageGateways = edit, userCanManageTechs = owner, userCanShare = owner, userCanPlayBle = valid,
            clientKeyIndex = m.ClientKeyIndex, clientStatus = available ? "ACTIVE" : "UNAVAILABLE",
        };
    }

    static object Ok(object data) => new { result = "OK", data };

    static object Error(string code) => new { result = "ERROR", resultCode = code };

    static JToken Parse(string json) => JToken.ReadFrom(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });

    static async Task Reply(HttpContext c, State s, Func<JObject, HttpContext, object> handler)
    {
        var body = await new StreamReader(c.Request.Body).ReadToEndAsync();
        var request = string.IsNullOrWhiteSpace(body) ? new JObject() : (JObject)Parse(body);
        await Task.Delay(s.Latency.GetValueOrDefault(c.Request.Path.Value));
        string reply;
        lock (s)
        {
            reply = JsonConvert.SerializeObject(handler(request, c), State.Json);
            s.Save();
        }
        c.Response.ContentType = "application/json";
        await c.Response.WriteAsync(reply);
    }
}
