// Stands in for android.widget: text views, edits, buttons, images, progress bars, layouts, list
// views with adapters and toasts, holding what the app sets so the text screen can show and drive it.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        string _text = "";

        public TextView(Context context) : base(context)
        {
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(_text));
            }
        }

        public string Hint { get; set; }

        public Color CurrentTextColor { get; private set; } = Color.Black;

        public float TextSize => Paint.TextSize;

        public Paint Paint { get; } = new Paint();

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public void SetTextColor(Color color) => CurrentTextColor = color;

        public void SetText(string text) => Text = text;

        public void SetTextSize(Android.Util.ComplexUnitType unit, float size)
        {
            var m = Context?.Resources?.DisplayMetrics ?? Android.Content.Res.Resources.System.DisplayMetrics;
            Paint.TextSize = unit == Android.Util.ComplexUnitType.Sp ? size * m.ScaledDensity
                : unit == Android.Util.ComplexUnitType.Dip ? size * m.Density : size;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public int SelectionStart { get; private set; }

        public int SelectionEnd { get; private set; }

        public void SetSelection(int index) => SetSelection(index, index);

        public void SetSelection(int start, int stop)
        {
            if (start < 0 || stop > Text.Length)
                throw new IndexOutOfRangeException($"setSpan ({start} ... {stop}) ends beyond length {Text.Length}");
            SelectionStart = start;
            SelectionEnd = stop;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        bool _checked;

        public CompoundButton(Context context) : base(context)
        {
            Click += (s, e) => Checked = !Checked;
        }

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                CheckedChange?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CheckedChange;
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public int ImageResource { get; private set; }

        public Bitmap ImageBitmap { get; private set; }

        public int MaxWidth { get; private set; } = int.MaxValue;

        public int MaxHeight { get; private set; } = int.MaxValue;

        public bool AdjustViewBounds { get; private set; }

        public ScaleType Scale { get; private set; } = ScaleType.FitCenter;

        public void SetImageResource(int resId) => ImageResource = resId;

        public void SetImageBitmap(Bitmap bm) => ImageBitmap = bm;

        public void SetMaxWidth(int maxWidth) => MaxWidth = maxWidth;

        public void SetMaxHeight(int maxHeight) => MaxHeight = maxHeight;

        public void SetAdjustViewBounds(bool adjustViewBounds) => AdjustViewBounds = adjustViewBounds;

        public void SetScaleType(ScaleType scaleType) => Scale = scaleType;

        public sealed class ScaleType : Java.Lang.Object
        {
            readonly string _name;

            ScaleType(string name)
            {
                _name = name;
            }

            public static readonly ScaleType Center = new ScaleType("CENTER");
            public static readonly ScaleType CenterCrop = new ScaleType("CENTER_CROP");
            public static readonly ScaleType CenterInside = new ScaleType("CENTER_INSIDE");
            public static readonly ScaleType FitCenter = new ScaleType("FIT_CENTER");
            public static readonly ScaleType FitXy = new ScaleType("FIT_XY");

            public override string ToString() => _name;
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public int Max { get; set; } = 100;

        public int Progress { get; set; }

        public bool Indeterminate { get; set; } = true;

        public Android.Graphics.Drawables.Drawable IndeterminateDrawable { get; set; } = new Android.Graphics.Drawables.Drawable();

        public Android.Content.Res.ColorStateList ProgressTintList { get; set; }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public Orientation Orientation { get; set; }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public GravityFlags Gravity { get; set; }

            public float Weight { get; set; }
        }
    }

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public interface IListAdapter
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        /// <summary>The item as a Java object: a string as itself, anything else wrapped (property Instance).</summary>
        public override Java.Lang.Object GetItem(int position) => StandIn.JavaWrapper.Wrap(this[position]);
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context)
        {
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class ListView : AdapterView
    {
        readonly Dictionary<int, View> _rows = new Dictionary<int, View>();
        IListAdapter _adapter;

        public ListView(Context context) : base(context)
        {
        }

        public IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter is BaseAdapter old)
                    old.Changed -= ClearRows;
                _adapter = value;
                ClearRows();
                if (_adapter is BaseAdapter b)
                    b.Changed += ClearRows;
            }
        }

        public Android.Graphics.Drawables.Drawable Divider { get; set; }

        public int DividerHeight { get; set; }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public Java.Lang.Object GetItemAtPosition(int position) => _adapter?.GetItem(position);

        void ClearRows() => _rows.Clear();

        /// <summary>The row views as the list would lay them out now (recycled views offered back).</summary>
        internal List<View> Rows()
        {
            var res = new List<View>();
            int n = _adapter?.Count ?? 0;
            for (int i = 0; i < n; i++)
            {
                _rows.TryGetValue(i, out var old);
                var v = _adapter.GetView(i, old, this);
                if (v != null)
                {
                    v.ParentGroup = this;
                    _rows[i] = v;
                }
                res.Add(v);
            }
            return res;
        }

        internal bool PerformItemClick(int position)
        {
            if (_adapter == null || position < 0 || position >= _adapter.Count)
                return false;
            _rows.TryGetValue(position, out var row);
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, row, position, _adapter.GetItemId(position)));
            return true;
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        readonly string _text;

        Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => StandIn.DeviceOutput.Note("[toast] " + _text);
    }
}

namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Text1 = 0x01020014;
            public const int Text2 = 0x01020015;
        }
    }
}

namespace StandIn
{
    /// <summary>How an adapter item travels as a Java object.</summary>
    internal sealed class JavaWrapper : Java.Lang.Object
    {
        JavaWrapper(object instance)
        {
            Instance = instance;
        }

        public object Instance { get; }

        public static Java.Lang.Object Wrap(object value) =>
            value == null ? null : value as Java.Lang.Object ?? new JavaWrapper(value);

        public override string ToString() => Instance?.ToString();
    }
}
