/*
 * Holds a three-way task-scope choice as a bindable model for a radio-button group. Each option is
 * keyed by one of the integer constants and labelled through GetTextByIdx. The options are sized
 * from the shared BaseControl. The constructor starts with the all-tasks scope selected. Both
 * setters raise PropertyChanged so a bound view can refresh.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace BraroZo.Controls
{
    /// <summary>
    /// Модель вида задания для пользователя.
    /// </summary>
    public class TypeUserTaskModel : INotifyPropertyChanged
    {
        #region Const, Var

        /// <summary>
        /// These values are the dictionary keys, the SelectedIndex values and the GetTextByIdx
        /// inputs.
        /// </summary>
        public const int TYPETASK_PERS = 0; // Персональные.
        public const int TYPETASK_POS = 1;  // На должность.
        public const int TYPETASK_ALL = 2;  // Для всех.
        private Dictionary<int, RadioButtonData> _optionsList;
        private int _selectedIndex;

        /// <summary>
        /// Соответствующие данные.
        /// </summary>
        private BaseControl _baseControl = MainActivity.BaseControl;

        /// <summary>
        /// Инициализация объекта.
        /// </summary>
        public TypeUserTaskModel()
        {
            _optionsList = new Dictionary<int, RadioButtonData>();
            // Assigning the field directly sets the default of 2 without raising a change
            // notification.
            _selectedIndex = TYPETASK_ALL;
            LoadData();
        }

        /// <summary>
        /// Наполнение свойств.
        /// </summary>
        private void LoadData()
        {
            // Dictionary.Add throws on an existing key, so LoadData runs once per instance.
            OptionsList.Add(TYPETASK_PERS, new RadioButtonData(GetTextByIdx(TYPETASK_PERS),
                true, _baseControl.MinSizeEdit, 3));
            OptionsList.Add(TYPETASK_POS, new RadioButtonData(GetTextByIdx(TYPETASK_POS),
                true, _baseControl.MinSizeEdit, 3));
            OptionsList.Add(TYPETASK_ALL, new RadioButtonData(GetTextByIdx(TYPETASK_ALL),
                true, _baseControl.MinSizeEdit, 3));
        }
        #endregion

        #region Свойства

        /// <summary>
        /// Перечень опций.
        /// </summary>
        public Dictionary<int, RadioButtonData> OptionsList
        {
            get => _optionsList;
            set
            {
                _optionsList = value;
                // Notifies on every assignment, even when the same dictionary is assigned again.
                NotifyPropertyChanged("OptionsList");
            }
        }

        /// <summary>
        /// Номер выбранной опции.
        /// </summary>
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                // Values outside 0 to 2 are stored as given.
                if (value == _selectedIndex)
                    return;
                _selectedIndex = value;
                NotifyPropertyChanged("SelectedIndex");
            }
        }
        #endregion

        /// <summary>
        /// Obtaining the value of a control by its index.
        /// </summary>
        /// <param name="idx">Index.</param>
        /// <returns>Value of the element by its index.</returns>
        public static string GetTextByIdx(int idx)
        {
            if (idx == TYPETASK_PERS) return "мои";
            if (idx == TYPETASK_POS) return "для должности";
            // Every index other than 0 or 1 falls through to this label.
            return "для всех";
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
