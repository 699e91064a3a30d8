// Stand-in for Java.Lang (ICharSequence, IRunnable), Java.Util (Locale, UUID) and Java.Net (InetAddress) of Mono.Android.
using System;
using System.Globalization;

namespace Java.Lang
{
    public interface ICharSequence
    {
        int Length();
        char CharAt(int index);
    }

    public interface IRunnable
    {
        void Run();
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        private readonly CultureInfo culture;

        private Locale(CultureInfo culture)
        {
            this.culture = culture;
        }

        // The phone's language: the LANG of this machine, English when none.
        public static Locale Default => new Locale(CultureInfo.CurrentUICulture.Name == "" ? new CultureInfo("en-US") : CultureInfo.CurrentUICulture);

        public string Language => culture.TwoLetterISOLanguageName;
    }

    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid guid;

        public UUID(Guid guid)
        {
            this.guid = guid;
        }

        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override bool Equals(object obj) => obj is UUID other && other.guid == guid;

        public override int GetHashCode() => guid.GetHashCode();

        public override string ToString() => guid.ToString();
    }
}

namespace Java.Net
{
    public class InetAddress : Java.Lang.Object
    {
        private readonly System.Net.IPAddress address;

        private InetAddress(string hostName, System.Net.IPAddress address)
        {
            HostName = hostName;
            this.address = address;
        }

        /// <summary>
        /// A null host throws here, while Java's getByName gives the loopback address. A name that
        /// does not resolve surfaces the .NET DNS exception instead of UnknownHostException.
        /// </summary>
        public static InetAddress GetByName(string host) =>
            new InetAddress(host, System.Net.IPAddress.TryParse(host, out var ip) ? ip : System.Net.Dns.GetHostAddresses(host)[0]);

        public string HostName { get; }

        public string HostAddress => address.ToString();

        public override string ToString() => HostName + "/" + HostAddress;
    }
}
