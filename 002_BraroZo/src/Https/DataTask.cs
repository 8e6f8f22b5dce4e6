/*
 * Data contracts for tasks: types with their feature flags, the task list, a header that pairs a
 * task with its extended type, and the request whose fields become query parameters.
 * DataTaskHeader copies the type's part ids into the task's part flags. DataTask also supplies the
 * sort keys, search, filter and card display bindings. Ownership checks read the current login
 * from the main activity's model, and the time-based values compare with the clock at the moment
 * they are read, so the same task can change group over time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using BraroZo.Controls;
using BraroZo.Objects;

namespace BraroZo.Https
{
    /// <summary>
    /// Тип задания
    /// </summary>
    public class DataTaskType
    {
        public int tasktype_id { get; set; }
        public string title { get; set; }
        /// <summary>С остатками товара</summary>
        public bool with_goods { get; set; }
        /// <summary>С ценами</summary>
        public bool with_price { get; set; }
        /// <summary>С суммами</summary>
        public bool with_sum { get; set; }
        /// <summary>С контролем количества по спецификации</summary>
        public bool with_quantity { get; set; }
        /// <summary>Только товары спецификации</summary>
        public bool is_strict_list { get; set; }
        /// <summary>Можно отложить</summary>
        public bool is_allow_interrupt { get; set; }
    }

    /// <summary>
    /// Список заданий
    /// </summary>
    public class DataTaskEx
    {
        public DataTask[] tasks { get; set; }
    }

    /// <summary>
    /// Задание в работе с его типом
    /// </summary>
    public class DataTaskHeader
    {
        public DataTask task { get; set; }
        public DataTaskTypeEx tasktype { get; set; }

        public DataTaskHeader() { }

        public DataTaskHeader(DataTask task, DataTaskTypeEx tasktype)
        {
            this.task = task;
            this.tasktype = tasktype;
            // task must be non-null here. A null tasktype or a null part_ids array leaves every
            // part flag false.
            task.SetParts(tasktype?.part_ids);
        }
    }

    /// <summary>
    /// Состояние задания на сервере
    /// </summary>
    public enum StateTask
    {
        Waiting = 0,    // не начато
        InWork = 1,     // в работе
        Done = 2        // выполнено
    }

    /// <summary>
    /// Параметры запроса списка заданий
    /// </summary>
    public class TasksReq
    {
        public string store_id { get; set; }
        public string staff_id { get; set; }
        public int tasktype_id { get; set; }

        public TasksReq(string storeId, string staffId, int taskTypeId)
        {
            store_id = storeId;
            staff_id = staffId;
            tasktype_id = taskTypeId;
        }

        public Dictionary<string, string> GetQuery()
        {
            // Values go into the query unchanged, including null store or staff ids.
            return new Dictionary<string, string>
            {
                { "store_id", store_id },
                { "staff_id", staff_id },
                { "tasktype_id", tasktype_id.ToString() }
            };
        }
    }

    /// <summary>
    /// Задание
    /// </summary>
    public class DataTask : INotifyPropertyChanged
    {
        /// <summary>
        /// Part ids looked up in the task type's part_ids to set the IsCounting, IsSpec, IsLog and
        /// IsInsertion flags.
        /// </summary>
        public const int PART_COUNTING = 2;
        public const int PART_SPEC = 3;
        public const int PART_LOG = 4;
        public const int PART_INSERTION = 5;

        public int task_id { get; set; }
        public int tasktype_id { get; set; }
        public string tasktype_title { get; set; }
        public string comment { get; set; }
        public string store_id { get; set; }
        /// <summary>Исполнитель (null - не назначен)</summary>
        public string staff_id { get; set; }
        /// <summary>Должность (задание для должности)</summary>
        public string post_id { get; set; }
        public DateTime? time_plan { get; set; }
        public DateTime? time_start { get; set; }
        /// <summary>Отведено минут</summary>
        public int? workduration { get; set; }
        public DataAddProp[] taskprops { get; set; }
        /// <summary>Отложено (есть в локальной базе)</summary>
        public bool isWaiting { get; set; }
        public int status { get; set; }

        /// <summary>Плановое начало, MinValue - не задано</summary>
        public DateTime TimePlan => time_plan ?? DateTime.MinValue;
        /// <summary>Взято в работу</summary>
        public DateTime TimeStart => time_start ?? DateTime.MinValue;

        // Части задания из типа
        public bool IsCounting { get; set; }
        public bool IsSpec { get; set; }
        public bool IsLog { get; set; }
        public bool IsInsertion { get; set; }

        public void SetParts(int[] partIds)
        {
            // Each flag is set independently from membership in the array, so a type can enable
            // any combination of parts.
            IsCounting = partIds != null && partIds.Contains(PART_COUNTING);
            IsSpec = partIds != null && partIds.Contains(PART_SPEC);
            IsLog = partIds != null && partIds.Contains(PART_LOG);
            IsInsertion = partIds != null && partIds.Contains(PART_INSERTION);
        }

        bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // Notifies all properties, because the card's colors, border, shadow and margins
                // all depend on selection.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Null when there is no main activity instance, no model, or no login data.
        /// </summary>
        static DataOutLogin Login => MainActivity.Instance?.MainModel?.LoginData;

        /// <summary>
        /// Mine only when there is a login and the task's non-empty staff id equals the login's
        /// staff id.
        /// </summary>
        bool IsMy => Login != null && !string.IsNullOrEmpty(staff_id) && staff_id == Login.staff_id;

        /// <summary>
        /// For the post when no executor is set and a post is given. Without a login, any post
        /// counts.
        /// </summary>
        bool IsForPost => string.IsNullOrEmpty(staff_id) && !string.IsNullOrEmpty(post_id)
            && (Login == null || post_id == Login.post_id);

        /// <summary>Порядок "срочные": без срока в конце</summary>
        public DateTime SortByDateField => time_plan ?? DateTime.MaxValue;

        /// <summary>Порядок "сначала мои": мои, для должности, остальные</summary>
        public int SortByUserField => IsMy ? 0 : IsForPost ? 1 : 2;

        public bool IsFinded(string findStr)
        {
            // The task number is searched as text, so "12" also matches task 1234.
            return Contains(task_id.ToString(), findStr) || Contains(tasktype_title, findStr) || Contains(comment, findStr);
        }

        internal static bool Contains(string text, string findStr)
        {
            // Case-insensitive. An empty findStr is found at index 0, so it matches any non-empty
            // text.
            return !string.IsNullOrEmpty(text) && text.IndexOf(findStr, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// DateType: 0 - на сегодня, 1 - просроченные, 2 - все;
        /// TaskType: 0 - мои, 1 - для должности, 2 - для всех
        /// </summary>
        public bool IsFiltered(TaskFilter filter)
        {
            // A null filter lets every task through.
            if (filter == null)
                return true;
            // A task planned for 09:00 today is already OverDue at 10:00, so it falls under the
            // overdue filter, not "today". Any other DateType value applies no date check.
            if (filter.DateType == 0 && ClockAlarm != AlarmTask.Today)
                return false;
            if (filter.DateType == 1 && ClockAlarm != AlarmTask.OverDue)
                return false;
            // TaskType 2 or any other value applies no ownership check.
            if (filter.TaskType == 0 && !IsMy)
                return false;
            if (filter.TaskType == 1 && !IsForPost)
                return false;
            return true;
        }

        #region Отображение карточки задания
        public AlarmTask ClockAlarm
        {
            get
            {
                // Checked in order: no plan gives NotSet, a time in the past gives OverDue even on
                // the same day, a later time today gives Today, and a future date gives Uknown.
                if (time_plan == null)
                    return AlarmTask.NotSet;
                if (time_plan.Value < DateTime.Now)
                    return AlarmTask.OverDue;
                if (time_plan.Value.Date == DateTime.Today)
                    return AlarmTask.Today;
                return AlarmTask.Uknown;
            }
        }

        public string ClockDate
        {
            get
            {
                if (time_plan == null)
                    return "не задано";
                // Today's date is shown as "сегодня"; other dates use the dd.MM.yy format.
                return time_plan.Value.Date == DateTime.Today ? "сегодня" : time_plan.Value.ToString("dd.MM.yy");
            }
        }

        public string ClockTime => time_plan?.ToString("HH:mm") ?? string.Empty;

        /// <summary>
        /// The card badge shows the first letter of the type title in upper case, or "?" when there
        /// is no title.
        /// </summary>
        public string PosLetter => string.IsNullOrEmpty(tasktype_title) ? "?" : tasktype_title.Substring(0, 1).ToUpper();

        public string NumText => task_id.ToString();

        public Color BackgroundColor => IsSelected ? BaseControl.TaskCardColorS : BaseControl.TaskCardColor;

        public Color BorderColor => IsSelected ? BaseControl.BorderTaskCardColorS : BaseControl.BorderTaskCardColor;

        public bool IsShadow => IsSelected;

        public Thickness MargPos
        {
            get
            {
                double m = MainActivity.BaseControl.MinSizeEdit;
                // For MinSizeEdit 40, a selected card gets 5 left, top and bottom and 10 right; an
                // unselected card gets 10 on both sides and 5 top and bottom.
                return IsSelected ? new Thickness(m / 8, m / 8, m / 4, m / 8) : new Thickness(m / 4, m / 8);
            }
        }

        /// <summary>
        /// Postponed tasks (isWaiting) use the processing header color, so they stand out from the
        /// rest.
        /// </summary>
        public Color PosBgrdColor => isWaiting ? BaseControl.HeadProcColor : BaseControl.HeadTaskColor;

        public Color PosTextColor => BaseControl.EditColor;
        #endregion
    }
}
