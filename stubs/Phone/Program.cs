// Stand-in for the phone and its user: starts the app as Android does, prints each screen, and reads one command a line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Phone
{
    public static class Program
    {
        static int toastsSeen;

        public static int Main(string[] args)
        {
            AndroidHost.Logged += line =>
            {
                if (line.StartsWith("BLE ") || line.StartsWith("MQTT ") || line.StartsWith("CRASH"))
                {
                    Console.WriteLine(line);
                }
            };
            AndroidHost.Start(typeof(PelraRio.MainApplication));
            AndroidHost.WaitIdle(10000);
            AndroidHost.Run(Print);
            string line;
            while (!AndroidHost.Ended && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                if (line == "quit")
                {
                    break;
                }
                try
                {
                    Execute(line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + e.Message);
                }
                AndroidHost.WaitIdle(10000);
                AndroidHost.Run(Print);
            }
            if (AndroidHost.Ended)
            {
                Console.WriteLine("the app has ended");
            }
            return AndroidHost.Errors.Count == 0 ? 0 : 1;
        }

        static void Execute(string[] c)
        {
            switch (c[0])
            {
                case "tap": Act(() => Find(c[1]).UserTap()); break;
                case "longtap": Act(() => Find(c[1]).UserLongTap()); break;
                case "type": Act(() => Input(Find(c[1])).UserType(c.Length > 2 ? c[2] : "")); break;
                case "item": Act(() => Item(c).UserTap()); break;
                case "longitem": Act(() => Item(c).UserLongTap()); break;
                case "menu": AndroidHost.Run(() => Menu(c[1])); break;
                case "back": AndroidHost.Back(); break;
                case "leave": AndroidHost.Leave(); break;
                case "return": AndroidHost.Return(); break;
                case "bluetooth": AndroidHost.Run(() => c[1] == "off" ? BluetoothAdapter.DefaultAdapter.Disable() : BluetoothAdapter.DefaultAdapter.Enable()); break;
                case "dialog": AndroidHost.Run(() => AndroidHost.OpenDialogs.Last().Buttons[int.Parse(c[1])].Press()); break;
                case "seek": Act(() => ((SeekBar)Find(c[1])).UserSeek(int.Parse(c[2]))); break;
                case "date": Act(() => Roots().SelectMany(Walk).OfType<DatePicker>().First().UserPick(DateTime.ParseExact(c[1], "yyyy-MM-dd", null))); break;
                case "wait": Thread.Sleep(int.Parse(c[1])); break;
                case "screen": break;
                default: throw new ArgumentException("unknown command " + c[0]);
            }
        }

        // A finger reaches only a shown, enabled view.
        static void Act(Func<bool> action)
        {
            if (!AndroidHost.Run(action))
            {
                Console.WriteLine("! nothing happened");
            }
        }

        // The views on screen: the newest dialog's, else the current activity's.
        static IEnumerable<View> Roots()
        {
            var dialog = AndroidHost.OpenDialogs.LastOrDefault();
            if (dialog?.ContentView != null)
            {
                yield return dialog.ContentView;
            }
            if (AndroidHost.CurrentActivity?.ContentView != null)
            {
                yield return AndroidHost.CurrentActivity.ContentView;
            }
        }

        static IEnumerable<View> Walk(View view)
        {
            yield return view;
            if (view is ViewGroup group)
            {
                foreach (var child in group.Children.ToArray().SelectMany(Walk))
                {
                    yield return child;
                }
            }
        }

        static View Find(string id) => Find(Roots(), id);

        static View Find(IEnumerable<View> roots, string id) =>
            roots.SelectMany(Walk).FirstOrDefault(v => v.IdName == id && v.Visibility == ViewStates.Visible)
            ?? roots.SelectMany(Walk).FirstOrDefault(v => v.IdName == id)
            ?? throw new ArgumentException("no view " + id);

        static EditText Input(View view) => view as EditText ?? Walk(view).OfType<EditText>().First();

        // LIST names the list, or a view holding it (the remotes grid has no id of its own).
        static View Item(string[] c)
        {
            var parts = c.Skip(2).SelectMany(p => p.Split(' ')).ToArray();
            var holder = Walk(Find(c[1])).OfType<RecyclerView>().First().FindViewHolderForAdapterPosition(int.Parse(parts[0]))
                ?? throw new ArgumentException("no item " + parts[0]);
            return parts.Length > 1 ? Find(new[] { holder.ItemView }, parts[1]) : holder.ItemView;
        }

        static void Menu(string id)
        {
            var activity = AndroidHost.CurrentActivity;
            if (id == "home")
            {
                Roots().SelectMany(Walk).OfType<Toolbar>().First().PerformNavigationClick();
                return;
            }
            var itemId = activity.Resources.GetIdentifier(id, "id", activity.PackageName);
            var menu = Roots().SelectMany(Walk).OfType<NavigationView>().First().Menu;
            if (!menu.PerformIdentifierAction(itemId, 0))
            {
                throw new ArgumentException("no menu item " + id);
            }
        }

        static void Print()
        {
            var activity = AndroidHost.CurrentActivity;
            Console.WriteLine($"== {activity?.GetType().Name ?? "(none)"}");
            if (activity?.ContentView != null)
            {
                PrintViews(activity.ContentView, "  ");
            }
            foreach (var dialog in AndroidHost.OpenDialogs)
            {
                Console.WriteLine($"  dialog \"{dialog.Title}\" \"{dialog.Message}\"");
                if (dialog.ContentView != null)
                {
                    PrintViews(dialog.ContentView, "    ");
                }
                Console.WriteLine("    buttons: " + string.Join(" ", dialog.Buttons.Select((b, i) => $"[{i}] {b.Text}")));
            }
            var toasts = AndroidHost.Toasts;
            for (; toastsSeen < toasts.Count; toastsSeen++)
            {
                Console.WriteLine($"  toast \"{toasts[toastsSeen]}\"");
            }
        }

        // Each view with an id, and each list's items; nothing below a hidden view.
        static void PrintViews(View view, string indent)
        {
            if (view.IdName != null)
            {
                Console.WriteLine(indent + view.Describe());
            }
            if (view.Visibility != ViewStates.Visible || view is not ViewGroup group)
            {
                return;
            }
            if (view is RecyclerView list)
            {
                foreach (var (item, i) in group.Children.Select((v, i) => (v, i)))
                {
                    var texts = Walk(item).Where(v => v.Visibility == ViewStates.Visible).OfType<TextView>().Where(t => !string.IsNullOrEmpty(t.Text));
                    Console.WriteLine($"{indent}  [{i}] " + string.Join(" ", texts.Select(t => $"{t.IdName ?? "-"}=\"{t.Text}\"")));
                }
                return;
            }
            var shown = group.Tree().ToHashSet();
            foreach (var child in group.Children.Where(shown.Contains).ToArray())
            {
                PrintViews(child, indent);
            }
        }
    }
}
