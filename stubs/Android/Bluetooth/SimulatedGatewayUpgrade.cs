// Stand-in for the YESLY gateway's firmware upgrade over MQTT: upgrade/url fetches the image over HTTP reporting upgrade/progress, upgrade/apply restarts it on the image.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Android.Bluetooth
{
    public sealed partial class SimulatedGateway
    {
        static readonly HttpClient Http = new HttpClient();
        byte[] image;

        // "URL HOST PORT" on upgrade/url; anything on upgrade/apply. Its own upgrade/progress comes back too and is passed over.
        bool Upgrade(string topic, byte[] payload)
        {
            var text = Encoding.UTF8.GetString(payload);
            if (topic.EndsWith("/upgrade/url"))
                Task.Run(() => Fetch(text.Split(' ')[0]));
            else if (topic.EndsWith("/upgrade/apply") && image != null)
                Task.Run(Apply);
            else
                return topic.Contains("/upgrade/");
            Log($"MQTT gateway {Address} received {topic.Substring(Topic.Length)} {text}");
            return true;
        }

        // The image in parts, each reported as the percentage fetched so far (one byte).
        async Task Fetch(string url)
        {
            try
            {
                using var response = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                var length = response.Content.Headers.ContentLength ?? 0;
                using var stream = await response.Content.ReadAsStreamAsync();
                var fetched = new MemoryStream();
                var part = new byte[Math.Max(1, (int)length / 4)];
                for (int n; (n = await stream.ReadAsync(part)) > 0;)
                {
                    fetched.Write(part, 0, n);
                    if (fetched.Length < length)
                        await Publish("upgrade/progress", new[] { (byte)(fetched.Length * 100 / length) });
                }
                image = fetched.ToArray();
                await Publish("upgrade/progress", new byte[] { 100 });
            }
            catch (Exception e)
            {
                Log($"MQTT gateway {Address} cannot fetch {url}: {e.Message}");
            }
        }

        // Offline while it writes the image and restarts; back with the image's first byte as its version.
        async Task Apply()
        {
            Version = image[0];
            image = null;
            await Publish("ip", new byte[0], true);
            await Reboot();
        }
    }
}
