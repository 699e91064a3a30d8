// Stands in for the YESLY cloud: hosts the replacement on a loopback URL, as a program of its own or inside a test.
namespace Cloud;

public sealed class Server : IAsyncDisposable, IDisposable
{
    readonly WebApplication app;

    Server(WebApplication app, State state)
    {
        this.app = app;
        State = state;
    }

    public State State { get; }

    /// <summary>The address it listens on, e.g. http://127.0.0.1:5080 (the real port when started on port 0).</summary>
    public string Url => app.Urls.First();

    /// <summary>Starts the replacement on the URL (http://127.0.0.1:0 picks a free port) with the seed file and state folder, each optional.</summary>
    public static async Task<Server> StartAsync(string url, string seedPath, string stateDir = null)
    {
        var state = State.Load(seedPath, stateDir);
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        Api.Map(app, state);
        await app.StartAsync();
        return new Server(app, state);
    }

    public static async Task Main(string[] args)
    {
        string Setting(string option, string variable, string fallback = null)
        {
            var i = Array.IndexOf(args, option);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable(variable) ?? fallback;
        }

        await using var server = await StartAsync(Setting("--urls", "YESLY_CLOUD_URLS", "http://127.0.0.1:5080"), Setting("--seed", "YESLY_CLOUD_SEED"), Setting("--state", "YESLY_CLOUD_STATE"));
        Console.WriteLine($"YESLY cloud replacement listening on {server.Url}");
        await server.app.WaitForShutdownAsync();
    }

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
    }

    public void Dispose() => DisposeAsync().AsTask().GetAwaiter().GetResult();
}
