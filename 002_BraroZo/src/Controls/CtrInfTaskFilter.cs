using System;
using BraroZo.Framework;
using BraroZo.Objects;
using Xamarin.Forms;

namespace BraroZo.Controls
{
    /// <summary>
    /// Контрл для фильтра: в заголовок ставится тип фильтра,
    /// в котом содержится неизменяемый текст.
    /// Наследник:
    /// 1-ый - переопределяет RefreshDataFilter для установки свойства
    /// 2-ой - переопределяет OnClick - для действий при клике
    /// </summary>
    public class CtrInfTaskFilter : CtrlInf
    {
        #region [Свойства]
        /// <summary>
        /// Класс фильтра
        /// </summary>
        public TaskFilter _taskFilter;
        /// <summary>
        /// Assigning the filter always runs RefreshDataFilter, so a subclass that does not override
        /// it throws on first assignment.
        /// </summary>
        public TaskFilter TaskFilter { get => _taskFilter; set { _taskFilter = value; RefreshDataFilter(); } }
        #endregion

        #region [События]
        /// <summary>
        /// Raised with true whenever the filter value is rewritten from the embedded control.
        /// </summary>
        public EventHandler<EventArgs<bool>> FilterChanged;
        #endregion

        #region [Методы]
        /// <summary>
        /// Метод наследника будет вызываться автоматически при установке фильтра
        /// </summary>
        protected virtual void RefreshDataFilter()
        {
            // Fails loudly so a subclass cannot silently skip mapping the filter onto its control.
            throw new Exception(String.Format("Не переопределен метод {0}.RefreshDataFilter", this.GetType().FullName));
        }

        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        public CtrInfTaskFilter()
        {
            this.TypeView = TypeViewCtrlInf.ArrowEx;
            this.IsShowInfoExValue = true;
        }
    }
}
