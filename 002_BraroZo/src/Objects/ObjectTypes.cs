using System.ComponentModel;
using BraroZo.Controls;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace BraroZo.Objects
{
    /// <summary>
    /// Элемент списка: значение и его описание.
    /// </summary>
    public class ListItem : INotifyPropertyChanged
    {
        private bool _selected;

        public ListItem(object value, string description)
        {
            Value = value;
            Description = description;
        }

        public object Value { get; }

        public string Description { get; }

        public bool Selected
        {
            get => _selected;
            set
            {
                if (_selected == value)
                    return;
                _selected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackColor)));
            }
        }

        public Color BackColor => _selected ? BaseControl.SelectionColor : BaseControl.EditColor;

        public override string ToString()
        {
            return Description;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Фильтр списка заданий. DateType: 0 - на сегодня, 1 - просроченные, 2 - без фильтра
    /// (DateTaskModel); TaskType: 0 - мои, 1 - для должности, 2 - для всех (TypeUserTaskModel).
    /// </summary>
    public class TaskFilter
    {
        public const int NotSet = 2;

        public int DateType { get; set; } = NotSet;

        public int TaskType { get; set; } = NotSet;

        /// <summary>
        /// Число установленных фильтров.
        /// </summary>
        [JsonIgnore]
        public int Count => (IsSet(DateType) ? 1 : 0) + (IsSet(TaskType) ? 1 : 0);

        public void Reset()
        {
            DateType = NotSet;
            TaskType = NotSet;
        }

        private static bool IsSet(int value)
        {
            return value == 0 || value == 1;
        }
    }

    /// <summary>
    /// Кодировка текста для принтера.
    /// </summary>
    public enum CodingIndex
    {
        Win,
        Utf8,
        Dos
    }

    /// <summary>
    /// Вид маркировки (DataCard.marktype): 1, 2 - алкоголь (1 - с маркой pdf417 на каждую
    /// единицу), 3, 4 - КИЗ (3 - с кодом маркировки на каждую единицу).
    /// </summary>
    public enum MarkType
    {
        BigPack = 2,
        PackPlace = 1,
        Row = 3,
        RowPgRwPglPanel = 4
    }

    /// <summary>
    /// Префикс весового штрихкода и длина артикула в нём.
    /// </summary>
    public class SmtBCParam
    {
        public string Prefix { get; set; }

        public int Len { get; set; }
    }
}
