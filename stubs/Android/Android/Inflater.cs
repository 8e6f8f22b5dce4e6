// Stands in for android.view.LayoutInflater: builds view trees from the app's layout XML files,
// found through the app's generated Resource class (Layout/Id constants by name).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Widget;
using StandIn;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context _context;

        internal LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Layouts.Inflate(_context, resource);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }
}

namespace StandIn
{
    using Android.Views;

    /// <summary>Layout files and ids of the app: Resource.Layout.X → Resources/layout/X.xml beside the
    /// app assembly (or 002_BraroZo/Resources found walking up), @+id/name → Resource.Id.name.</summary>
    public static class Layouts
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static Type _resource;
        static Dictionary<int, string> _layoutNames;
        static Dictionary<string, int> _ids;
        static Dictionary<string, string> _strings;

        /// <summary>The assembly holding the app's Resource class (set by Terminal.Start).</summary>
        public static Assembly App { get; set; }

        internal static void Reset()
        {
            _resource = null;
            _layoutNames = null;
            _ids = null;
            _strings = null;
        }

        static Type ResourceType
        {
            get
            {
                if (_resource != null)
                    return _resource;
                var asms = App != null ? new[] { App } : AppDomain.CurrentDomain.GetAssemblies();
                foreach (var asm in asms)
                {
                    Type[] types;
                    try { types = asm.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    _resource = types.FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null && t.Namespace != "Android");
                    if (_resource != null)
                        break;
                }
                return _resource;
            }
        }

