/*
 * Holds the option list and current choice for a dialog that picks one of three work modes, and
 * reports changes to either for binding. The constructor starts at the main mode and fills a
 * dictionary, keyed by the mode constants, with radio-button data whose text comes from
 * GetTextByIdx.
 */
using BraroZo.Controls;
using System.Collections.Generic;
using System.ComponentModel;

namespace BraroZo.Dialogs
{
    public class SelectModeWorkModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public const int MODE_MAIN = 0;
        public const int MODE_PROMO = 1;
        public const int MODE_TEST = 2;

        private Dictionary<int, RadioButtonData> _optionsList;
        private int _selectedIndex;

        //Контролы
        private BaseControl _baseControl = MainActivity.BaseControl;

        //Конструктор
        public SelectModeWorkModel()
        {
            _optionsList = new Dictionary<int, RadioButtonData>();
            _selectedIndex = MODE_MAIN;

            // LoadData adds through OptionsList, so the dictionary must exist first; a second call
            // would throw on duplicate keys.
            LoadData();
        }

        public Dictionary<int, RadioButtonData> OptionsList
        {
            get => _optionsList;
            set
            {
                _optionsList = value;
                // Only replacing the whole dictionary notifies; adding entries to it raises
                // nothing.
                NotifyPropertyChanged(nameof(OptionsList));
            }
        }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                // Equal values raise no notification; there is no range check, so any int is
                // stored.
                if (value == _selectedIndex) return;
                _selectedIndex = value;
                NotifyPropertyChanged(nameof(SelectedIndex));
            }
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        //Функции
        private void LoadData()
        {
            OptionsList.Add(MODE_MAIN, new RadioButtonData(GetTextByIdx(MODE_MAIN), true, _baseControl.MinSizeEdit, 3));
            OptionsList.Add(MODE_PROMO, new RadioButtonData(GetTextByIdx(MODE_PROMO), true, _baseControl.MinSizeEdit, 3));
            OptionsList.Add(MODE_TEST, new RadioButtonData(GetTextByIdx(MODE_TEST), true, _baseControl.MinSizeEdit, 3));
        }

        public static string GetTextByIdx(int idx)
        {
            switch (idx)
            {
                case MODE_PROMO:
                    return "Промо контур";
                case MODE_TEST:
                    return "Тестовый контур";
                // Any index other than 1 or 2, including out-of-range ones, gets the main-mode
                // text.
                default:
                    return "Рабочий контур";
            }
        }
    }
}
