/*
 * Filter controls for task lists. A date model builds three options, and RadioSelector turns any
 * option dictionary into a vertical group of radio buttons that share one group name. DateTask and
 * TypeUserTask are ready-made selectors over their models. RadioSelector tracks the selected key
 * itself: a user selection updates it and raises DataChaged, while setting SelectedIndex checks
 * the matching button silently. FilterValue shows an applied filter as a chip with a cross that
 * raises Clicked when tapped.
 */
using System;
using System.Collections.Generic;
using BraroZo.Controls;
using Xamarin.Forms;

namespace BraroZo.Framework
{
    /// <summary>
    /// Модель фильтра заданий по дате начала.
    /// </summary>
    public class DateTaskModel
    {
        public const int DATETASK_TODAY = 0;    // На сегодня.
        public const int DATETASK_OVERDUE = 1;  // Просроченные.
        public const int DATETASK_ALL = 2;      // Все.

        public DateTaskModel()
        {
            var baseControl = MainActivity.BaseControl;
            OptionsList = new Dictionary<int, RadioButtonData>();
            // Every option is enabled, one MinSizeEdit tall and uses text size index 3.
            // RadioSelector adds buttons as it enumerates this dictionary.
            foreach (int idx in new[] { DATETASK_TODAY, DATETASK_OVERDUE, DATETASK_ALL })
                OptionsList.Add(idx, new RadioButtonData(GetTextByIdx(idx), true, baseControl.MinSizeEdit, 3));
        }

        public Dictionary<int, RadioButtonData> OptionsList { get; }

        public static string GetTextByIdx(int idx)
        {
            if (idx == DATETASK_TODAY) return "на сегодня";
            if (idx == DATETASK_OVERDUE) return "просроченные";
            // Any index other than the first two, including unknown ones, gets the all-tasks text.
            return "все";
        }
    }

    /// <summary>
    /// Выбор одного варианта из списка. DataChaged - выбор изменил пользователь.
    /// </summary>
    public class RadioSelector : StackLayout
    {
        private readonly Dictionary<int, RadioButtonEx> _buttons = new Dictionary<int, RadioButtonEx>();
        /// <summary>
        /// -1 means nothing is selected, and no DateTaskModel key is negative.
        /// </summary>
        private int _selectedIndex = -1;

        public RadioSelector(Dictionary<int, RadioButtonData> options)
        {
            Spacing = 0;
            // One shared group name replaces the unique one each RadioButtonEx gives itself, so
            // checking one button unchecks the others.
            string group = Guid.NewGuid().ToString();
            var baseControl = MainActivity.BaseControl;
            foreach (var option in options)
            {
                // Copied into a local so each handler keeps its own key.
                int idx = option.Key;
                var rb = new RadioButtonEx
                {
                    Text = option.Value.Text,
                    IsEnabled = option.Value.IsEnabled,
                    HeightRequest = option.Value.Height,
                    FontSize = baseControl.GetTextSizeByIndex(option.Value.TextSizeIndex),
                    GroupName = group
                };
                rb.CheckedChanged += (sender, e) =>
                {
                    // Unchecks are ignored, and checking the already-stored key raises nothing.
                    if (e.Value && idx != _selectedIndex)
                    {
                        _selectedIndex = idx;
                        DataChaged?.Invoke(this, EventArgs.Empty);
                    }
                };
                _buttons.Add(idx, rb);
                Children.Add(rb);
            }
        }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                // Storing the value first keeps DataChaged silent. For example, with SelectedIndex
                // = 1, button 1's CheckedChanged sees idx equal to _selectedIndex. An unknown
                // value unchecks every button.
                _selectedIndex = value;
                foreach (var item in _buttons)
                    item.Value.Checked = item.Key == value;
            }
        }

        public event EventHandler DataChaged;
    }

    public class DateTask : RadioSelector
    {
        /// <summary>
        /// A fresh model per control, so its heights come from BaseControl at construction.
        /// </summary>
        public DateTask() : base(new DateTaskModel().OptionsList) { }
    }

    public class TypeUserTask : RadioSelector
    {
        public TypeUserTask() : base(new TypeUserTaskModel().OptionsList) { }
    }

    /// <summary>
    /// Установленное значение фильтра; касание (крестик) снимает фильтр через Clicked.
    /// </summary>
    public class FilterValue : Frame
    {
        private readonly LabelEx _label;
        private string _text;

        public FilterValue()
        {
            var baseControl = MainActivity.BaseControl;
            BackgroundColor = BaseControl.BgrdProcParamColor;
            HasShadow = false;
            // Example: with MinSizeEdit 48 the radius is 12 and the padding is 12 horizontally and
            // 2 vertically.
            CornerRadius = (float)(baseControl.MinSizeEdit / 4);
            Padding = new Thickness(baseControl.MinSizeEdit / 4, 2);

            _label = new LabelEx { TextSizeIndex = 3, VerticalOptions = LayoutOptions.Center };
            Content = _label;

            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => Clicked?.Invoke(this, EventArgs.Empty);
            GestureRecognizers.Add(tap);
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                // The cross is added only to the label; the Text getter returns the value without
                // it.
                _label.Text = value + " ✕";
            }
        }

        /// <summary>
        /// Raised on any tap; the chip does not clear itself, so the handler must remove the
        /// filter.
        /// </summary>
        public event EventHandler Clicked;
    }
}
