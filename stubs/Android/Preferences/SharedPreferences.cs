// Stand-in for Android.Preferences.PreferenceManager and Android.Content.ISharedPreferences: a JSON file per preferences name in the phone's data folder.
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Newtonsoft.Json;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        private readonly string path;
        private readonly Dictionary<string, object> values;

        private SharedPreferences(string path)
        {
            this.path = path;
            values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) : new Dictionary<string, object>();
        }

        internal static ISharedPreferences Get(string name)
        {
            lock (open)
            {
                var path = Path.Combine(Directory.CreateDirectory(Path.Combine(AndroidHost.DataFolder, "shared_prefs")).FullName, name + ".json");
                return open.TryGetValue(path, out var prefs) ? prefs : open[path] = new SharedPreferences(path);
            }
        }

        public bool Contains(string key)
        {
            lock (values)
            {
                return values.ContainsKey(key);
            }
        }

        private T Get<T>(string key, T defValue)
        {
            lock (values)
            {
                return values.TryGetValue(key, out var v) && v != null ? (T)System.Convert.ChangeType(v, typeof(T)) : defValue;
            }
        }

        public string GetString(string key, string defValue) => Get(key, defValue);

        public int GetInt(string key, int defValue) => Get(key, defValue);

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences prefs;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            private bool clear;

            public Editor(SharedPreferences prefs)
            {
                this.prefs = prefs;
            }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            public ISharedPreferencesEditor Clear()
            {
                clear = true;
                return this;
            }

            public bool Commit()
            {
                lock (prefs.values)
                {
                    if (clear)
                    {
                        prefs.values.Clear();
                    }
                    foreach (var kv in changes)
                    {
                        if (kv.Value == null)
                        {
                            prefs.values.Remove(kv.Key);
                        }
                        else
                        {
                            prefs.values[kv.Key] = kv.Value;
                        }
                    }
                    File.WriteAllText(prefs.path, JsonConvert.SerializeObject(prefs.values, Formatting.Indented));
                }
                return true;
            }

            public void Apply() => Commit();
        }
    }

    public abstract partial class Context
    {
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => SharedPreferences.Get(context.PackageName + "_preferences");
    }
}
