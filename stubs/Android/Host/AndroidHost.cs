// Stand-in for Android's system side (ActivityManager, permission dialogs, toasts on screen), driven by the phone program and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.Content;
using Android.Content.PM;

namespace Android.App
{
    public static class AndroidHost
    {
        private static readonly List<Activity> stack = new List<Activity>();
        private static readonly List<(Activity from, Intent intent, int requestCode)> starts = new List<(Activity, Intent, int)>();
        private static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();
        private static readonly string[] serviceTypes =
        {
            "bluetooth=Android.Bluetooth.BluetoothManager", "wifi=Android.Net.Wifi.WifiManager", "servicediscovery=Android.Net.Nsd.NsdManager",
            "input_method=Android.Views.InputMethods.InputMethodManager"
        };
        private static HashSet<string> granted;
        private static Activity[] snapshot = new Activity[0];
        private static bool settling;
        private static Activity resumed;

        // The phone's data folder: YESLY_DATA, else ./phone-data.
        public static string DataFolder { get; } = Directory.CreateDirectory(Environment.GetEnvironmentVariable("YESLY_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), "phone-data")).FullName;

        public static Application Application { get; private set; }

        public static Activity CurrentActivity => snapshot.LastOrDefault();

        // Bottom first.
        public static IReadOnlyList<Activity> Activities => snapshot;

        // Set once the last activity has finished: the app has ended.
        public static bool Ended { get; private set; }

        private static readonly List<string> toasts = new List<string>();
        private static readonly List<Dialog> dialogs = new List<Dialog>();
        private static readonly List<Exception> errors = new List<Exception>();

        private static IReadOnlyList<T> Copy<T>(List<T> list)
        {
            lock (list)
            {
                return list.ToArray();
            }
        }

        private static void Change<T>(List<T> list, Action<List<T>> change)
        {
            lock (list)
            {
                change(list);
            }
        }

        // Toast texts shown so far, newest last.
        public static IReadOnlyList<string> Toasts => Copy(toasts);

        // Dialogs and dialog fragments on screen, newest last.
        public static IReadOnlyList<Dialog> OpenDialogs => Copy(dialogs);

        // Exceptions that escaped the app's code on the UI thread (Android would crash).
        public static IReadOnlyList<Exception> Errors => Copy(errors);

        internal static void AddToast(string text) => Change(toasts, l => l.Add(text));

        internal static void ShowDialog(Dialog dialog, bool show) => Change(dialogs, l =>
        {
            l.Remove(dialog);
            if (show)
            {
                l.Add(dialog);
            }
        });

        public static event Action<string> Logged;

        public static void Log(string line) => Logged?.Invoke(line);

        /// <summary>
        /// Records and logs the exception and lets the app go on running, where Android would end
        /// the app's process.
        /// </summary>
        internal static void Crash(Exception ex)
        {
            Change(errors, l => l.Add(ex));
            Log("CRASH " + ex);
        }

        // Creates the [Application] class, runs its OnCreate, then launches the MainLauncher activity.
        public static void Start(Type applicationType, Type launcherActivity = null)
        {
            launcherActivity ??= applicationType.Assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("No [Activity(MainLauncher = true)] in " + applicationType.Assembly.GetName().Name);
            Run(() =>
            {
                Application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, Runtime.JniHandleOwnership.DoNotTransfer);
                Application.Context = Application;
                Log("application " + applicationType.Name);
                Application.OnCreate();
                StartActivity(null, new Intent(Application, launcherActivity).SetAction(Intent.ActionMain), -1);
            });
        }

        public static void Run(Action action) => Run<object>(() =>
        {
            action();
            return null;
        });

        // Runs on the UI thread and waits; the app's exceptions come back to the caller.
        public static T Run<T>(Func<T> func)
        {
            if (UiLoop.Main.IsCurrent)
            {
                return func();
            }
            var result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                UiLoop.Main.Enqueue(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }

        // Lets queued work and pending awaits settle; false when still busy after ms.
        public static bool WaitIdle(int ms = 5000) => UiLoop.Main.WaitIdle(ms);

        // The back key: closes the newest dialog, else goes to the current activity.
        public static void Back() => Run(() =>
        {
            if (OpenDialogs.Count > 0)
            {
                var dialog = OpenDialogs.Last();
                if (dialog.Cancelable)
                {
                    dialog.Cancel();
                }
            }
            else if (stack.LastOrDefault()?.ContentView?.Tree().OfType<Android.Support.V4.Widget.DrawerLayout>().Any(d => d.HandleBack()) != true)
            {
                stack.LastOrDefault()?.OnBackPressed();
            }
        });

        internal static Java.Lang.Object GetSystemService(Context context, string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                {
                    var typeName = serviceTypes.Select(s => s.Split('=')).FirstOrDefault(s => s[0] == name)?[1];
                    var type = typeName == null ? null : typeof(AndroidHost).Assembly.GetType(typeName);
                    service = type == null ? null : (Java.Lang.Object)(type.GetConstructor(new[] { typeof(Context) }) != null
                        ? Activator.CreateInstance(type, Application.Context ?? context) : Activator.CreateInstance(type, true));
                    services[name] = service;
                }
                return service;
            }
        }

        // Activities: starts and finishes are queued and settled together after the current message, as Android does.
        internal static void StartActivity(Activity from, Intent intent, int requestCode)
        {
            if (!UiLoop.Main.IsCurrent)
            {
                UiLoop.Main.Enqueue(() => StartActivity(from, intent, requestCode));
                return;
            }
            Log("start " + intent + (requestCode >= 0 ? " for result " + requestCode : ""));
            starts.Add((from, new Intent(intent), requestCode));
            ScheduleSettle();
        }

        internal static void Finish(Activity activity)
        {
            if (!UiLoop.Main.IsCurrent)
            {
                UiLoop.Main.Enqueue(() => Finish(activity));
            }
            else if (!activity.IsFinishing)
            {
                activity.IsFinishing = true;
                Log("finish " + activity + (activity.Caller != null ? " with " + activity.ResultCode : ""));
                ScheduleSettle();
            }
        }

        private static void ScheduleSettle()
        {
            if (!settling)
            {
                settling = true;
                UiLoop.Main.Enqueue(Settle);
            }
        }

        internal static IEnumerable<Type> LoadedTypes() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } });

        private static void Settle()
        {
            settling = false;
            var batch = starts.ToList();
            starts.Clear();
            foreach (var (from, intent, requestCode) in batch)
            {
                var type = intent.Component;
                // An intent that no activity handles is only logged and skipped, where Android's
                // StartActivity throws ActivityNotFoundException.
                if (type == null)
                {
                    Log("no activity here handles " + intent);
                    continue;
                }
                if (intent.Flags.HasFlag(ActivityFlags.ClearTop) && stack.Any(a => a.GetType() == type))
                {
                    stack.Skip(stack.FindLastIndex(a => a.GetType() == type)).ToList().ForEach(a => a.IsFinishing = true);
                }
                Pause();
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                activity.Caller = requestCode >= 0 ? from : null;
                activity.RequestCode = requestCode;
                activity.Title = Label(type);
                stack.Add(activity);
                snapshot = stack.ToArray();
                Log("create " + activity);
                activity.Perform(Activity.State.Created);
                if (!activity.IsFinishing)
                {
                    activity.Perform(Activity.State.Started);
                }
            }
            var finished = stack.Where(a => a.IsFinishing).Reverse().ToList();
            foreach (var activity in finished)
            {
                if (activity == resumed)
                {
                    Pause();
                }
                stack.Remove(activity);
                snapshot = stack.ToArray();
                if (activity.Caller != null && activity.RequestCode >= 0)
                {
                    activity.Caller.PendingResults.Add((activity.RequestCode, activity.ResultCode, activity.ResultData));
                }
            }
            var top = stack.LastOrDefault();
            if (top != null && top != resumed)
            {
                Pause();
                if (top.Lifecycle == Activity.State.Created)
                {
                    top.Perform(Activity.State.Started);
                }
                foreach (var (requestCode, resultCode, data) in top.PendingResults.ToList())
                {
                    top.PendingResults.RemoveAt(0);
                    top.PerformResult(requestCode, resultCode, data);
                }
                if (!top.IsFinishing)
                {
                    Resume(top);
                }
            }
            foreach (var activity in finished)
            {
                activity.Perform(Activity.State.Destroyed);
                Change(dialogs, l => l.RemoveAll(d => d.Context == activity));
                Log("destroy " + activity);
            }
            if (stack.Count == 0 && finished.Count > 0)
            {
                Ended = true;
                Log("the app has ended");
            }
        }

        // The user leaves the app (home key) and comes back to it: the current activity pauses, then resumes.
        public static void Leave() => Run(Pause);

        /// <summary>
        /// Only onResume runs here, since Leave only pauses; on Android the home key also stops the
        /// activity, so coming back runs onRestart and onStart first.
        /// </summary>
        public static void Return() => Run(() =>
        {
            if (resumed == null && stack.LastOrDefault() is Activity top)
            {
                Resume(top);
            }
        });

        private static void Pause()
        {
            var activity = resumed;
            if (activity != null)
            {
                resumed = null;
                Log("pause " + activity);
                activity.Perform(Activity.State.Paused);
            }
        }

        private static void Resume(Activity activity)
        {
            Log("resume " + activity);
            resumed = activity;
            activity.Perform(Activity.State.Resumed);
        }

        private static string Label(Type type)
        {
            var label = type.GetCustomAttribute<ActivityAttribute>()?.Label;
            if (label != null && label.StartsWith("@"))
            {
                var id = Application.Context.Resources.GetIdentifier(label, "string", Application.Context.PackageName);
                label = id != 0 ? Application.Context.Resources.GetString(id) : label;
            }
            return label;
        }

        // Permissions: denied until the user taps Allow in the request dialog (back denies); grants persist in the data folder.
        private static readonly string GrantsFile = Path.Combine(DataFolder, "permissions.txt");
        private static readonly object grantsLock = new object();

        internal static bool IsGranted(string permission)
        {
            lock (grantsLock)
            {
                granted ??= new HashSet<string>(File.Exists(GrantsFile) ? File.ReadAllLines(GrantsFile) : new string[0]);
                return granted.Contains(permission);
            }
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Log("request permissions " + string.Join(", ", permissions));
            void Answer(bool allow)
            {
                if (allow)
                {
                    lock (grantsLock)
                    {
                        permissions.ToList().ForEach(p => granted.Add(p));
                        File.WriteAllLines(GrantsFile, granted);
                    }
                }
                activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => IsGranted(p) ? Permission.Granted : Permission.Denied).ToArray());
                if (activity == stack.LastOrDefault() && resumed == null)
                {
                    Resume(activity);
                }
            }
            UiLoop.Main.Enqueue(() =>
            {
                if (permissions.All(IsGranted))
                {
                    Answer(true);
                    return;
                }
                if (activity == resumed)
                {
                    Pause();
                }
                var names = string.Join(", ", permissions.Select(p => p.Substring(p.LastIndexOf('.') + 1).Replace('_', ' ').ToLowerInvariant()));
                var appName = activity.Resources.GetIdentifier("app_name", "string", activity.PackageName);
                var dialog = new AlertDialog.Builder(activity)
                    .SetMessage("Allow " + (appName != 0 ? activity.GetString(appName) : activity.PackageName) + " to use " + names + "?")
                    .SetNegativeButton("Deny", (s, e) => Answer(false))
                    .SetPositiveButton("Allow", (s, e) => Answer(true))
                    .Create();
                dialog.CancelEvent += (s, e) => Answer(false);
                dialog.Show();
            });
        }
    }
}
