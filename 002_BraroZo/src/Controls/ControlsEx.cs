using System;
using Xamarin.Forms;

namespace BraroZo.Controls
{
    /// <summary>
    /// Надпись в стиле приложения; размер шрифта задаётся индексом (BaseControl.GetTextSizeByIndex).
    /// </summary>
    public class LabelEx : Label
    {
        public static readonly BindableProperty TextSizeIndexProperty =
            BindableProperty.Create(nameof(TextSizeIndex), typeof(int), typeof(LabelEx), 2,
                propertyChanged: (bindable, oldVal, newVal) =>
                {
                    var label = (LabelEx)bindable;
                    label.FontSize = label.BaseControl.GetTextSizeByIndex((int)newVal);
                });

        private BaseControl BaseControl => MainActivity.BaseControl;

        public LabelEx()
        {
            TextColor = BaseControl.TextColor;
            FontSize = BaseControl.GetTextSizeByIndex(TextSizeIndex);
        }

        public int TextSizeIndex
        {
            get => (int)GetValue(TextSizeIndexProperty);
            set => SetValue(TextSizeIndexProperty, value);
        }
    }

    public class ImageEx : Image
    {
    }

    /// <summary>
    /// Поле ввода в стиле приложения.
    /// </summary>
    public class EntryEx : Entry
    {
        public EntryEx()
        {
            FontSize = MainActivity.BaseControl.TextHeight;
            TextColor = BaseControl.TextColor;
        }
    }

    /// <summary>
    /// Рамка со скруглением отдельных углов.
    /// </summary>
    public class FrameEx : Frame
    {
        public static new readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(FrameEx), default(CornerRadius));

        public new CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }

    /// <summary>
    /// Переключатель с текстом; Checked повторяет IsChecked и сообщает об изменении как "Checked".
    /// Соседние переключатели сами не сбрасываются (своя группа у каждого): это делает владелец,
    /// как SelectModeWorkDlg, или задаётся общая GroupName.
    /// </summary>
    public class RadioButtonEx : RadioButton
    {
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create(nameof(Checked), typeof(bool), typeof(RadioButtonEx), false, BindingMode.TwoWay,
                propertyChanged: (bindable, oldVal, newVal) => ((RadioButtonEx)bindable).IsChecked = (bool)newVal);

        public RadioButtonEx()
        {
            FontSize = MainActivity.BaseControl.TextHeight;
            TextColor = BaseControl.TextColor;
            GroupName = Guid.NewGuid().ToString();
            CheckedChanged += (sender, e) => Checked = e.Value;
        }

        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }

        public string Text
        {
            get => Content as string;
            set => Content = value;
        }
    }

    /// <summary>
    /// Картинка с увеличением жестом "щипок"; двойное касание возвращает исходный размер.
    /// </summary>
    public class ZoomImage : Image
    {
        private const double MaxScale = 4;

        public ZoomImage()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinch;
            GestureRecognizers.Add(pinch);

            var doubleTap = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            doubleTap.Tapped += (sender, e) => Scale = 1;
            GestureRecognizers.Add(doubleTap);
        }

        // e.Scale - изменение с прошлого события
        private void OnPinch(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Running)
                Scale = Math.Max(1, Math.Min(MaxScale, Scale * e.Scale));
        }
    }

    /// <summary>
    /// Строка спецификации в списке на странице обработки задания.
    /// </summary>
    public class SpecCardViewLight : SpecCardView
    {
    }
}
