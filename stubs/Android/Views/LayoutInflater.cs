// Stand-in for Android.Views.LayoutInflater: builds views from Resources/layout/<name>.xml next to the program.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    public class InflateException : Exception
    {
        public InflateException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();

        // Java packages whose Xamarin namespace is spelt otherwise.
        static readonly (string Java, string Net)[] packages = { ("android.support.constraint.", "Android.Support.Constraints.") };

        protected LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>
        /// Each call builds a new inflater, unlike Android, which returns the context's layout
        /// inflater service.
        /// </summary>
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var element = Layout(resource);
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                {
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                }
                AddChildren(element, root);
                return root;
            }
            var view = Create(element);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        static XElement Layout(int resource) => AppResources.Xml("layout", "Layout", resource)?.Root
            ?? throw new InflateException($"Layout resource ID #0x{resource:x} ({AppResources.Name("Layout", resource)}) not found");

        View Create(XElement element)
        {
            var name = element.Name.LocalName;
            var attrs = new XmlAttributeSet(element);
            View view;
            try
            {
                view = (View)Activator.CreateInstance(ViewType(name, element.HasElements), Context, attrs);
            }
            catch (TargetInvocationException e)
            {
                throw new InflateException($"Error inflating class {name}", e.InnerException);
            }
            // Attributes are applied after the constructor has returned, so a subclass constructor
            // sees none of them, unlike Android views, which read them inside the constructor.
            view.ReadAttributes(attrs);
            if (view is ViewGroup group)
            {
                AddChildren(element, group);
            }
            return view;
        }

        void AddChildren(XElement element, ViewGroup parent)
        {
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName == "include")
                {
                    var include = new XmlAttributeSet(child);
                    var layout = Layout(AppResources.Reference(include.GetAttributeValue(null, "layout")) ?? 0);
                    if (layout.Name.LocalName == "merge")
                    {
                        AddChildren(layout, parent);
                        continue;
                    }
                    var view = Create(layout);
                    view.Id = AppResources.Reference(include["id"]) ?? view.Id;
                    view.Visibility = include["visibility"] == null ? view.Visibility : include["visibility"] == "gone" ? ViewStates.Gone : include["visibility"] == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                    parent.AddView(view);
                }
                else if (child.Name.LocalName != "requestFocus")
                {
                    parent.AddView(Create(child));
                }
            }
        }

        // TextView -> Android.Widget.TextView (or Android.Views.View); a.b.C -> the loaded type named so, case aside.
        static Type ViewType(string name, bool hasChildren)
        {
            var type = types.GetOrAdd(name, n =>
            {
                var candidates = n.Contains('.')
                    ? new[] { packages.Aggregate(n, (s, p) => s.StartsWith(p.Java) ? p.Net + s.Substring(p.Java.Length) : s) }
                    : new[] { "Android.Widget." + n, "Android.Views." + n };
                return candidates.SelectMany(c => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).Select(a => a.GetType(c, false, true)))
                    .FirstOrDefault(t => t != null && typeof(View).IsAssignableFrom(t));
            });
            if (type == null && (!name.Contains('.') || name.StartsWith("android.")))
            {
                // A framework view the stand-in does not model: a plain view or group keeps the layout usable.
                return hasChildren ? typeof(Android.Widget.FrameLayout) : typeof(View);
            }
            return type ?? throw new InflateException($"Error inflating class {name}: no such view type");
        }
    }
}
