/*
 * Shows a filtered, sorted list of tasks and lets the user search it and open a task in a modal
 * view. FillTasks asks MainModel.HTTP_ReadTasks for tasks, and its callback passes them to
 * SetTasks, which filters them with the cached _taskFltr and orders them by the mode shown in
 * lSort. The text of lSort serves as the current sort mode: it is restored from UserSettings in
 * the constructor, and changed and saved in OnSort. Search steps through TaskRows from _findedIdx,
 * wrapping around, so repeated presses move from match to match.
 */
using BraroZo.Controls;
using BraroZo.Https;
using BraroZo.Objects;
using BraroZo.UserSettings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShellPageTask : ContentPage
    {
        public const string PageTitle = "Task";

        private TaskViewDlg _taskViewDlg;
        private TaskFilterDlg _taskFilterDlg;
        /// <summary>
        /// Filter cached by SetFilterCount and read by FilterTasks, so SetFilterCount has to run
        /// before any tasks are filtered.
        /// </summary>
        private TaskFilter _taskFltr;

        private BaseControl BaseControl => MainActivity.BaseControl;

        public MainModel MainModel { get; private set; }

        private DataTask _currentItem;
        public DataTask CurrentItem
        {
            get { return _currentItem; }
            // Clears the highlight of the previous item before marking the new one. Assigning null
            // removes the highlight but leaves _currentItem referring to the old item.
            set
            {
                if (_currentItem != null)
                {
                    _currentItem.IsSelected = false;
                }
                if (value != null)
                {
                    value.IsSelected = true;
                    _currentItem = value;
                }
            }

        }

        /// <summary>
        /// The rows live only in the list view's ItemsSource, so replacing this collection re-binds
        /// the view. Reading it gives null until tasks have been set.
        /// </summary>
        public ObservableCollection<DataTask> TaskRows 
        { 
            get { return TaskRowsView.ItemsSource as ObservableCollection<DataTask>; } 
            set { TaskRowsView.ItemsSource = value; }
        }

        //*************************************************************************************
        public ShellPageTask(MainModel mainModel)
        {
            MainModel = mainModel;

            InitializeComponent();

            Title = PageTitle;

            // Loads _taskFltr and the filter badge before any FillTasks callback can need the
            // filter.
            SetFilterCount();

            TopStack.BackgroundColor = BaseControl.TaskCardColor;
            TopStack.Padding = new Thickness(BaseControl.MinSizeEdit / 4.0);
            BodyStack.Spacing = BaseControl.MinSizeEdit / 6.0;

            TaskRowsView.HasUnevenRows = false;
            // Fixed row height scaled from the button size, for example MinSizeButton 40 gives
            // rows 100 high.
            TaskRowsView.RowHeight = Convert.ToInt32(BaseControl.MinSizeButton * 2.5);
            TaskRowsView.SeparatorColor = Color.Transparent;

            if (BaseControl.BorderWidth == 1)
            {
                btFind.ImageSource = "FindB.png";
                btFindTask.ImageSource = "FindB.png";
            }

            FindStack.BackgroundColor = BaseControl.TaskFindColor;
            eFindTask.TextColor = BaseControl.EditColor;

            // Restores the saved sort mode. Any other saved value, including none, falls back to
            // "сначала мои".
            if (UserSettings.UserSettings.GetTaskSort() == "отложенные")
            {
                lSort.Text = "отложенные";
            }
            else if (UserSettings.UserSettings.GetTaskSort() == "срочные")
            {
                lSort.Text = "срочные";
            }
            else
            {
                lSort.Text = "сначала мои";
            }
        }

        //*************************************************************************************
        private void OnSort(object sender, EventArgs e)
        {
            // Captured so that picking the mode already shown does nothing.
            string oldSort = lSort.Text;
            new PickerTaskSortDlg(new EventHandler<string>((sndr, val) =>
            {
                if (!string.IsNullOrEmpty(val) && val != oldSort)
                {
                    lSort.Text = val;
                    // Re-sorts the rows already loaded without fetching again, building a new
                    // collection that replaces the view's ItemsSource.
                    if (TaskRows != null && TaskRows.Count > 0)
                    {
                        if (val == "срочные")
                        {
                            TaskRows = new ObservableCollection<DataTask>(TaskRows.OrderBy(x => x.SortByDateField));
                        }
                        else if (val == "отложенные")
                        {
                            // Descending order puts rows with the greater isWaiting value first.
                            TaskRows = new ObservableCollection<DataTask>(TaskRows.OrderByDescending(x => x.isWaiting));
                        }
                        else  //"сначала мои"
                        {
                            TaskRows = new ObservableCollection<DataTask>(TaskRows.OrderBy(x => x.SortByUserField));
                        }
                    }
                    // Saved even when no rows are loaded, because lSort now carries the mode that
                    // the next SetTasks will apply.
                    UserSettings.UserSettings.SetTaskSort(val);
                }
            }));
        }

        //*************************************************************************************
        private void OnFilter(object sender, EventArgs e)
        {
            // Prevents stacking a second filter dialog on repeated taps while one is open.
            if (_taskFilterDlg == null)
            {
                _taskFilterDlg = new TaskFilterDlg(new EventHandler<bool>((sndr, res) =>
                {
                    // Whatever the dialog returns, it is closed, the field is cleared so it can
                    // reopen, the filter is reloaded, and tasks are fetched again under it.
                    Navigation.PopModalAsync();
                    _taskFilterDlg = null;
                    SetFilterCount();
                    FillTasks();
                }));

                Navigation.PushModalAsync(_taskFilterDlg);
            }
        }

        //*************************************************************************************
        public void FillTasks()
        {
            // The result arrives in a callback. A null event or null task array reaches SetTasks
            // as null, and the current rows are kept.
            MainModel.HTTP_ReadTasks(new EventHandler<DataTaskEx>((sndr, ev) =>
            {
                DataTask[] tasks = null;
                if ((ev != null) && (ev.tasks != null))
                {
                    tasks = ev.tasks;
                }
                SetTasks(tasks);
            }));
        }

        //*************************************************************************************
        private int _findedIdx = -1;

        //*************************************************************************************
        private void OnFind(object sender, EventArgs e)
        {
            btFind.IsVisible = false;
            lbTask.IsVisible = false;

            FindStack.IsVisible = true;

            // Opening the search panel drops the selection and resets the index, so the first
            // search starts at the top.
            CurrentItem = null;
            _findedIdx = -1;
        }

        //*************************************************************************************
        private void OnFindTask(object sender, EventArgs e)
        {
            var findStr = eFindTask.Text?.Trim();

            if (string.IsNullOrEmpty(findStr))
            {
                MessageBox.Show("Введите строку поиска", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // With no earlier match, or when the earlier match was the last row, the search scans
            // from row 0. Otherwise it scans past the match to the end, then from 0 up to and
            // including the match, so a single match is found again. Example with 5 rows and a
            // match at 2: rows 3, 4, 0, 1, 2 are checked.
            if (_findedIdx < 0 || _findedIdx >= TaskRows.Count() - 1)
            {
                for (int i = 0; i < TaskRows.Count(); i++)
                {
                    if (IsFind(i, findStr))
                    {
                        return;
                    }
                }
            }
            else
            {
                for (int i = _findedIdx + 1; i < TaskRows.Count(); i++)
                {
                    if (IsFind(i, findStr))
                    {
                        return;
                    }
                }
                for (int i = 0; i <= _findedIdx; i++)
                {
                    if (IsFind(i, findStr))
                    {
                        return;
                    }
                }
            }

            // Reached only when no row matched in the whole pass.
            MessageBox.Show("Нет заданий соответствующих поиску", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        //*************************************************************************************
        private bool IsFind(int i, string findStr)
        {
            // On a match, records the index for the next search, selects the row and scrolls it to
            // the top of the list.
            if (TaskRows[i].IsFinded(findStr))
            {
                _findedIdx = i;

                DataTask item = TaskRows[i];
                // Skips reassigning a row that is already selected.
                if (!item.IsSelected)
                {
                    CurrentItem = item;
                }

                TaskRowsView.ScrollTo(item, ScrollToPosition.Start, true);
                return true;
            }
            return false;
        }

        //*************************************************************************************
        private void FindTextChanged(object sender, TextChangedEventArgs e)
        {
            // Changing the search text restarts the next search from the first row.
            CurrentItem = null;
            _findedIdx = -1;
        }

        //*************************************************************************************
        private void OnCloseFindTask(object sender, EventArgs e)
        {
            btFind.IsVisible = true;
            lbTask.IsVisible = true;

            FindStack.IsVisible = false;
        }

        //*************************************************************************************
        public void SetFilterCount()
        {
            _taskFltr = UserSettings.UserSettings.GetTaskFilter();
            // The badge shows the number of active filter conditions and is hidden when there are
            // none.
            lFilterQt.IsVisible = (_taskFltr.Count > 0);
            lFilterQt.Text = _taskFltr.Count.ToString();
        }

        //*************************************************************************************
        public void SetTasks(DataTask[] tasks)
        {
            // A null or empty array leaves the rows already shown in place, so an empty result
            // does not clear the list.
            if (tasks != null && tasks.Length > 0)
            {
                if (lSort.Text == "срочные")
                {
                    TaskRows = new ObservableCollection<DataTask>(FilterTasks(tasks).OrderBy(x => x.SortByDateField));
                }
                else if (lSort.Text == "отложенные")
                {
                    TaskRows = new ObservableCollection<DataTask>(FilterTasks(tasks).OrderByDescending(x => x.isWaiting));
                }
                else  //"сначала мои"
                {
                    TaskRows = new ObservableCollection<DataTask>(FilterTasks(tasks).OrderBy(x => x.SortByUserField));
                }
            }
        }

        //*************************************************************************************
        IEnumerable<DataTask> FilterTasks(DataTask[] tasks)
        {
            // Keeps only tasks that pass IsFiltered for the cached filter. A null array gives
            // null.
            return tasks?.Where(x => x.IsFiltered(_taskFltr));
        }

        //*************************************************************************************
        private void OnSelectTask(object sender, EventArgs e)
        {
            // The sender should be a TaskCardView hosted directly in a ViewCell whose
            // BindingContext is the task. Any exception from these casts is swallowed and the tap
            // is ignored.
            try
            {
                if (sender != null)
                {
                    TaskCardView taskView = (TaskCardView)sender;
                    if (taskView != null)
                    {
                        ViewCell node = (ViewCell)taskView.Parent;
                        if (node.View != null)
                        {
                            DataTask item = node.BindingContext as DataTask;
                            if (item != _currentItem)
                            {
                                CurrentItem = item;
                            }
                            // Called even when the tapped row was already current, so tapping it
                            // again reopens its view.
                            SelectTask(CurrentItem);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        //*************************************************************************************
        private void SelectTask(DataTask task)
        {
            // Only one view dialog at a time; the close callback clears the field.
            if (_taskViewDlg == null)
            {
                _taskViewDlg = new TaskViewDlg(MainModel, task, TaskViewDlg.OPER_VIEW, new EventHandler<bool>((sndr, ev) =>
                {
                    Navigation.PopModalAsync();
                    _taskViewDlg = null;

                    // A true result from the dialog asks MainModel to switch to the task.
                    if (ev)
                    {
                        MainModel.SwitchToTask();
                    }
                }));
                Navigation.PushModalAsync(_taskViewDlg);
            }
        }

        //*************************************************************************************
        //   Обновить  - по нажатию кнопки
        private void OnRefreshTasks(object sender, EventArgs e)
        {
            // Fetches again and applies the current filter and sort mode.
            FillTasks();
        }
    }
}
