// Stand-in for Android.Net.Uri (Mono.Android).
namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Parse keeps the text as given, null included, where Android's Uri.Parse throws on null;
        /// no scheme, host or path is split out.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}
