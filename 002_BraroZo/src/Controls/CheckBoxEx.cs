/*
 * Bindable state for a checkbox view: CheckBoxBase holds the checked flag, label text and its
 * styling, and CheckBoxEx adds only a scale taken from the shared BaseControl when constructed.
 * Changes made through the Checked property are reported to the CheckedChanged handler.
 */
using System;
using Xamarin.Forms;
using BraroZo.Controls;
using BraroZo.Dialogs;

namespace BraroZo.Controls
{
    public class CheckBoxBase : View
    {
        /// <summary>
        /// Two-way by default, so changes made on the view flow back to a bound source; every
        /// property here names CheckBoxEx as its declaring type.
        /// </summary>
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create(
                "Checked",
                typeof(bool),
                typeof(CheckBoxEx),
                false,
                BindingMode.TwoWay);

        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set
            {
                // The handler runs on every assignment through this setter, even when the value is
                // unchanged; updates made by a binding or by SetValue directly skip this setter
                // and raise nothing here.
                SetValue(CheckedProperty, value);
                CheckedChanged?.Invoke<bool>(this, value);
            }
        }

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                "Text",
                typeof(string),
                typeof(CheckBoxEx));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public static readonly BindableProperty FontAttributesProperty =
            BindableProperty.Create(
                "FontAttributes",
                typeof(FontAttributes),
                typeof(CheckBoxEx),
                FontAttributes.None);

        public FontAttributes FontAttributes
        {
            get => (FontAttributes)GetValue(FontAttributesProperty);
            set => SetValue(FontAttributesProperty, value);
        }

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(
                "TextColor",
                typeof(Color),
                typeof(CheckBoxEx),
                Color.Black);

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public static readonly BindableProperty TextSizeIndexProperty =
            BindableProperty.Create(
                "TextSizeIndex",
                typeof(int),
                typeof(CheckBoxEx),
                2);

        public int TextSizeIndex
        {
            get => (int)GetValue(TextSizeIndexProperty);
            set => SetValue(TextSizeIndexProperty, value);
        }

        public int Id { set; get; }

        /// <summary>
        /// A public delegate field rather than an event, so any caller can replace it as well as
        /// add to it.
        /// </summary>
        public EventHandler<EventArgs<bool>> CheckedChanged;
    }

    public class CheckBoxEx : CheckBoxBase
    {
        private BaseControl _baseControl = MainActivity.BaseControl;

        public CheckBoxEx()
        {
            Scale = _baseControl.ScaleCheck;
        }
    }
}
