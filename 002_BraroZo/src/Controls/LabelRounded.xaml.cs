/*
 * Shows text inside a rounded frame whose corner radius and side padding follow the size of the
 * label's text. Text, TextColor and BackgroundColor are bindable properties that copy each new
 * value into the inner label or frame. TextSizeIndex lives on the inner label and triggers Redraw
 * whenever it is set. Redraw computes the radius itself and takes the padding from the virtual
 * GetBorderData, which subclasses override to change the horizontal spacing.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelRounded : ContentView
    {
        /// <summary>
        /// One-way from the source; the change callback copies the text into lInfo, which is what
        /// is displayed.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(propertyName: "Text",
                                                                                   returnType: typeof(string),
                                                                                   declaringType: typeof(LabelRounded),
                                                                                   defaultValue: null,
                                                                                   defaultBindingMode: BindingMode.OneWay,
                                                                                   propertyChanged:
                                                                                   (bindable, oldVal, newVal) =>
                                                                                   {
                                                                                       ((LabelRounded)bindable).lInfo.Text = (string)newVal;
                                                                                   });
        /// <summary>
        /// The default value does not run propertyChanged, so lInfo keeps its own colour until a
        /// value is set or bound.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(propertyName: "TextColor",
                                                                                        returnType: typeof(Xamarin.Forms.Color),
                                                                                        declaringType: typeof(LabelRounded),
                                                                                        defaultValue: BaseControl.TextColor,
                                                                                        defaultBindingMode: BindingMode.OneWay,
                                                                                        propertyChanged:
                                                                                        (bindable, oldVal, newVal) =>
                                                                                        {
                                                                                            ((LabelRounded)bindable).lInfo.TextColor = (Xamarin.Forms.Color)newVal;
                                                                                        });
        /// <summary>
        /// Uses the same BaseControl.TextColor default as TextColorProperty; a new value goes to
        /// the frame, not to this view.
        /// </summary>
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(propertyName: "BackgroundColor",
                                                                                               returnType: typeof(Xamarin.Forms.Color),
                                                                                               declaringType: typeof(LabelRounded),
                                                                                               defaultValue: BaseControl.TextColor,
                                                                                               defaultBindingMode: BindingMode.OneWay,
                                                                                               propertyChanged:
                                                                                               (bindable, oldVal, newVal) =>
                                                                                               {
                                                                                                   ((LabelRounded)bindable).fBorder.BackgroundColor = (Xamarin.Forms.Color)newVal;
                                                                                               });

        protected BaseControl BaseControl { get { return MainActivity.BaseControl; } }

        public string Text
        {
            set { SetValue(TextProperty, value); }
            get { return (string)GetValue(TextProperty); }
        }
        public int TextSizeIndex
        {
            // Stored on lInfo rather than in a bindable property; each assignment redraws because
            // radius and padding both derive from this size.
            set
            { 
                lInfo.TextSizeIndex = value;
                Redraw();
            }
            get { return lInfo.TextSizeIndex; }
        }
        public Color BackgroundColor
        {
            // Writes the frame directly and bypasses BackgroundColorProperty, so GetValue on that
            // property does not see values set here; TextColor below works the same way with
            // lInfo.
            set { fBorder.BackgroundColor = value; }
            get { return fBorder.BackgroundColor; }
        }
        public Color TextColor
        {
            set { lInfo.TextColor = value; }
            get { return lInfo.TextColor; }
        }
        public TextAlignment HorizontalTextAlignment
        {
            set { lInfo.HorizontalTextAlignment = value; }
            get { return lInfo.HorizontalTextAlignment; }
        }
        public LabelRounded()
        {
            InitializeComponent();
            // Runs after InitializeComponent because Redraw needs fBorder and lInfo to exist; in a
            // subclass this calls its GetBorderData override before the subclass constructor body
            // runs.
            Redraw();
        }

        private void Redraw()
        {
            // Radius is half the text size, e.g. a size of 20 gives 10.
            fBorder.CornerRadius = Convert.ToInt32(BaseControl.GetTextSizeByIndex(TextSizeIndex) / 2);
            fBorder.Padding = GetBorderData();
        }
        protected virtual Thickness GetBorderData()
        {
            // Padding is a quarter of the text size on the left and one more on the right, none at
            // top or bottom; a size of 20 gives (5, 0, 6, 0).
            return new Thickness(BaseControl.GetTextSizeByIndex(TextSizeIndex) / 4, 0, BaseControl.GetTextSizeByIndex(TextSizeIndex) / 4 + 1, 0);
        }
    }

}
