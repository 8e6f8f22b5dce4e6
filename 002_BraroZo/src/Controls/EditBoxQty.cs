/*
 * A quantity entry built on EntryEx. While IsDecQtyCtrl is on, its TextChanged handler reverts any
 * text that does not parse as a non-negative decimal, and empty text is allowed. StartAnimation
 * flashes the background only when Blinking is set. Both switches are read at the moment of use,
 * so changing them affects the next keystroke or call.
 */
using System;
using BraroZo.Core;
using Xamarin.Forms;

namespace BraroZo.Controls
{
    /// <summary>
    /// Поле ввода количества. IsDecQtyCtrl - принимается только неотрицательное число;
    /// Blinking - StartAnimation мигает фоном, привлекая внимание к полю.
    /// </summary>
    public class EditBoxQty : EntryEx
    {
        public static readonly BindableProperty BlinkingProperty =
            BindableProperty.Create(nameof(Blinking), typeof(bool), typeof(EditBoxQty), false);

        public static readonly BindableProperty IsDecQtyCtrlProperty =
            BindableProperty.Create(nameof(IsDecQtyCtrl), typeof(bool), typeof(EditBoxQty), false);

        public EditBoxQty()
        {
            TextChanged += OnTextChanged;
        }

        public bool Blinking
        {
            get => (bool)GetValue(BlinkingProperty);
            set => SetValue(BlinkingProperty, value);
        }

        public bool IsDecQtyCtrl
        {
            get => (bool)GetValue(IsDecQtyCtrlProperty);
            set => SetValue(IsDecQtyCtrlProperty, value);
        }

        // ввод, не являющийся количеством, отменяется; пустое поле допускается
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsDecQtyCtrl || string.IsNullOrEmpty(e.NewTextValue))
                return;
            // Example: "-3" is put back to the previous text. Assigning Text raises TextChanged
            // again, this time carrying that previous text.
            if (!ServiceFunc.TryParseDecimal(e.NewTextValue, out decimal value) || value < 0)
                Text = e.OldTextValue;
        }

        public void StartAnimation()
        {
            if (!Blinking)
                return;
            // The colour is captured before the timer starts, so the flash ends on the colour the
            // field had at the call.
            var color = BackgroundColor;
            int count = 0;
            // два мигания, затем прежний цвет
            Device.StartTimer(TimeSpan.FromMilliseconds(150), () =>
            {
                count++;
                // Ticks 1 and 3 set SelectionColor, and ticks 2 and 4 restore the saved colour.
                // Returning false on tick 4 stops the timer after about 600 ms.
                BackgroundColor = count % 2 == 1 ? BaseControl.SelectionColor : color;
                return count < 4;
            });
        }

        public void ChangeFocus(bool isFocused)
        {
            if (isFocused)
                Focus();
            else
                Unfocus();
        }
    }
}
