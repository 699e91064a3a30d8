// Stand-in for Android.Content.Res (Resources, TypedArray, ColorStateList): values read from Resources/values*/*.xml next to the program, ids from the app's generated Resource class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources System = new Resources();

        private readonly Dictionary<int, (string type, string name)> names = new Dictionary<int, (string, string)>();
        private readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private readonly Dictionary<string, XElement> values = new Dictionary<string, XElement>();
        private bool loaded;

        // C# class names of Resource's nested classes whose aapt type name is not just the lower-cased name.
        private static readonly Dictionary<string, string> TypeNames = new Dictionary<string, string>
        {
            ["Attribute"] = "attr", ["Dimension"] = "dimen", ["Animation"] = "anim", ["Boolean"] = "bool"
        };

        private void Load()
        {
            lock (this)
            {
                if (loaded)
                {
                    return;
                }
                var app = Android.App.AndroidHost.LoadedTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
                loaded = app != null;
                foreach (var (cls, package) in new[] { (typeof(Android.Resource), "android:"), (app, "") })
                {
                    foreach (var nested in cls?.GetNestedTypes() ?? Type.EmptyTypes)
                    {
                        var type = TypeNames.TryGetValue(nested.Name, out var t) ? t : nested.Name.ToLowerInvariant();
                        foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                        {
                            var name = package == "" ? field.Name : char.ToLowerInvariant(field.Name[0]) + field.Name.Substring(1);
                            var id = (int)field.GetValue(null);
                            ids[package + type + "/" + name] = id;
                            if (type != "styleable")
                            {
                                names[id] = (type, package + name);
                            }
                        }
                    }
                }
                // Only these five framework values exist here, so any other android: color or
                // string reference throws NotFoundException, unlike Android, which ships many
                // more.
                values["color/android:white"] = new XElement("color", "#FFFFFFFF");
                values["color/android:black"] = new XElement("color", "#FF000000");
                values["color/android:transparent"] = new XElement("color", "#00000000");
                values["string/android:ok"] = new XElement("string", "OK");
                values["string/android:cancel"] = new XElement("string", "Cancel");
                var root = Path.Combine(AppContext.BaseDirectory, "Resources");
                // Only the plain values folder and the one for the current language are read, and
                // the language folder's entries replace same-named ones. Region, density, night
                // and other qualifiers that Android matches are never looked at.
                foreach (var folder in new[] { "values", "values-" + Java.Util.Locale.Default.Language })
                {
                    var dir = Path.Combine(root, folder);
                    foreach (var file in Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml").OrderBy(f => f) : Enumerable.Empty<string>())
                    {
                        foreach (var e in XDocument.Load(file).Root.Elements())
                        {
                            var kind = e.Name.LocalName;
                            var type = kind == "item" ? (string)e.Attribute("type") : kind.EndsWith("array") ? "array" : kind;
                            if (e.Attribute("name") != null && type != null)
                            {
                                values[type + "/" + (string)e.Attribute("name")] = e;
                            }
                        }
                    }
                }
            }
        }

        private XElement Find(int id, string type)
        {
            Load();
            if (!names.TryGetValue(id, out var n) || !values.TryGetValue(type + "/" + n.name, out var e))
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x") + (names.ContainsKey(id) ? " (" + names[id].type + "/" + names[id].name + ")" : "") + " has no " + type + " value");
            }
            return e;
        }

        // "@type/name" and "@android:type/name" references lead to their values.
        internal string Resolve(string raw, string type)
        {
            Load();
            for (var hops = 0; raw != null && raw.StartsWith("@") && hops < 10; hops++)
            {
                var m = Regex.Match(raw, @"^@\+?(android:)?(\w+)/(\w+)$");
                if (!m.Success || !values.TryGetValue(m.Groups[2].Value + "/" + m.Groups[1].Value + m.Groups[3].Value, out var e))
                {
                    throw new NotFoundException("No " + type + " value for " + raw);
                }
                raw = e.Value.Trim();
            }
            return raw;
        }

        // Android's string rules: whitespace collapses outside quotes, backslash escapes.
        private static string Text(XElement e)
        {
            var raw = e.Value;
            var sb = new StringBuilder();
            var quoted = false;
            for (var i = 0; i < raw.Length; i++)
            {
                var c = raw[i];
                if (c == '\\' && i + 1 < raw.Length)
                {
                    c = raw[++i];
                    sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && char.IsWhiteSpace(c))
                {
                    if (sb.Length > 0 && sb[sb.Length - 1] != ' ')
                    {
                        sb.Append(' ');
                    }
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString().Trim(' ');
        }

        private string TextOf(XElement e) => e.Value.Trim().StartsWith("@") ? Resolve(e.Value.Trim(), "string") : Text(e);

        public string GetString(int id) => TextOf(Find(id, "string"));

        public string GetText(int id) => GetString(id);

        public string GetQuantityString(int id, int quantity)
        {
            var items = Find(id, "plurals").Elements("item").ToList();
            // The form is chosen by the number alone, so 0 takes "zero" and 1 takes "one". Android
            // instead uses the locale's plural rules, where English never selects "zero" and 0
            // falls to "other".
            var wanted = quantity == 0 ? "zero" : quantity == 1 ? "one" : "other";
            var item = items.FirstOrDefault(i => (string)i.Attribute("quantity") == wanted) ?? items.First(i => (string)i.Attribute("quantity") == "other");
            return TextOf(item);
        }

        public string[] GetStringArray(int id) => Find(id, "array").Elements("item").Select(TextOf).ToArray();

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            Load();
            var m = Regex.Match(name ?? "", @"^@?\+?(?:([\w.]+):)?(?:(\w+)/)?(\w+)$");
            var package = m.Groups[1].Success ? m.Groups[1].Value : defPackage;
            var key = (package == "android" ? "android:" : "") + (m.Groups[2].Success ? m.Groups[2].Value : defType) + "/" + m.Groups[3].Value;
            return m.Success && ids.TryGetValue(key, out var id) ? id : 0;
        }

        public string GetResourceEntryName(int id) => Name(id).name.Replace("android:", "");

        public string GetResourceTypeName(int id) => Name(id).type;

        private (string type, string name) Name(int id)
        {
            Load();
            return names.TryGetValue(id, out var n) ? n : throw new NotFoundException("Unable to find resource ID #0x" + id.ToString("x"));
        }

        public float GetDimension(int id) => ParseDimension(Resolve(Find(id, "dimen").Value.Trim(), "dimen"), DisplayMetrics);

        public int GetDimensionPixelSize(int id) => ToPixelSize(GetDimension(id));

        /// <summary>
        /// A negative size becomes 1 here, whereas Android's getDimensionPixelSize keeps the sign
        /// and gives at least -1. For example, -3.2 px gives 1 here and -3 on Android.
        /// </summary>
        internal static int ToPixelSize(float px) => px == 0 ? 0 : Math.Max(1, (int)(px + 0.5f));

        internal static float ParseDimension(string text, Android.Util.DisplayMetrics metrics)
        {
            var m = Regex.Match(text ?? "", @"^\s*(-?[\d.]+)\s*(dp|dip|sp|px|pt|mm|in)?\s*$");
            if (!m.Success)
            {
                throw new NotFoundException("Not a dimension: " + text);
            }
            var v = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            switch (m.Groups[2].Value)
            {
                case "px": return v;
                // The pt, mm and in units are scaled by DensityDpi here, while Android scales them
                // by the display's xdpi.
                case "pt": return v * (int)metrics.DensityDpi / 72f;
                case "mm": return v * (int)metrics.DensityDpi / 25.4f;
                case "in": return v * (int)metrics.DensityDpi;
                case "sp": return v * metrics.ScaledDensity;
                default: return v * metrics.Density;
            }
        }

        internal int GetColorValue(int id) => ParseColor(Resolve(Find(id, "color").Value.Trim(), "color"));

        internal static int ParseColor(string text)
        {
            var hex = text.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
            {
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            }
            var v = Convert.ToUInt32(hex, 16);
            return (int)(hex.Length == 6 ? v | 0xFF000000 : v);
        }

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    // The attributes of a layout element that a styleable names, by their index in the styleable.
    public class TypedArray : Java.Lang.Object
    {
        private readonly List<(int index, string value)> found = new List<(int, string)>();
        private readonly Android.Util.DisplayMetrics metrics;

        internal TypedArray(Resources resources, Android.Util.IAttributeSet set, int[] attrs)
        {
            metrics = resources.DisplayMetrics;
            for (var index = 0; index < attrs.Length; index++)
            {
                var name = resources.GetResourceEntryName(attrs[index]);
                for (var i = 0; i < (set?.AttributeCount ?? 0); i++)
                {
                    var attrName = set.GetAttributeName(i);
                    if (attrName == name || attrName.EndsWith(":" + name))
                    {
                        found.Add((index, resources.Resolve(set.GetAttributeValue(i), "attr")));
                    }
                }
            }
        }

        public int IndexCount => found.Count;

        public int GetIndex(int at) => found[at].index;

        private string Value(int index) => found.FirstOrDefault(f => f.index == index).value;

        public float GetFloat(int index, float defValue) => Value(index) == null ? defValue : float.Parse(Value(index), CultureInfo.InvariantCulture);

        public int GetDimensionPixelSize(int index, int defValue) => Value(index) == null ? defValue : Resources.ToPixelSize(Resources.ParseDimension(Value(index), metrics));

        public void Recycle()
        {
        }
    }

    public class ColorStateList : Java.Lang.Object
    {
        private readonly int[][] states;
        private readonly int[] colors;

        public ColorStateList(int[][] states, int[] colors)
        {
            this.states = states;
            this.colors = colors;
        }

        public int DefaultColor => colors.Length == 0 ? 0 : colors[Math.Max(0, Array.FindIndex(states, s => s.Length == 0))];

        public ColorStateList WithAlpha(int alpha) => new ColorStateList(states, colors.Select(c => (c & 0xFFFFFF) | (alpha << 24)).ToArray());

        public override string ToString() => "ColorStateList #" + DefaultColor.ToString("X8");
    }
}
