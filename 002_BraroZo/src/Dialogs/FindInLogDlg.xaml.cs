/*
 * Shows the journal rows that match a search string, lets the user tick rows by tapping them, and
 * deletes the ticked rows from the database and from the list. The caller's rows are filtered into
 * a separate collection bound to the list view; on Back the owner learns through the handler
 * whether anything was deleted.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using BraroZo.Controls;
using BraroZo.Https;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Dialogs.DialogsModel
{
    /// <summary>
    /// Строки журнала, найденные по тексту: отмеченные строки удаляются.
    /// Результат: true - журнал изменён; окно закрывает владелец.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FindInLogDlg : ContentPage
    {
        readonly EventHandler<bool> _onCloseHandler;
        readonly ObservableCollection<DataCardEx> _rows;
        bool _isChanged;

        BaseControl BaseControl { get { return MainActivity.BaseControl; } }

        public MainModel MainModel { get; private set; }

        public FindInLogDlg(MainModel model, string findStr, ObservableCollection<DataCardEx> logRows, EventHandler<bool> onCloseHandler)
        {
            MainModel = model;
            _onCloseHandler = onCloseHandler;
            InitializeComponent();

            TopStack.BackgroundColor = BaseControl.HeadProcColor;
            btBack.BackgroundColor = Color.Transparent;
            btBack.ImageSource = BaseControl.BorderWidth == 1 ? "BackWS.png" : "BackW.png";
            lbFind.TextColor = BaseControl.ColorMustard;
            LogRowsView.SeparatorColor = BaseControl.BorderTaskCardColor;
            LogRowsView.RowHeight = ShellPageProc.LogRowHeight;

            // пустая строка - все записи журнала
            var found = (logRows ?? new ObservableCollection<DataCardEx>()).Where(r => string.IsNullOrEmpty(findStr) || r.IsFinded(findStr)).ToList();
            foreach (var row in found)
            {
                // Ticks left on the same row objects from earlier use are cleared, so only rows
                // ticked here are deleted.
                row.IsChecked = false;
            }
            // A new collection, so removing rows here leaves the caller's collection unchanged,
            // although the row objects are shared.
            _rows = new ObservableCollection<DataCardEx>(found);
            LogRowsView.ItemsSource = _rows;
            lbFind.Text = string.IsNullOrEmpty(findStr) ? "Все записи журнала" : $"Поиск: \"{findStr}\"";
        }

        /// <summary>
        /// Нажатие на строку отмечает её (или снимает отметку)
        /// </summary>
        void OnSelectRow(object sender, EventArgs e)
        {
            // The tapped view's BindingContext is the row it shows; a tap on anything else is
            // ignored.
            var item = (sender as View)?.BindingContext as DataCardEx;
            if (item != null)
            {
                item.IsChecked = !item.IsChecked;
            }
        }

        void OnDelete(object sender, EventArgs e)
        {
            // Copied to a list first, because removing items from _rows while enumerating it would
            // throw.
            var marked = _rows.Where(r => r.IsChecked).ToList();
            foreach (var item in marked)
            {
                MainModel.BD_DeleteFromLog(null, MainModel.TaskId, item);
                _rows.Remove(item);
            }
            // The flag only ever turns on, so a later delete with nothing ticked does not hide an
            // earlier deletion.
            _isChanged |= marked.Count > 0;
        }

        void OnBack(object sender, EventArgs e)
        {
            _onCloseHandler(this, _isChanged);
        }

        protected override bool OnBackButtonPressed()
        {
            OnBack(this, EventArgs.Empty);
            return true;
        }
    }
}
