// Stand-in for Android.Util (Log, DisplayMetrics, the layout attribute set) and the app's resource table lookup.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Util
{
    public static class Log
    {
        static int Write(string level, string tag, string format, object[] args)
        {
            var text = args == null || args.Length == 0 ? format : string.Format(format, args);
            // Output goes to standard error, and only when the ANDROID_LOG environment variable is
            // set, unlike Android, which sends each call to logcat.
            if (Environment.GetEnvironmentVariable("ANDROID_LOG") != null) Console.Error.WriteLine($"{level}/{tag}: {text}");
            return text.Length;
        }

        public static int Debug(string tag, string format, params object[] args) => Write("D", tag, format, args);
        public static int Error(string tag, string format, params object[] args) => Write("E", tag, format, args);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// These are fixed values for a 360 by 640 screen at 160 dpi, whereas Android fills them
        /// from the device's display.
        /// </summary>
        public float Density { get; set; } = 1f;
        public float ScaledDensity { get; set; } = 1f;
        public int WidthPixels { get; set; } = 360;
        public int HeightPixels { get; set; } = 640;
        public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.Medium;
    }

    public enum DisplayMetricsDensity { Medium = 160 }

    public partial interface IAttributeSet
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceURI, string name);
    }

    // The attributes of one element of a layout file; names without their prefix, as Android reports them.
    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        public const string AndroidNs = "http://schemas.android.com/apk/res/android";
        readonly XAttribute[] attrs;

        public XmlAttributeSet(XElement element)
        {
            attrs = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();
        }

        public int AttributeCount => attrs.Length;
        public string GetAttributeName(int index) => attrs[index].Name.LocalName;
        public string GetAttributeValue(int index) => attrs[index].Value;
        public string GetAttributeValue(string namespaceURI, string name) => attrs.FirstOrDefault(a => a.Name.LocalName == name && (namespaceURI == null || a.Name.NamespaceName == namespaceURI))?.Value;

        // An android: attribute.
        public string this[string name] => GetAttributeValue(AndroidNs, name);
    }

    // The app's generated Resource class (found by reflection: the type named Resource with a nested Layout) and its files.
    internal static class AppResources
    {
        static Type resource;
        static readonly Dictionary<string, Dictionary<string, int>> ids = new Dictionary<string, Dictionary<string, int>>();
        static readonly Dictionary<string, Dictionary<int, string>> names = new Dictionary<string, Dictionary<int, string>>();

        static Type Resource => resource ??= AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => a != typeof(AppResources).Assembly && !a.IsDynamic)
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
            .FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);

        // kind is the nested class name: Layout, Id, String, Drawable, Color, Menu, Attribute...
        static Dictionary<string, int> Table(string kind)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(kind, out var table) && Resource != null)
                {
                    table = new Dictionary<string, int>();
                    var nested = Resource.GetNestedType(kind);
                    foreach (var f in nested?.GetFields(BindingFlags.Public | BindingFlags.Static) ?? new FieldInfo[0])
                    {
                        if (f.FieldType == typeof(int))
                        {
                            table[f.Name] = (int)f.GetValue(null);
                        }
                    }
                    ids[kind] = table;
                    names[kind] = table.GroupBy(p => p.Value).ToDictionary(g => g.Key, g => g.First().Key);
                }
                return table ?? new Dictionary<string, int>();
            }
        }

        public static int? Id(string kind, string name) => Table(kind).TryGetValue(name, out var id) ? id : (int?)null;

        public static string Name(string kind, int id)
        {
            Table(kind);
            lock (ids)
            {
                return names.TryGetValue(kind, out var t) && t.TryGetValue(id, out var n) ? n : null;
            }
        }

        static readonly Dictionary<string, string> kinds = new Dictionary<string, string>
        {
            ["id"] = "Id", ["string"] = "String", ["layout"] = "Layout", ["drawable"] = "Drawable", ["mipmap"] = "Mipmap",
            ["color"] = "Color", ["menu"] = "Menu", ["dimen"] = "Dimension", ["style"] = "Style", ["array"] = "Array", ["attr"] = "Attribute"
        };

        // "@+id/x", "@id/x", "@string/x" -> its id (null when it is no reference or unknown).
        public static int? Reference(string value)
        {
            // Framework references such as @android:string/x give null here, unlike Android, which
            // resolves them against the framework's own resources.
            if (value == null || !value.StartsWith("@") || value.StartsWith("@android:"))
            {
                return null;
            }
            var parts = value.TrimStart('@', '+').Split('/');
            return parts.Length == 2 && kinds.TryGetValue(parts[0], out var kind) ? Id(kind, parts[1]) : null;
        }

        // Resources/<folder>/<name>.xml next to the program, by the Resource name of the id.
        public static XDocument Xml(string folder, string kind, int id)
        {
            var name = Name(kind, id);
            if (name == null)
            {
                return null;
            }
            // Layout and menu XML is read as plain text from the Resources folder beside the
            // program, whereas Android reads it compiled from the app package.
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", folder);
            var path = Path.Combine(dir, name + ".xml");
            if (!File.Exists(path))
            {
                path = Path.Combine(dir, name.ToLowerInvariant() + ".xml");
            }
            return File.Exists(path) ? XDocument.Load(path) : null;
        }
    }
}
