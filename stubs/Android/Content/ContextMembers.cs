// Stand-in for the members of Android.Content.Context (resources, files, services, receivers, permissions), Android.Manifest and Android.Resource.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public abstract partial class Context
    {
        public const string BluetoothService = "bluetooth";
        public const string InputMethodService = "input_method";
        public const string NsdService = "servicediscovery";
        public const string WifiService = "wifi";

        private static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();

        public virtual Resources Resources => Resources.System;

        public virtual string PackageName => PackageManager.Manifest.PackageName;

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual Java.IO.File FilesDir => Java.IO.File.Folder(Path.Combine(AndroidHost.DataFolder, "files"));

        public string GetString(int resId) => Resources.GetString(resId);

        public string GetText(int resId) => Resources.GetText(resId);

        /// <summary>
        /// The id is ignored in this stub, whereas Android switches the context's theme for views
        /// inflated afterwards.
        /// </summary>
        public virtual void SetTheme(int resid)
        {
        }

        public virtual void StartActivity(Intent intent) => AndroidHost.StartActivity(null, intent, -1);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        // System services are the stand-in's own classes, found by name (one instance per process).
        public virtual Java.Lang.Object GetSystemService(string name) => AndroidHost.GetSystemService(this, name);

        public TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs) => new TypedArray(Resources, set, attrs);

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
            {
                receivers.Add((receiver, filter));
            }
            // Always returns null, whereas Android returns the current sticky broadcast that
            // matches the filter, if there is one.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                receivers.RemoveAll(r => r.receiver == receiver);
            }
        }

        // Delivered on the UI thread to each receiver whose filter has the intent's action.
        public virtual void SendBroadcast(Intent intent)
        {
            AndroidHost.Log("broadcast " + intent.Action);
            UiLoop.Main.Enqueue(() =>
            {
                List<BroadcastReceiver> targets;
                lock (receivers)
                {
                    // Only the action is matched, whereas Android's IntentFilter also checks the
                    // intent's categories and data.
                    targets = receivers.Where(r => r.filter.HasAction(intent.Action)).Select(r => r.receiver).ToList();
                }
                targets.ForEach(r => r.OnReceive(this, intent));
            });
        }

        public virtual Permission CheckSelfPermission(string permission) => AndroidHost.IsGranted(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        internal static File Folder(string path)
        {
            Directory.CreateDirectory(path);
            return new File(System.IO.Path.GetFullPath(path));
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }

    // The framework's own resources (android.R).
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }

        public static class String
        {
            public const int Cancel = 17039360;
            public const int Ok = 17039370;
        }

        public static class Color
        {
            public const int Transparent = 17170445;
            public const int White = 17170443;
        }
    }
}
