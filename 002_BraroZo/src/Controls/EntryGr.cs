/*
 * A labelled input: a caption label above a rounded frame that holds an entry and an optional
 * image. DescrText also becomes the entry's trimmed placeholder. Image shows the picture only when
 * a file name is given. Text, IsReadOnly and Focus go straight to the inner entry. The entry's
 * Completed and TextChanged are raised again with this control as sender, and a tap recognizer on
 * the whole control raises Clicked.
 */
using System;
using Xamarin.Forms;

namespace BraroZo.Controls
{
    /// <summary>
    /// Поле ввода в рамке с подписью (DescrText) и необязательной картинкой справа (Image).
    /// Касание рамки, подписи или картинки вызывает Clicked.
    /// </summary>
    public class EntryGr : ContentView
    {
        public static readonly BindableProperty DescrTextProperty =
            BindableProperty.Create(nameof(DescrText), typeof(string), typeof(EntryGr), null,
                propertyChanged: (bindable, oldVal, newVal) =>
                {
                    var ctrl = (EntryGr)bindable;
                    ctrl._descr.Text = (string)newVal;
                    // The null-conditional keeps a null caption from throwing in Trim, so the
                    // placeholder simply becomes null.
                    ctrl._entry.Placeholder = ((string)newVal)?.Trim();
                });

        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(nameof(Image), typeof(string), typeof(EntryGr), null,
                propertyChanged: (bindable, oldVal, newVal) =>
                {
                    var ctrl = (EntryGr)bindable;
                    ctrl._image.Source = (string)newVal;
                    // Null or empty hides the image, so it takes no room beside the entry.
                    ctrl._image.IsVisible = !string.IsNullOrEmpty((string)newVal);
                });

        private readonly LabelEx _descr;
        private readonly Entry _entry;
        private readonly Image _image;
        /// <summary>
        /// Only remembers the last value. Setting true unfocuses once and does not keep the
        /// keyboard closed afterwards.
        /// </summary>
        private bool _hideKeyboard;

        private BaseControl BaseControl => MainActivity.BaseControl;

        public EntryGr()
        {
            // The caption uses the entry's background colour and a left margin of a third of
            // MinSizeEdit (16 for 48).
            _descr = new LabelEx
            {
                TextSizeIndex = 4,
                TextColor = BaseControl.HeadProcColor,
                BackgroundColor = BaseControl.EditColor,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(BaseControl.MinSizeEdit / 3, 0, 0, 0)
            };
            _entry = new EntryEx
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // The image is 0.8 of MinSizeEdit square, for example 38.4 for 48.
            _image = new Image
            {
                IsVisible = false,
                HeightRequest = BaseControl.MinSizeEdit * 0.8,
                WidthRequest = BaseControl.MinSizeEdit * 0.8,
                VerticalOptions = LayoutOptions.Center
            };

            // The sender becomes this control. TextChanged handlers receive a TextChangedEventArgs
            // typed as EventArgs and must cast it to read the old and new text.
            _entry.Completed += (sender, e) => Completed?.Invoke(this, e);
            _entry.TextChanged += (sender, e) => TextChanged?.Invoke(this, e);

            // Example: with MinSizeEdit 48 the corner radius is 12 and the horizontal padding is
            // 12.
            var frame = new Frame
            {
                BorderColor = BaseControl.BorderNoActive,
                BackgroundColor = BaseControl.EditColor,
                HasShadow = false,
                CornerRadius = (float)(BaseControl.MinSizeEdit / 4),
                Padding = new Thickness(BaseControl.MinSizeEdit / 4, 0),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 2,
                    Children = { _entry, _image }
                }
            };
            Content = new StackLayout
            {
                Spacing = 0,
                Children = { _descr, frame }
            };

            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => Clicked?.Invoke(this, EventArgs.Empty);
            GestureRecognizers.Add(tap);
        }

        public string DescrText
        {
            get => (string)GetValue(DescrTextProperty);
            set => SetValue(DescrTextProperty, value);
        }

        /// <summary>
        /// Имя файла картинки справа от поля.
        /// </summary>
        public string Image
        {
            get => (string)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public string Text
        {
            get => _entry.Text;
            set => _entry.Text = value;
        }

        public bool IsReadOnly
        {
            get => _entry.IsReadOnly;
            set => _entry.IsReadOnly = value;
        }

        /// <summary>
        /// true - снять фокус с поля, убрав виртуальную клавиатуру.
        /// </summary>
        public bool HideKeyboard
        {
            get => _hideKeyboard;
            set
            {
                _hideKeyboard = value;
                // Setting false only stores the flag.
                if (value)
                    _entry.Unfocus();
            }
        }

        /// <summary>
        /// Gives direct access to the inner entry for members this wrapper does not forward.
        /// </summary>
        public Entry EntryCtrl => _entry;

        /// <summary>
        /// `new` hides VisualElement.Focus. Only calls made through an EntryGr reference focus the
        /// entry; a call through a View reference focuses the wrapper.
        /// </summary>
        public new bool Focus()
        {
            return _entry.Focus();
        }

        public event EventHandler Clicked;
        public event EventHandler Completed;
        public event EventHandler TextChanged;
    }
}
