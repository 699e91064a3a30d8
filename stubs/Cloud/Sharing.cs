// Stands in for the YESLY cloud's sharing API: plant shares with their PIN check, and plant users with their access policies.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Cloud;

public class Share
{
    public string Handle = Guid.NewGuid().ToString(), PlantHandle, SenderEmail, RecipientEmail, RecipientGivenName, RecipientLastName, PinSalt, PinHash, AccessData, Status = "PENDING";
    public bool HasPin;
    public DateTime SharedOn = DateTime.UtcNow;
    public DateTime? AcceptedOn, RejectedOn;
}

public partial class State
{
    public List<Share> Shares = new();

    /// <summary>Whether the PIN opens the share: pinHash is the plant data the app encrypted as ApiService.EncodeData does (PBKDF1-SHA1, 20 rounds, AES-128-CBC, zero IV, PKCS7).</summary>
    public static bool Opens(Share share, string pin)
    {
        var key = Encoding.Latin1.GetBytes(pin).Concat(Convert.FromBase64String(share.PinSalt)).ToArray();
        for (var i = 0; i < 20; i++)
            key = SHA1.HashData(key);
        try
        {
            using var aes = Aes.Create();
            aes.Key = key[..16];
            var text = new UTF8Encoding(false, true).GetString(aes.DecryptCbc(Convert.FromBase64String(share.PinHash), new byte[16]));
            return JToken.Parse(text) is JObject;
        }
        catch (Exception e) when (e is CryptographicException or ArgumentException or Newtonsoft.Json.JsonException)
        {
            return false;
        }
    }
}

