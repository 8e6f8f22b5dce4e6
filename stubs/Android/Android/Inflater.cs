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

        /// <summary>The view tree of a layout file; the app always inflates without a parent (root null).</summary>
        public View Inflate(int resource, ViewGroup root) => Layouts.Inflate(_context, resource);
    }
}

namespace StandIn
{
    using Android.Views;

    /// <summary>Layout files and ids of the app: Resource.Layout.X → Resources/layout/X.xml beside the
    /// app assembly (the app's project copies them there), @+id/name → Resource.Id.name.</summary>
    public static class Layouts
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static Dictionary<int, string> _layoutNames;
        static Dictionary<string, int> _ids;

        /// <summary>The assembly holding the app's Resource class (set by Terminal.Start).</summary>
        public static Assembly App { get; set; }

        internal static void Reset()
        {
            _layoutNames = null;
            _ids = null;
        }

        static Dictionary<string, int> Constants(string nested) =>
            App.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null)
                .GetNestedType(nested).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(int))
                .ToDictionary(f => f.Name, f => (int)f.GetValue(null));

        /// <summary>The value of Resource.Id.name (ids the code does not use get a fresh number).</summary>
        internal static int IdOf(string name)
        {
            if (_ids == null)
                _ids = Constants("Id");
            if (!_ids.TryGetValue(name, out var id))
                _ids[name] = id = 0x7f0f0000 + _ids.Count + 1;
            return id;
        }

        static string LayoutName(int resource)
        {
            if (_layoutNames == null)
                _layoutNames = Constants("Layout").ToDictionary(p => p.Value, p => p.Key);
            if (!_layoutNames.TryGetValue(resource, out var name))
                throw new Android.Content.Res.Resources.NotFoundException($"Resource ID #0x{resource:x}");
            return name;
        }

        internal static View Inflate(Context context, int resource)
        {
            var path = Path.Combine(Path.GetDirectoryName(App.Location), "Resources", "layout", LayoutName(resource) + ".xml");
            return Build(context, XDocument.Load(path).Root);
        }

        /// <summary>The view of an element and its children: what the layouts of the app set (ids, texts,
        /// a horizontal progress bar); sizes, margins and gravity are for drawing, which is not done here.</summary>
        static View Build(Context ctx, XElement e)
        {
            View v = Create(ctx, e.Name.LocalName);
            var id = (string)e.Attribute(A + "id");
            if (id != null)
            {
                v.IdName = id.Substring(id.IndexOf('/') + 1);
                v.Id = IdOf(v.IdName);
            }
            // every view gets layout params from its parent layout
            v.LayoutParameters = new LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent,
                Android.Views.ViewGroup.LayoutParams.WrapContent);
            if (v is TextView tv && (string)e.Attribute(A + "text") is string text)
                tv.Text = text;
            if (v is ProgressBar pb && ((string)e.Attribute("style"))?.Contains("Horizontal") == true)
                pb.Indeterminate = false;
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
                case "TextView": return new TextView(ctx);
                case "EditText": return new EditText(ctx);
                case "Button": return new Button(ctx);
                case "ImageView": return new ImageView(ctx);
                case "ProgressBar": return new ProgressBar(ctx);
                case "ListView": return new ListView(ctx);
                case "View": return new Android.Views.View(ctx);
                default: throw new InvalidOperationException("no stand-in view for <" + tag + "> of the layout");
            }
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