        static Dictionary<string, int> Constants(string nested) =>
            ResourceType?.GetNestedType(nested)?.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(int))
                .ToDictionary(f => f.Name, f => (int)f.GetValue(null)) ?? new Dictionary<string, int>();

        /// <summary>The value of Resource.Id.name (new ids get a fresh number).</summary>
        internal static int IdOf(string name)
        {
            if (_ids == null)
                _ids = Constants("Id");
            if (!_ids.TryGetValue(name, out var id))
                _ids[name] = id = 0x7f0f0000 + _ids.Count + 1;
            return id;
        }

        internal static string NameOfId(int id)
        {
            if (_ids == null)
                _ids = Constants("Id");
            return _ids.FirstOrDefault(p => p.Value == id).Key;
        }

        static string LayoutName(int resource)
        {
            if (_layoutNames == null)
                _layoutNames = Constants("Layout").GroupBy(p => p.Value).ToDictionary(g => g.Key, g => g.First().Key);
            if (!_layoutNames.TryGetValue(resource, out var name))
                throw new Android.Content.Res.Resources.NotFoundException($"Resource ID #0x{resource:x}");
            return name;
        }

        /// <summary>Resources/ beside the app assembly or the program, else 002_BraroZo/Resources walking up.</summary>
        static string ResourcesDir(string sub, string file)
        {
            var starts = new List<string>();
            if (App != null && !string.IsNullOrEmpty(App.Location))
                starts.Add(Path.GetDirectoryName(App.Location));
            starts.Add(AppContext.BaseDirectory);
            foreach (var s in starts)
            {
                var p = Path.Combine(s, "Resources", sub, file);
                if (File.Exists(p))
                    return p;
            }
            starts.Add(Directory.GetCurrentDirectory());
            foreach (var s in starts)
                for (var dir = new DirectoryInfo(s); dir != null; dir = dir.Parent)
                {
                    var p = Path.Combine(dir.FullName, "002_BraroZo", "Resources", sub, file);
                    if (File.Exists(p))
                        return p;
                }
            return null;
        }

        static string FindLayout(string name) =>
            ResourcesDir("layout", name + ".xml") ?? ResourcesDir("layout", name.ToLowerInvariant() + ".xml")
            ?? throw new FileNotFoundException("layout file not found: Resources/layout/" + name + ".xml");

        internal static View Inflate(Context context, int resource)
        {
            var doc = XDocument.Load(FindLayout(LayoutName(resource)));
            return Build(context, doc.Root);
        }

        static View Build(Context ctx, XElement e)
        {
            string tag = e.Name.LocalName;
            if (tag == "include")
            {
                var layout = (string)e.Attribute("layout");
                var inc = XDocument.Load(FindLayout(layout.Substring(layout.IndexOf('/') + 1)));
                return Build(ctx, inc.Root);
            }
            View v = Create(ctx, tag.Substring(tag.LastIndexOf('.') + 1));
            var id = (string)e.Attribute(A + "id");
            if (id != null)
            {
                var name = id.Substring(id.IndexOf('/') + 1);
                v.IdName = name;
                v.Id = id.StartsWith("@android:") ? AndroidId(name) : IdOf(name);
            }
            v.LayoutParameters = new LinearLayout.LayoutParams(Size((string)e.Attribute(A + "layout_width")),
                Size((string)e.Attribute(A + "layout_height")));
            switch ((string)e.Attribute(A + "visibility"))
            {
                case "gone": v.Visibility = Android.Views.ViewStates.Gone; break;
                case "invisible": v.Visibility = Android.Views.ViewStates.Invisible; break;
            }
            if ((string)e.Attribute(A + "enabled") == "false")
                v.Enabled = false;
            if (v is TextView tv)
            {
                var text = Text((string)e.Attribute(A + "text"));
                if (text != null)
                    tv.Text = text;
                tv.Hint = Text((string)e.Attribute(A + "hint"));
            }
            if (v is CompoundButton cb && (string)e.Attribute(A + "checked") == "true")
                cb.Checked = true;
            if (v is ProgressBar pb)
            {
                if (int.TryParse((string)e.Attribute(A + "max"), out var max)) pb.Max = max;
                if (int.TryParse((string)e.Attribute(A + "progress"), out var pr)) pb.Progress = pr;
                if ((string)e.Attribute(A + "indeterminate") == "false" || ((string)e.Attribute("style"))?.Contains("Horizontal") == true)
                    pb.Indeterminate = false;
            }
            if (v is LinearLayout ll && (string)e.Attribute(A + "orientation") == "vertical")
                ll.Orientation = Orientation.Vertical;
            if (v is Android.Views.ViewGroup g)
                foreach (var c in e.Elements())
                    g.AddView(Build(ctx, c));
            return v;
        }

        static View Create(Context ctx, string tag)
        {
            switch (tag)
            {
                case "LinearLayout": return new LinearLayout(ctx);
                case "RelativeLayout": return new RelativeLayout(ctx);
                case "TextView": return new TextView(ctx);
                case "EditText": case "AutoCompleteTextView": return new EditText(ctx);
                case "Button": case "ImageButton": return new Button(ctx);
                case "Switch": case "SwitchCompat": return new Switch(ctx);
                case "CheckBox": return new CheckBox(ctx);
                case "ImageView": return new ImageView(ctx);
                case "ProgressBar": return new ProgressBar(ctx);
                case "ListView": return new ListView(ctx);
                case "View": case "Space": return new Android.Views.View(ctx);
                default: return new FrameLayout(ctx);
            }
        }

        static int AndroidId(string name) =>
            typeof(Android.Resource.Id).GetFields().FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
                is FieldInfo f ? (int)f.GetValue(null) : IdOf("android:" + name);

        static int Size(string s)
        {
            if (s == null || s == "wrap_content")
                return Android.Views.ViewGroup.LayoutParams.WrapContent;
            if (s == "match_parent" || s == "fill_parent")
                return Android.Views.ViewGroup.LayoutParams.MatchParent;
            var num = new string(s.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            if (!double.TryParse(num, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d))
                return Android.Views.ViewGroup.LayoutParams.WrapContent;
            var m = Android.Content.Res.Resources.System.DisplayMetrics;
            return (int)Math.Round(s.EndsWith("dp") || s.EndsWith("dip") ? d * m.Density : s.EndsWith("sp") ? d * m.ScaledDensity : d);
        }

        /// <summary>Literal text, or @string/name from Resources/values/strings.xml.</summary>
        static string Text(string s)
        {
            if (s == null || !s.StartsWith("@string/"))
                return s;
            if (_strings == null)
            {
                _strings = new Dictionary<string, string>();
                var path = ResourcesDir("values", "strings.xml");
                if (path != null)
                    foreach (var e in XDocument.Load(path).Root.Elements("string"))
                        _strings[(string)e.Attribute("name")] = e.Value;
            }
            return _strings.TryGetValue(s.Substring(8), out var v) ? v : s;
        }
    }
}

namespace Android.Content.Res
{
    public partial class Resources
    {
        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}