static partial class Api
{
    static void MapSharing(WebApplication app, State s)
    {
        // Every call here needs a signed-in user; a plant in the path must be one of theirs.
        void Map(string method, string path, Func<JObject, HttpContext, User, object> handler) => app.MapMethods(path, new[] { method }, c => Reply(c, s, (r, c) =>
        {
            var user = s.FindByToken(c.Request.Query["token"]);
            return user == null ? Error("UNAUTHORIZED") : handler(r, c, user);
        }));

        Member MemberOf(HttpContext c, User u, out Plant plant)
        {
            plant = s.Plants.FirstOrDefault(p => p.Handle == (string)c.Request.RouteValues["plant"] && p.Status != "DELETED");
            return plant?.Member(u);
        }

        object ShareView(Share x)
        {
            var sender = s.FindUser(x.SenderEmail);
            var plant = s.Plants.FirstOrDefault(p => p.Handle == x.PlantHandle);
            return new
            {
                handle = x.Handle, plantHandle = x.PlantHandle, plantName = plant?.Name, hasPin = x.HasPin,
                senderFullName = $"{sender?.GivenName} {sender?.LastName}".Trim(), senderEmail = x.SenderEmail, senderRole = plant?.Users.FirstOrDefault(m => Plant.Same(m.Email, x.SenderEmail))?.Role,
                recipientGivenName = x.RecipientGivenName, recipientLastName = x.RecipientLastName, recipientEmail = x.RecipientEmail, recipientRole = "USER",
                sharedOn = x.SharedOn, acceptedOn = x.AcceptedOn, rejectedOn = x.RejectedOn, status = x.Status,
            };
        }

        object UserView(Member m)
        {
            var u = s.FindUser(m.Email);
            return new { handle = u.Handle, firstName = u.GivenName, lastName = u.LastName, email = u.Email, role = m.Role, accessPolicy = m.AccessPolicy, accessFrom = m.AccessFrom, accessTo = m.AccessTo, status = "ACTIVE" };
        }

        Map("POST", "/_api/v1.2/plants/share", (r, c, user) =>
        {
            var plant = s.Plants.FirstOrDefault(p => p.Handle == (string)r["plantHandle"] && p.Status != "DELETED");
            var member = plant?.Member(user);
            if (member == null)
                return Error("NOT-FOUND");
            var email = ((string)r["recipientEmail"])?.Trim();
            if (!Rights(member).owner)
                return Error("FORBIDDEN");
            if (email == null || !System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$") || Plant.Same(email, user.Email) || r["pinHash"]?.Type != JTokenType.String || r["pinSalt"]?.Type != JTokenType.String)
                return Error("INVALID-REQUEST");
            var share = new Share
            {
                PlantHandle = plant.Handle, SenderEmail = user.Email, RecipientEmail = email, RecipientGivenName = (string)r["recipientGivenName"], RecipientLastName = (string)r["recipientLastName"],
                HasPin = (bool?)r["hasPin"] ?? false, PinSalt = (string)r["pinSalt"], PinHash = (string)r["pinHash"], AccessData = (string)r["accessData"],
            };
            s.Shares.Add(share);
            Console.WriteLine($"[cloud] plant {plant.Handle} shared by {user.Email} with {email}{(share.HasPin ? " (PIN)" : "")}");
            return Ok(new { plantShared = ShareView(share) });
        });

        Map("GET", "/_api/v1.2/plants/{plant}/shared-by-sender", (r, c, user) =>
            MemberOf(c, user, out var plant) == null ? Error("NOT-FOUND")
            : Ok(new { plantsShared = s.Shares.Where(x => x.PlantHandle == plant.Handle && Plant.Same(x.SenderEmail, user.Email)).Select(ShareView).ToList() }));

        Map("GET", "/_api/v1.2/plants/shared-by-recipient", (r, c, user) =>
            Ok(new { plantsShared = s.Shares.Where(x => Plant.Same(x.RecipientEmail, user.Email) && s.Plants.Any(p => p.Handle == x.PlantHandle && p.Status != "DELETED")).Select(ShareView).ToList() }));

        foreach (var action in new[] { "accept", "reject" })
            Map("POST", "/_api/v1.2/plants/{plant}/shared/{share}/" + action, (r, c, user) =>
            {
                var share = s.Shares.FirstOrDefault(x => x.Handle == (string)c.Request.RouteValues["share"] && x.PlantHandle == (string)c.Request.RouteValues["plant"] && Plant.Same(x.RecipientEmail, user.Email));
                var plant = s.Plants.FirstOrDefault(p => p.Handle == share?.PlantHandle && p.Status != "DELETED");
                if (plant == null)
                    return Error("NOT-FOUND");
                if (share.Status != "PENDING")
                    return Error("INVALID-STATUS");
                if (action == "reject")
                {
                    (share.Status, share.RejectedOn) = ("REJECTED", DateTime.UtcNow);
                    return Ok(null);
                }
                if (!State.Opens(share, (string)r["pin"] ?? "00000"))
                    return Error("INVALID-PIN");
                var member = plant.Member(user);
                if (member == null)
                {
                    member = new Member { Email = user.Email, Role = "USER", ClientKeyIndex = State.FreeIndex(plant) };
                    if (member.ClientKeyIndex == null)
                        return Error("TOO-MANY-CLIENTS");
                    plant.Users.Add(member);
                }
                (share.Status, share.AcceptedOn) = ("ACCEPTED", DateTime.UtcNow);
                Console.WriteLine($"[cloud] {user.Email} joined plant {plant.Handle} with client key index {member.ClientKeyIndex}");
                return Ok(new { clientKeyIndex = member.ClientKeyIndex });
            });

        // Only owners manage the plant's users (userCanManageTechs).
        Map("GET", "/_api/v1.2/plants/{plant}/users", (r, c, user) =>
            MemberOf(c, user, out var plant) is not { } member ? Error("NOT-FOUND") : !Rights(member).owner ? Error("FORBIDDEN")
            : Ok(new { users = plant.Users.Where(m => s.FindUser(m.Email) != null).Select(UserView).ToList() }));

        Map("POST", "/_api/v1.2/plants/{plant}/users/{user}", (r, c, user) =>
        {
            var member = MemberOf(c, user, out var plant);
            var target = plant?.Users.FirstOrDefault(m => s.FindUser(m.Email)?.Handle == (string)c.Request.RouteValues["user"]);
            if (member == null || target == null)
                return Error("NOT-FOUND");
            if (!Rights(member).owner || target.Role == "OWNER")
                return Error("FORBIDDEN");
            var policy = (string)r["accessPolicy"];
            DateTime? Date(string name) => r[name]?.Type is JTokenType.String or JTokenType.Date ? DateTimeOffset.Parse(r[name].ToString(), CultureInfo.InvariantCulture).UtcDateTime : null;
            var (from, to) = policy is "one-day" or "custom" ? (Date("accessFrom"), Date("accessTo")) : (null, null);
            if (policy is not ("no-access" or "forever" or "one-day" or "custom") || policy is "one-day" or "custom" && (from == null || to == null || to <= from))
                return Error("INVALID-REQUEST");
            // The technician's phone learns it with the plant's next version, which the app's Save sends next.
            (target.AccessPolicy, target.AccessFrom, target.AccessTo) = (policy, from, to);
            Console.WriteLine($"[cloud] {target.Email} on plant {plant.Handle}: {policy} {from:u} {to:u}");
            return Ok(new { plantUser = UserView(target) });
        });
    }
}
