// Stand-in for the members of Android.App.Activity and Application, the [Activity]/[Application] attributes and Result (Mono.Android).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    public partial class Application
    {
        // The application context, set by AndroidHost.Start.
        public static Context Context { get; internal set; }

        // The UI thread's context (Android's main looper).
        public static System.Threading.SynchronizationContext SynchronizationContext => UiLoop.Main;

        public virtual void OnCreate()
        {
        }
    }

    public partial class Activity
    {
        internal enum State { New, Created, Started, Resumed, Paused, Destroyed }

        internal State Lifecycle;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal readonly List<(int requestCode, Result resultCode, Intent data)> PendingResults = new List<(int, Result, Intent)>();
        private Window window;
        private FragmentManager fragmentManager;

        public Intent Intent { get; set; }

        public Application Application => AndroidHost.Application;

        public bool IsFinishing { get; internal set; }

        // Stand-in only: the root of the views set by SetContentView.
        public View ContentView { get; private set; }

        public string Title { get; set; }

        public Window Window => window ??= new Window(this);

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public FragmentManager FragmentManager => fragmentManager ??= new FragmentManager(this);

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.From(this).Inflate(layoutResID, null));

        public virtual void SetContentView(View view)
        {
            ContentView = view;
        }

        public View FindViewById(int id) => ContentView?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        // Fragment hosts follow the activity's lifecycle through this hook.
        internal virtual void Dispatch(State state)
        {
        }

        // The host's entry points to the protected lifecycle.
        internal void Perform(State state)
        {
            switch (state)
            {
                // OnCreate always gets a null Bundle here, whereas Android passes the state saved
                // by onSaveInstanceState when it recreates the activity.
                case State.Created: OnCreate(null); break;
                case State.Started: OnStart(); break;
                case State.Resumed: OnResume(); break;
                case State.Paused: OnPause(); break;
                case State.Destroyed: OnStop(); Dispatch(state); OnDestroy(); break;
            }
            Lifecycle = state;
            if (state != State.Destroyed)
            {
                Dispatch(state);
            }
        }

        internal void PerformResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        public virtual void Finish() => AndroidHost.Finish(this);

        // Finishes the activities this one started with that request code.
        public void FinishActivity(int requestCode) => AndroidHost.Activities.Where(a => a.Caller == this && a.RequestCode == requestCode).ToList().ForEach(a => a.Finish());

        /// <summary>
        /// Always reports success, whereas Android returns false for a feature the window does not
        /// support.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public override void StartActivity(Intent intent) => AndroidHost.StartActivity(this, intent, -1);

        public virtual void StartActivityForResult(Intent intent, int requestCode) => AndroidHost.StartActivity(this, intent, requestCode);

        public void RunOnUiThread(Action action)
        {
            if (UiLoop.Main.IsCurrent)
            {
                action();
            }
            else
            {
                UiLoop.Main.Enqueue(action);
            }
        }

        public void RequestPermissions(string[] permissions, int requestCode) => AndroidHost.RequestPermissions(this, permissions, requestCode);

        /// <summary>
        /// Gives only the class's short name, whereas Java's default toString gives the full class
        /// name followed by an at sign and a hash code.
        /// </summary>
        public override string ToString() => GetType().Name;
    }
}
