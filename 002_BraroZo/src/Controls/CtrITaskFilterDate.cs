/*
 * Two filter rows each wrap a selector, one for the date kind and one for the task type. Each
 * writes the selected index into the shared TaskFilter. Assigning TaskFilter calls
 * RefreshDataFilter, which moves the selector to the stored index. Selector changes, clicks on the
 * row and clicks on the filter chip all end in SetFilterFromCtr. That method stores the index,
 * rebuilds the chip and raises FilterChanged. Clicking the chip resets the selector to "all".
 */
using System;
using BraroZo.Controls;
using BraroZo.Framework;
using BraroZo.Objects;

namespace BraroZo.Controls
{
    public class CtrITaskFilterDate : CtrInfTaskFilter
    {
        private DateTask _ctrl;

        public CtrITaskFilterDate() : base()
        {
            _ctrl = new DateTask();
            AddControls(_ctrl);
            // TaskFilter must already be assigned before the selector fires, because
            // SetFilterFromCtr writes into it.
            _ctrl.DataChaged += OnDataChanged;
        }
        protected override void RefreshDataFilter()
        {
            _ctrl.SelectedIndex = TaskFilter.DateType;
            // Loading a filter also raises FilterChanged, because true is passed here.
            SetFilterFromCtr(true);
        }

        private void OnDataChanged(object sender, EventArgs e)
        {
            this.SetFilterFromCtr(true);
        }
        private void SetFilterFromCtr(bool isSendChanged)
        {
            // ставим фильтр
            var dateType = _ctrl.SelectedIndex;
            this.TaskFilter.DateType = dateType;
            // Only TODAY and OVERDUE get a removable chip; any other index leaves only the null
            // call to AddValues.
            if (dateType == DateTaskModel.DATETASK_TODAY || dateType == DateTaskModel.DATETASK_OVERDUE)
            {
                AddValues(null);
                var d = new FilterValue();
                d.Text = DateTaskModel.GetTextByIdx(dateType);
                // Clicking the chip clears the date filter by resetting the selector.
                d.Clicked += OnDeleteFilter;
                AddValues(d);
            }
            else
            {
                AddValues(null);
            }
            // Every caller in this class passes true, so the event is raised on every path while a
            // handler is attached.
            if (FilterChanged != null && isSendChanged)
                EventExtensions.Invoke<bool>(FilterChanged, this, true);

        }
        private void OnDeleteFilter(object sender, EventArgs e)
        {
            this.DeleteFilter();
        }

        private void DeleteFilter()
        {
            // Resetting the selector alone does not update TaskFilter, so SetFilterFromCtr is
            // called explicitly.
            _ctrl.SelectedIndex = DateTaskModel.DATETASK_ALL; // без фильтра
            this.SetFilterFromCtr(true);
        }


        protected override void OnClick(object sender, EventArgs e)
        {
            base.OnClick(sender, e);
            // Re-applying after the base click keeps TaskFilter and the chip in line with whatever
            // the selector holds.
            SetFilterFromCtr(true);
        }
    }

    /// <summary>
    /// Same flow as the date filter, but it uses TaskType and the task-type selector.
    /// </summary>
    public class CtrITaskFilterType : CtrInfTaskFilter
    {
        private TypeUserTask _ctrl;

        public CtrITaskFilterType() : base()
        {
            _ctrl = new TypeUserTask();
            AddControls(_ctrl);
            _ctrl.DataChaged += OnDataChanged;
        }
        protected override void RefreshDataFilter()
        {
            _ctrl.SelectedIndex = TaskFilter.TaskType;
            SetFilterFromCtr(true);
        }

        private void OnDataChanged(object sender, EventArgs e)
        {
            this.SetFilterFromCtr(true);
        }
        private void SetFilterFromCtr(bool isSendChanged)
        {
            // ставим фильтр
            var taskType = _ctrl.SelectedIndex;
            this.TaskFilter.TaskType = taskType;
            // Only the PERS and POS types show a chip.
            if (taskType == TypeUserTaskModel.TYPETASK_PERS || taskType == TypeUserTaskModel.TYPETASK_POS)
            {
                AddValues(null);
                var d = new FilterValue();
                d.Text = TypeUserTaskModel.GetTextByIdx(taskType);
                d.Clicked += OnDeleteFilter;
                AddValues(d);
            }
            else
            {
                AddValues(null);
            }
            if (FilterChanged != null && isSendChanged)
                EventExtensions.Invoke<bool>(FilterChanged, this, true);

        }
        private void OnDeleteFilter(object sender, EventArgs e)
        {
            this.DeleteFilter();
        }

        private void DeleteFilter()
        {
            // Choosing TYPETASK_ALL removes the type restriction and drops the chip.
            _ctrl.SelectedIndex = TypeUserTaskModel.TYPETASK_ALL; // без фильтра
            this.SetFilterFromCtr(true);
        }


        protected override void OnClick(object sender, EventArgs e)
        {
            base.OnClick(sender, e);
            SetFilterFromCtr(true);
        }
    }
}
