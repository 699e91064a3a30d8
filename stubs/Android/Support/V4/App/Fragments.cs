// Stand-in for Android.Support.V4.App (Fragment, FragmentManager, FragmentTransaction, DialogFragment, FragmentActivity, FragmentPagerAdapter, ActivityCompat).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class Fragment : Java.Lang.Object
    {
        // 0 detached, 1 created, 2 view created and started, 3 resumed.
        internal int Level;
        internal int ContainerId;
        private ViewGroup container;

        public Bundle Arguments { get; set; }

        public FragmentActivity Activity { get; internal set; }

        public Context Context => Activity;

        public FragmentManager FragmentManager { get; internal set; }

        public string Tag { get; internal set; }

        public int Id => ContainerId;

        public View View { get; internal set; }

        public bool IsAdded => FragmentManager != null && FragmentManager.Added.Contains(this);

        public Resources Resources => Activity.Resources;

        public LayoutInflater LayoutInflater => LayoutInflater.From(Activity);

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        // Brings the fragment up or down to a level, running the lifecycle calls in between.
        internal void MoveTo(int level)
        {
            if (Level < 1 && level >= 1)
            {
                Activity = FragmentManager.Activity;
                OnAttach(Activity);
                // Every lifecycle call in this stub gets a null savedInstanceState, unlike
                // Android, which passes the saved Bundle when the fragment is recreated, so no
                // state is ever restored here.
                OnCreate(null);
                Level = 1;
            }
            if (Level < 2 && level >= 2)
            {
                CreateView(ContainerId == 0 ? null : Activity.FindViewById<ViewGroup>(ContainerId)
                    ?? throw new ArgumentException("No view found for id 0x" + ContainerId.ToString("x") + " (" + Activity.Resources.GetResourceEntryName(ContainerId) + ") for fragment " + this));
                OnActivityCreated(null);
                OnStart();
                Level = 2;
            }
            if (Level < 3 && level >= 3)
            {
                OnResume();
                Level = 3;
            }
            if (Level > 2 && level <= 2)
            {
                OnPause();
                Level = 2;
            }
            if (Level > 1 && level <= 1)
            {
                OnStop();
                DestroyView();
                Level = 1;
            }
            if (Level > 0 && level <= 0)
            {
                OnDestroy();
                OnDetach();
                Activity = null;
                Level = 0;
            }
        }

        internal virtual void CreateView(ViewGroup container)
        {
            this.container = container;
            View = OnCreateView(LayoutInflater, container, null);
            if (View != null)
            {
                container?.AddView(View);
                OnViewCreated(View, null);
            }
        }

        internal virtual void DestroyView()
        {
            OnDestroyView();
            if (View != null)
            {
                container?.RemoveView(View);
                View = null;
            }
        }

        public override string ToString() => GetType().Name + (Tag != null ? " " + Tag : "");
    }

    public class DialogFragment : Fragment
    {
        private bool dismissing;

        public Dialog Dialog { get; private set; }

        public bool Cancelable { get; set; } = true;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!dismissing)
            {
                Dismiss();
            }
        }

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        public void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();

        public void Dismiss()
        {
            if (!dismissing && FragmentManager != null)
            {
                dismissing = true;
                Dialog?.Dismiss();
                FragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
            }
        }

        // The dialog takes the place of the view: OnCreateDialog, with OnCreateView's view as its content.
        internal override void CreateView(ViewGroup container)
        {
            dismissing = false;
            Dialog = OnCreateDialog(null);
            View = OnCreateView(LayoutInflater, null, null);
            if (View != null)
            {
                Dialog.SetContentView(View);
                OnViewCreated(View, null);
            }
            Dialog.SetCancelable(Cancelable);
            Dialog.CancelEvent += (s, e) => OnCancel(Dialog);
            Dialog.DismissEvent += (s, e) => OnDismiss(Dialog);
            Dialog.Show();
        }

        internal override void DestroyView()
        {
            OnDestroyView();
            dismissing = true;
            Dialog?.Dismiss();
            View = null;
        }
    }

    public abstract class FragmentTransaction : Java.Lang.Object
    {
        public abstract FragmentTransaction Add(int containerViewId, Fragment fragment, string tag);

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);

        public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);

        public abstract FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);

        public abstract FragmentTransaction Remove(Fragment fragment);

        public abstract FragmentTransaction AddToBackStack(string name);

        public abstract int Commit();

        /// <summary>
        /// The same as Commit here, since this stub never checks whether the activity has saved its
        /// state; on Android, Commit throws after that point and only this variant is allowed
        /// through.
        /// </summary>
        public int CommitAllowingStateLoss() => Commit();

        public abstract void CommitNow();
    }

    public class FragmentManager : Java.Lang.Object
    {
        private sealed class Record : FragmentTransaction
        {
            internal readonly FragmentManager Manager;
            internal readonly List<(char op, int container, Fragment fragment, List<Fragment> removed)> Ops = new List<(char, int, Fragment, List<Fragment>)>();
            internal string Name;
            internal bool BackStack;

            internal Record(FragmentManager manager)
            {
                Manager = manager;
            }

            private FragmentTransaction Op(char op, int container, Fragment fragment, string tag)
            {
                // A new tag simply replaces the fragment's old one here, unlike the support
                // library, which throws when a fragment that already has a tag is added again
                // under a different one.
                fragment.Tag = tag ?? fragment.Tag;
                Ops.Add((op, container, fragment, new List<Fragment>()));
                return this;
            }

            public override FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Op('a', containerViewId, fragment, tag);

            public override FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Op('r', containerViewId, fragment, tag);

            public override FragmentTransaction Remove(Fragment fragment) => Op('d', 0, fragment, null);

            public override FragmentTransaction AddToBackStack(string name)
            {
                BackStack = true;
                Name = name;
                return this;
            }

            public override int Commit()
            {
                Manager.Enqueue(() => Manager.Execute(this));
                return BackStack ? Manager.backStack.Count : -1;
            }

            public override void CommitNow() => Manager.Execute(this);
        }

        internal readonly FragmentActivity Activity;
        internal readonly List<Fragment> Added = new List<Fragment>();
        private readonly List<Record> backStack = new List<Record>();
        private readonly List<Action> pending = new List<Action>();
        internal int HostLevel;

        internal FragmentManager(FragmentActivity activity)
        {
            Activity = activity;
        }

        public event EventHandler BackStackChanged;

        public int BackStackEntryCount => backStack.Count;

        public FragmentTransaction BeginTransaction() => new Record(this);

        public Fragment FindFragmentById(int id) => Added.LastOrDefault(f => f.ContainerId == id);

        public Fragment FindFragmentByTag(string tag) => Added.LastOrDefault(f => f.Tag == tag)
            ?? backStack.SelectMany(r => r.Ops.SelectMany(o => o.removed.Append(o.fragment))).LastOrDefault(f => f.Tag == tag && f.Level > 0);

        // Android runs commits and pops after the current message: so does this.
        private void Enqueue(Action action)
        {
            pending.Add(action);
            if (pending.Count == 1)
            {
                UiLoop.Main.Enqueue(() => ExecutePendingTransactions());
            }
        }

        public bool ExecutePendingTransactions()
        {
            var any = pending.Count > 0;
            while (pending.Count > 0)
            {
                var next = pending[0];
                pending.RemoveAt(0);
                next();
            }
            return any;
        }

        private void AddFragment(Fragment fragment, int container)
        {
            fragment.ContainerId = container;
            fragment.FragmentManager = this;
            Added.Add(fragment);
            fragment.MoveTo(HostLevel);
        }

        private void RemoveFragment(Fragment fragment, bool keep)
        {
            Added.Remove(fragment);
            fragment.MoveTo(keep ? 1 : 0);
        }

        private void Execute(Record record)
        {
            foreach (var (op, container, fragment, removed) in record.Ops)
            {
                if (op == 'r')
                {
                    removed.AddRange(Added.Where(f => f.ContainerId == container));
                    removed.ForEach(f => RemoveFragment(f, record.BackStack));
                }
                if (op == 'd')
                {
                    RemoveFragment(fragment, record.BackStack);
                }
                else
                {
                    AddFragment(fragment, container);
                }
            }
            if (record.BackStack)
            {
                backStack.Add(record);
                BackStackChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private bool Pop()
        {
            var record = backStack.LastOrDefault();
            if (record == null)
            {
                return false;
            }
            backStack.Remove(record);
            foreach (var (op, container, fragment, removed) in Enumerable.Reverse(record.Ops))
            {
                if (op == 'd')
                {
                    AddFragment(fragment, fragment.ContainerId);
                }
                else
                {
                    RemoveFragment(fragment, false);
                    removed.ForEach(f => AddFragment(f, container));
                }
            }
            BackStackChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void PopBackStack() => Enqueue(() => Pop());

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            return Pop();
        }

        // The host activity's lifecycle carries its fragments along.
        internal void DispatchLevel(int level)
        {
            HostLevel = level;
            if (level >= 2)
            {
                ExecutePendingTransactions();
            }
            foreach (var fragment in Added.ToList())
            {
                fragment.MoveTo(level);
            }
            if (level == 0)
            {
                backStack.SelectMany(r => r.Ops.SelectMany(o => o.removed.Append(o.fragment))).ToList().ForEach(f => f.MoveTo(0));
            }
        }
    }

    public class FragmentActivity : Activity
    {
        private FragmentManager fragments;

        public FragmentManager SupportFragmentManager => fragments ??= new FragmentManager(this);

        internal override void Dispatch(State state)
        {
            SupportFragmentManager.DispatchLevel(state == State.Resumed ? 3 : state == State.Destroyed ? 0 : state == State.Created ? 1 : 2);
        }

        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
            {
                base.OnBackPressed();
            }
        }
    }

    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        private readonly FragmentManager manager;

        protected FragmentPagerAdapter(FragmentManager fm)
        {
            manager = fm;
        }

        public abstract Fragment GetItem(int position);

        public virtual long GetItemId(int position) => position;

        // Each page is a fragment added into the pager, tagged as Android tags it.
        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var tag = "android:switcher:" + container.Id + ":" + GetItemId(position);
            var fragment = manager.FindFragmentByTag(tag);
            if (fragment == null)
            {
                fragment = GetItem(position);
                // Committed at once here; Android's FragmentPagerAdapter collects these operations
                // in one transaction and commits it in FinishUpdate, and it reattaches a fragment
                // it finds by tag instead of returning it as it stands.
                manager.BeginTransaction().Add(container.Id, fragment, tag).CommitNow();
            }
            return fragment;
        }

        /// <summary>
        /// The page's fragment is removed without the back stack, so it goes to level 0 and is
        /// dropped, and the next InstantiateItem for this position calls GetItem again; Android's
        /// FragmentPagerAdapter only detaches it, keeping the instance in the manager for reuse.
        /// </summary>
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => manager.BeginTransaction().Remove((Fragment)@object).CommitNow();

        public override bool IsViewFromObject(View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
    }

    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }
}
