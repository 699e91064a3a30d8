// Stands in for the YESLY cloud's firmware service: per model the newest image it was given, its check and its download.
using Newtonsoft.Json.Linq;

namespace Cloud;

public partial class State
{
    /// <summary>Images: {"model" (a device tag or GATEWAY), "versionNumber", "versionName", and "file" (a byte file) or "size" and "fill"
    /// (hex bytes repeated after a first byte holding the version number, which the simulated devices read as their new version)}.</summary>
    public List<JObject> Firmware = new();
}

static partial class Api
{
    static void MapFirmware(WebApplication app, State s)
    {
        JObject Find(string model, Func<int, bool> version) => s.Firmware.Where(f => Plant.Same((string)f["model"], model) && version((int)f["versionNumber"])).MaxBy(f => (int)f["versionNumber"]);

        // Nothing newer than v: OK with no data, which the app reads as up to date.
        app.MapGet("/_api/v1.2/firmware", c => Reply(c, s, (r, c) =>
        {
            int.TryParse(c.Request.Query["v"], out var v);
            var f = Find(c.Request.Query["m"], n => n > v);
            return Ok(f == null ? null : new { versionName = (string)f["versionName"], versionNumber = (int)f["versionNumber"],
                downloadUrl = $"{c.Request.Scheme}://{c.Request.Host}/_api/v1.2/firmware/{Uri.EscapeDataString((string)f["model"])}/{f["versionNumber"]}" });
        }));

        app.MapGet("/_api/v1.2/firmware/{model}/{number:int}", (string model, int number) =>
        {
            JObject f;
            lock (s)
                f = Find(model, n => n == number);
            if (f == null)
                return Results.NotFound();
            var fill = Convert.FromHexString((string)f["fill"] ?? "FF");
            var image = f["file"] != null ? File.ReadAllBytes((string)f["file"])
                : new[] { (byte)number }.Concat(Enumerable.Range(0, (int)f["size"] - 1).Select(i => fill[i % fill.Length])).ToArray();
            return Results.Bytes(image, "application/octet-stream");
        });
    }
}
