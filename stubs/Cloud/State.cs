// Stands in for the YESLY cloud's storage: accounts, tokens, plants with their users, version entries, and the CA that issues client certificates.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Cloud;

public class User
{
    public int Id;
    public string Handle = Guid.NewGuid().ToString(), Email, GivenName, LastName, Password, PasswordHash;
}

public class Member
{
    public string Email, Role = "OWNER", AccessPolicy;
    public DateTime? AccessFrom, AccessTo;
    public bool ShowInHome = true, SyncHomeSettings;
    public int? ClientKeyIndex;
    public JToken HomeSettings;
    public int HomeSettingsVersion;
}

public class Plant
{
    public string Handle = Guid.NewGuid().ToString(), Name, Status = "ACTIVE";
    public int Version = 1;
    public DateTime LastSave = DateTime.UtcNow;
    public JToken Data, HomeSettings;
    public List<Member> Users = new();

    public Member Member(User u) => Users.FirstOrDefault(m => Same(m.Email, u.Email));

    public static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
}

public partial class State
{
    public static readonly JsonSerializerSettings Json = new() { ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() }, NullValueHandling = NullValueHandling.Ignore, DateParseHandling = DateParseHandling.None };

    public List<User> Users = new();
    public List<Plant> Plants = new();
    public List<JObject> Versions = new();
    public Dictionary<string, string> Tokens = new();
    public List<JObject> ResetRequests = new();
    // Milliseconds the answers to a path wait before they come, as on a slow network; none unless a test sets one.
    [JsonIgnore] public Dictionary<string, int> Latency = new();
    [JsonIgnore] public string Dir;
    [JsonIgnore] public X509Certificate2 Ca;

    /// <summary>Loads the state folder's state.json if there is one, else the seed file, else nothing; the CA comes from the state folder or is made anew.</summary>
    public static State Load(string seedPath, string dir)
    {
        var saved = dir == null ? null : Path.Combine(Directory.CreateDirectory(dir).FullName, "state.json");
        var path = saved != null && File.Exists(saved) ? saved : seedPath;
        var s = path == null ? new State() : JsonConvert.DeserializeObject<State>(File.ReadAllText(path), Json);
        s.Dir = dir;
        foreach (var u in s.Users.Where(x => x.Password != null))
            (u.PasswordHash, u.Password) = (Hash(u.Password), null);
        foreach (var u in s.Users.Where(x => x.Id == 0))
            u.Id = s.Users.Max(x => x.Id) + 1;
        foreach (var p in s.Plants)
            foreach (var m in p.Users)
                m.ClientKeyIndex ??= FreeIndex(p);
        s.Ca = LoadCa(dir == null ? null : Path.Combine(dir, "ca.pfx"));
        return s;
    }

    public void Save()
    {
        if (Dir != null)
            File.WriteAllText(Path.Combine(Dir, "state.json"), JsonConvert.SerializeObject(this, Formatting.Indented, Json));
    }

    public User FindUser(string email) => Users.FirstOrDefault(u => Plant.Same(u.Email, email));

    public User AddUser(string email, string givenName, string lastName, string password)
    {
        var u = new User { Id = Users.Select(x => x.Id).DefaultIfEmpty().Max() + 1, Email = email.Trim(), GivenName = givenName, LastName = lastName, PasswordHash = password == null ? null : Hash(password) };
        Users.Add(u);
        return u;
    }

    public string NewToken(User u)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        Tokens[token] = u.Handle;
        return token;
    }

    public User FindByToken(string token) => token != null && Tokens.TryGetValue(token, out var h) ? Users.FirstOrDefault(u => u.Handle == h) : null;

    public static string Hash(string password)
    {
        var salt = RandomNumberGenerator.GetBytes(16);
        return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32));
    }

    public static bool Verify(User u, string password)
    {
        var parts = u?.PasswordHash?.Split(':');
        return parts != null && password != null && CryptographicOperations.FixedTimeEquals(Convert.FromBase64String(parts[1]), Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(parts[0]), 100000, HashAlgorithmName.SHA256, 32));
    }

    /// <summary>The lowest client key index of the plant's slave keys that no user holds yet (any free number when the plant has no slave keys); null when all are taken.</summary>
    public static int? FreeIndex(Plant p)
    {
        var used = p.Users.Select(m => m.ClientKeyIndex).ToHashSet();
        var slots = (p.Data?["keys"] ?? new JArray()).Where(k => (string)k["Type"] == "AES128/SLAVE").Select(k => (int?)k["Index"]).Distinct().OrderBy(i => i).ToList();
        if (slots.Count == 0)
            slots = Enumerable.Range(0, p.Users.Count).Select(i => (int?)i).ToList();
        return slots.FirstOrDefault(i => !used.Contains(i));
    }

    static X509Certificate2 LoadCa(string path)
    {
        if (path != null && File.Exists(path))
            return X509CertificateLoader.LoadPkcs12FromFile(path, null, X509KeyStorageFlags.Exportable);
        var req = new CertificateRequest("CN=YESLY cloud replacement CA", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
        var ca = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(20));
        if (path != null)
            File.WriteAllBytes(path, ca.Export(X509ContentType.Pkcs12));
        return ca;
    }

    /// <summary>A certificate with its private key for the subject, signed by the CA, for TLS client authentication.</summary>
    public X509Certificate2 Issue(string subject)
    {
        var key = RSA.Create(2048);
        var req = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
        req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.2") }, false));
        req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(Ca, true, false));
        var serial = RandomNumberGenerator.GetBytes(12);
        serial[0] &= 0x7f;
        return req.Create(Ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10), serial).CopyWithPrivateKey(key);
    }
}
