/*
 * A settings row that lays out a header and a comment on the left, an optional value, and an arrow
 * or checkbox on the right, with panels below it. Bindable property callbacks push text into the
 * inner labels. A TypeView change, IsShowInfoExValue and AddValues all call Redraw, which
 * recomputes the glyph and which panels are visible from the current type and state. A tap
 * anywhere on the row goes through OnClick, which toggles the checkbox or the nested-control panel
 * before it raises Clicked.
 */
using System;
using Xamarin.Forms;

namespace BraroZo.Controls
{
    /// <summary>
    /// Вид строки настроек: Arrow - переход дальше, ArrowEx - раскрывает вложенные элементы,
    /// Check - флажок, Command - команда без значка.
    /// </summary>
    public enum TypeViewCtrlInf
    {
        Arrow,
        ArrowEx,
        Check,
        Command
    }

    /// <summary>
    /// Строка настроек: заголовок, пояснение, значение справа и значок вида. Касание строки
    /// вызывает OnClick: флажок переключается, ArrowEx раскрывает/скрывает вложенные элементы,
    /// затем - Clicked.
    /// </summary>
    public class CtrlInf : ContentView
    {
        /// <summary>
        /// The label only updates through this callback, so setting _header.Text directly would
        /// drift away from HeaderText.
        /// </summary>
        public static readonly BindableProperty HeaderTextProperty =
            BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(CtrlInf), null,
                propertyChanged: (bindable, oldVal, newVal) => ((CtrlInf)bindable)._header.Text = (string)newVal);

        public static readonly BindableProperty CommentTextProperty =
            BindableProperty.Create(nameof(CommentText), typeof(string), typeof(CtrlInf), null,
                propertyChanged: (bindable, oldVal, newVal) => ((CtrlInf)bindable)._comment.Text = (string)newVal);

        /// <summary>
        /// Assigning the default Arrow never fires this callback, which is why the constructor ends
        /// with its own Redraw.
        /// </summary>
        public static readonly BindableProperty TypeViewProperty =
            BindableProperty.Create(nameof(TypeView), typeof(TypeViewCtrlInf), typeof(CtrlInf), TypeViewCtrlInf.Arrow,
                propertyChanged: (bindable, oldVal, newVal) => ((CtrlInf)bindable).Redraw());

        private const string ArrowClosed = "›";
        private const string ArrowOpened = "˅";

        private readonly LabelEx _header;
        private readonly LabelEx _comment;
        private readonly LabelEx _value;
        private readonly LabelEx _arrow;
        private readonly CheckBox _check;
        private readonly StackLayout _values;
        private readonly StackLayout _controls;
        /// <summary>
        /// A plain field, not bindable. It takes effect only through the IsShowInfoExValue setter,
        /// which redraws.
        /// </summary>
        private bool _isShowInfoExValue;

        private BaseControl BaseControl => MainActivity.BaseControl;

