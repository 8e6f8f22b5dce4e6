// Stands in for android.widget: text views, edits, buttons, images, progress bars, layouts and list
// views with adapters, holding what the app sets that the text screen shows and drives.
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
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs());
            }
        }

        public Paint Paint { get; } = new Paint();

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        /// <summary>Colours are not shown on the text screen.</summary>
        public void SetTextColor(Color color)
        {
        }

        public void SetTextSize(Android.Util.ComplexUnitType unit, float size)
        {
            var m = Context?.Resources?.DisplayMetrics ?? Android.Content.Res.Resources.System.DisplayMetrics;
            // Only Sp is scaled (by ScaledDensity); any other unit, Dip included, is taken as
            // pixels here, unlike Android, which multiplies Dip by the display density.
            Paint.TextSize = unit == Android.Util.ComplexUnitType.Sp ? size * m.ScaledDensity : size;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public void SetSelection(int index) => SetSelection(index, index);

        /// <summary>The text screen shows no cursor; a selection outside the text is an error.</summary>
        public void SetSelection(int start, int stop)
        {
            // The selection is checked but not kept, and only a start below zero or a stop past
            // the end throws, as IndexOutOfRangeException, unlike Android, which stores the
            // selection and throws IndexOutOfBoundsException.
            if (start < 0 || stop > Text.Length)
                throw new IndexOutOfRangeException($"selection {start}..{stop} is outside the text of length {Text.Length}");
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    /// <summary>No layout of the app holds a switch; the app only names the type.</summary>
    public class Switch : Button
    {
        public Switch(Context context) : base(context)
        {
        }
    }

    /// <summary>Pictures are not shown on the text screen, so the image and its sizing keep nothing.</summary>
    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public void SetImageResource(int resId)
        {
        }

        public void SetImageBitmap(Bitmap bm)
        {
        }

        public void SetMaxWidth(int maxWidth)
        {
        }

        public void SetMaxHeight(int maxHeight)
        {
        }

        public void SetAdjustViewBounds(bool adjustViewBounds)
        {
        }

        public void SetScaleType(ScaleType scaleType)
        {
        }

        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType FitCenter = new ScaleType();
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

        public Android.Graphics.Drawables.Drawable IndeterminateDrawable { get; } = new Android.Graphics.Drawables.Drawable();

        /// <summary>
        /// The tint is dropped, unlike Android, where it colours the progress drawing.
        /// </summary>
        public Android.Content.Res.ColorStateList ProgressTintList { set { } }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            /// <summary>
            /// Gravity is dropped, unlike Android, where it places the child within the layout.
            /// </summary>
            public GravityFlags Gravity { set { } }
        }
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

    public interface IListAdapter
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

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

        /// <summary>The item as a Java object: a Java object as itself, anything else wrapped (property
        /// Instance, ToString its text).</summary>
        public override Java.Lang.Object GetItem(int position) => StandIn.JavaWrapper.Wrap(this[position]);
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context)
        {
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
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

        // How the rows are separated on the phone: nothing is drawn here.
        public Android.Graphics.Drawables.Drawable Divider { set { } }

        public int DividerHeight { set { } }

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
            ItemClick?.Invoke(this, new ItemClickEventArgs(position));
            return true;
        }
    }
}

namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Text1 = 0x01020014;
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
