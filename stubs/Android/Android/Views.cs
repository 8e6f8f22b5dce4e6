// Stands in for android.view: views with ids, visibility, layout params, click/touch listeners,
// view groups and dialog windows (the layout inflater is in Inflater.cs).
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
        Center
    }

    public enum GravityFlags
    {
        Center, Right
    }

    [Flags]
    public enum WindowManagerFlags
    {
        NotFocusable = 1, KeepScreenOn = 2, AltFocusableIm = 4
    }

    public enum SoftInput
    {
        StateVisible, StateAlwaysVisible
    }

    public enum MotionEventActions
    {
        Down, Up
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

        // How the view is drawn: nothing is drawn here, so these keep nothing.
        public Drawable Background { set { } }

        public TextAlignment TextAlignment { set { } }

        public void SetBackgroundColor(Android.Graphics.Color color)
        {
        }

        public void SetBackground(Drawable background)
        {
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void SetMinimumWidth(int minWidth)
        {
        }

        public void SetMinimumHeight(int minHeight)
        {
        }

        public event EventHandler Click;

        internal bool HasClick => Click != null;

        internal bool HasTouch => _touch != null;

        public void SetOnTouchListener(IOnTouchListener listener) => _touch = listener;

        /// <summary>The text screen has no focus to move; the view takes it.</summary>
        public bool RequestFocus() => true;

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
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        internal IReadOnlyList<View> Children => _children;

        /// <summary>A child of the layout being inflated.</summary>
        internal void AddView(View child)
        {
            _children.Add(child);
            child.ParentGroup = this;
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
            public const int WrapContent = -2;

            // Sizes and margins place the view when it is drawn: nothing is drawn here.
            public LayoutParams(int width, int height)
            {
            }

            public int Width { set { } }
            public int Height { set { } }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int TopMargin { set { } }

            public void SetMargins(int left, int top, int right, int bottom)
            {
            }
        }
    }

    /// <summary>A dialog's window on the phone's screen (size, background, keyboard, screen-on): the
    /// text screen shows the dialog's views whatever its window is, so it keeps nothing.</summary>
    public class Window : Java.Lang.Object
    {
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
        }

        public void SetSoftInputMode(SoftInput mode)
        {
        }

        public void SetBackgroundDrawable(Drawable drawable)
        {
        }

        public void SetLayout(int width, int height)
        {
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
    }
}
