// Stand-in for Android.OS (Bundle, Handler, Looper, Build) of Mono.Android.
using System;
using System.Collections.Generic;
using Android.App;

namespace Android.OS
{
    public class BaseBundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        internal T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public void PutString(string key, string value) => Values[key] = value;

        public void PutInt(string key, int value) => Values[key] = value;

        public string GetString(string key) => Get<string>(key, null);

        public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);

        public bool GetBoolean(string key, bool defaultValue = false) => Get(key, defaultValue);

        public override string ToString() => "Bundle[" + string.Join(", ", Values) + "]";
    }

    public sealed class Bundle : BaseBundle
    {
        public Bundle()
        {
        }

        public Bundle(Bundle other)
        {
            if (other != null)
            {
                foreach (var kv in other.Values)
                {
                    Values[kv.Key] = kv.Value;
                }
            }
        }

        public void PutStringArrayList(string key, IList<string> value) => Values[key] = value == null ? null : new List<string>(value);

        public IList<string> GetStringArrayList(string key) => Get<IList<string>>(key, null);
    }

    public interface IBinder
    {
    }

    public sealed class Looper : Java.Lang.Object
    {
        private Looper()
        {
        }

        public static Looper MainLooper { get; } = new Looper();
    }

    // Posts onto the UI thread's queue; every handler of this stand-in runs on the main looper.
    public class Handler : Java.Lang.Object
    {
        public Handler()
        {
        }

        public Handler(Looper looper)
        {
        }

        public bool Post(Action action) => PostDelayed(action, 0);

        public bool PostDelayed(Action action, long delayMillis)
        {
            UiLoop.Main.Enqueue(action, delayMillis, this);
            return true;
        }

        // token null: every pending callback of this handler.
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => UiLoop.Main.Remove(this);
    }

    public enum BuildVersionCodes
    {
        N = 24,
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// SdkInt is fixed at P (API 28) in this stub, unlike Android, where it gives the API
            /// level of the device the app runs on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }
}