        public CtrlInf()
        {
            BackgroundColor = BaseControl.EditColor;
            // Example: with MinSizeEdit 48 the padding is 12 horizontally and 8 vertically.
            Padding = new Thickness(BaseControl.MinSizeEdit / 4, BaseControl.MinSizeEdit / 6);

            _header = new LabelEx { TextSizeIndex = 2, FontAttributes = FontAttributes.Bold };
            _comment = new LabelEx { TextSizeIndex = 4, TextColor = BaseControl.TaskParamColor };
            _value = new LabelEx
            {
                TextSizeIndex = 3,
                TextColor = BaseControl.ActiveTextColor,
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center
            };
            _arrow = new LabelEx { TextSizeIndex = -1, Text = ArrowClosed, VerticalOptions = LayoutOptions.Center };
            // InputTransparent lets a tap on the box reach the row's recognizer, so the toggle
            // happens only in OnClick, together with Clicked.
            _check = new CheckBox
            {
                Color = BaseControl.ColorMustard,
                InputTransparent = true,
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center
            };
            // Stays hidden until Redraw finds added values with IsShowInfoExValue on.
            _values = new StackLayout { Orientation = StackOrientation.Horizontal, IsVisible = false };
            // Within this class, only a tap on an ArrowEx row makes this panel visible.
            _controls = new StackLayout { IsVisible = false };

            // The star column takes the remaining width, and the value and glyph columns size to
            // their content.
            var grid = new Grid
            {
                ColumnSpacing = BaseControl.MinSizeEdit / 4,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            grid.Children.Add(new StackLayout { Spacing = 0, Children = { _header, _comment } }, 0, 0);
            grid.Children.Add(_value, 1, 0);
            grid.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _arrow, _check } }, 2, 0);

            // The main row comes first, then the added values, then the nested controls.
            Content = new StackLayout { Spacing = 2, Children = { grid, _values, _controls } };

            var tap = new TapGestureRecognizer();
            tap.Tapped += OnClick;
            GestureRecognizers.Add(tap);

            // Sets the initial glyph and checkbox visibility for the default Arrow type.
            Redraw();
        }

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        public string CommentText
        {
            get => (string)GetValue(CommentTextProperty);
            set => SetValue(CommentTextProperty, value);
        }

        public TypeViewCtrlInf TypeView
        {
            get => (TypeViewCtrlInf)GetValue(TypeViewProperty);
            set => SetValue(TypeViewProperty, value);
        }

        /// <summary>
        /// Значение справа от заголовка; пустое не показывается.
        /// </summary>
        public string ValueText
        {
            get => _value.Text;
            set
            {
                _value.Text = value;
                // Null or empty hides the value, so its auto-width column collapses.
                _value.IsVisible = !string.IsNullOrEmpty(value);
            }
        }

        public bool IsChecked
        {
            get => _check.IsChecked;
            // Sets the box directly and does not raise Clicked; only a tap raises it.
            set => _check.IsChecked = value;
        }

        /// <summary>
        /// Показывать под заголовком добавленные значения (AddValues).
        /// </summary>
        public bool IsShowInfoExValue
        {
            get => _isShowInfoExValue;
            set
            {
                _isShowInfoExValue = value;
                Redraw();
            }
        }

        /// <summary>
        /// Добавляет элемент, раскрываемый касанием строки (ArrowEx).
        /// </summary>
        public void AddControls(View view)
        {
            // Added views stay hidden until an ArrowEx row is tapped.
            _controls.Children.Add(view);
        }

        /// <summary>
        /// Добавляет значение под заголовком; null убирает все значения.
        /// </summary>
        public void AddValues(View view)
        {
            if (view == null)
                _values.Children.Clear();
            else
                _values.Children.Add(view);
            // Redraws so the values panel appears or hides as its child count changes.
            Redraw();
        }

        protected virtual void OnClick(object sender, EventArgs e)
        {
            // A disabled row ignores taps entirely and raises no Clicked.
            if (!IsEnabled)
                return;
            if (TypeView == TypeViewCtrlInf.Check)
                IsChecked = !IsChecked;
            else if (TypeView == TypeViewCtrlInf.ArrowEx)
            {
                _controls.IsVisible = !_controls.IsVisible;
                Redraw();
            }
            // Raised after the state change, so handlers read the new IsChecked or panel state. It
            // fires for every TypeView, including Arrow and Command.
            Clicked?.Invoke(this, EventArgs.Empty);
        }

        private void Redraw()
        {
            var type = TypeView;
            _arrow.IsVisible = type == TypeViewCtrlInf.Arrow || type == TypeViewCtrlInf.ArrowEx;
            // The opened glyph appears only for ArrowEx while the nested panel is visible.
            _arrow.Text = type == TypeViewCtrlInf.ArrowEx && _controls.IsVisible ? ArrowOpened : ArrowClosed;
            _check.IsVisible = type == TypeViewCtrlInf.Check;
            // Both conditions are required: with no values, or with the flag off, the panel stays
            // hidden.
            _values.IsVisible = _isShowInfoExValue && _values.Children.Count > 0;
        }

        public event EventHandler Clicked;
    }
}
