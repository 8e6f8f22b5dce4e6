// Stands in for android.view: views with ids, visibility, layout params, click/touch listeners,
// view groups, the layout inflater (reads the app's layout XML files) and dialog windows.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum TextAlignment
    {
        Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4, ViewStart = 5, ViewEnd = 6
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Top = 48, Bottom = 80,
        Center = 17, Start = 8388611, End = 8388613, FillHorizontal = 7, FillVertical = 112, Fill = 119
    }

    [Flags]
    public enum WindowManagerFlags
    {
        AllowLockWhileScreenOn = 1, DimBehind = 2, NotFocusable = 8, NotTouchable = 16, KeepScreenOn = 128,
        Fullscreen = 1024, AltFocusableIm = 131072
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0, StateUnchanged = 1, StateHidden = 2, StateAlwaysHidden = 3, StateVisible = 4,
        StateAlwaysVisible = 5, AdjustResize = 16, AdjustPan = 32
    }

    public enum MotionEventActions
    {
        Down = 0, Up = 1, Move = 2, Cancel = 3
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action)
        {
            Action = action;
        }

        public MotionEventActions Action { get; }
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        IOnTouchListener _touch;

        public View(Context context)
        {
            Context = context;
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public Context Context { get; }

        public int Id { get; set; } = NoId;

        /// <summary>The @+id name from the layout file.</summary>
        internal string IdName { get; set; }

        internal ViewGroup ParentGroup { get; set; }

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Drawable Background { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public int MinimumWidth { get; private set; }

        public int MinimumHeight { get; private set; }

        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        public bool IsFocused { get; private set; }

        public event EventHandler Click;

        internal bool HasClick => Click != null;

        internal bool HasTouch => _touch != null;

        public void SetBackgroundColor(Android.Graphics.Color color) => Background = new ColorDrawable(color);

        public void SetBackground(Drawable background) => Background = background;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom;
        }

        public void SetMinimumWidth(int minWidth) => MinimumWidth = minWidth;

        public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;

        public void SetOnTouchListener(IOnTouchListener listener) => _touch = listener;

        public bool RequestFocus()
        {
            IsFocused = true;
            return true;
        }

        public bool PerformClick()
        {
            if (Click == null)
                return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        /// <summary>A finger press and release: the touch listener, then a click if it did not consume them.</summary>
        internal bool Touch()
        {
            if (!Enabled)
                return false;
            bool consumed = false;
            if (_touch != null)
            {
                consumed = _touch.OnTouch(this, new MotionEvent(MotionEventActions.Down));
                consumed |= _touch.OnTouch(this, new MotionEvent(MotionEventActions.Up));
            }
            if (!consumed)
                consumed = PerformClick();
            return consumed;
        }

        public View FindViewById(int id) => Find(id);

        public T FindViewById<T>(int id) where T : View => Find(id) as T;

        internal virtual View Find(int id) => Id == id ? this : null;

        /// <summary>Shown: this view and every parent visible.</summary>
        internal bool IsShown
        {
            get
            {
                for (View v = this; v != null; v = v.ParentGroup)
                    if (v.Visibility != ViewStates.Visible)
                        return false;
                return true;
            }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        internal IReadOnlyList<View> Children => _children;

        public void AddView(View child)
        {
            child.ParentGroup?.RemoveView(child);
            _children.Add(child);
            child.ParentGroup = this;
        }

        public void RemoveView(View child)
        {
            if (_children.Remove(child))
                child.ParentGroup = null;
        }

        public void RemoveAllViews()
        {
            foreach (var c in _children)
                c.ParentGroup = null;
            _children.Clear();
        }

        internal override View Find(int id)
        {
            if (Id == id)
                return this;
            foreach (var c in _children)
            {
                var r = c.Find(id);
                if (r != null)
                    return r;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom;
            }
        }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; } = WindowManagerFlags.NotFocusable | WindowManagerFlags.AltFocusableIm;
        public SoftInput SoftInputMode { get; private set; }
        public int Width { get; private set; } = ViewGroup.LayoutParams.WrapContent;
        public int Height { get; private set; } = ViewGroup.LayoutParams.WrapContent;
        public Drawable BackgroundDrawable { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
        public void SetBackgroundDrawable(Drawable drawable) => BackgroundDrawable = drawable;

        public void SetLayout(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
