/*
 * Shows one task's details on a page and reports the user's choice through a single callback given
 * to the constructor. The constructor picks the colors, header text and visible action button from
 * the task argument and the operation id, then FillSpec builds the label/value rows shown in
 * InfoSpecRowsView. The get button runs the longest path: OnGetToWork, then LoadTask, then, if the
 * task type asks for it, SelectClassifier with a card download. Every path ends by invoking
 * _onSelectHandler with true or false, and the caller decides what to do next.
 */
using BraroZo.Controls;
using BraroZo.Core;
using BraroZo.DataBase;
using BraroZo.Https;
using BraroZo.Model;
using BraroZo.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskViewDlg : ContentPage
    {
        /// <summary>
        /// Set when the get action starts, so repeated taps return at once. It is cleared only when
        /// the user answers No to the waiting-task question.
        /// </summary>
        bool _onGet = false;


        /// <summary>
        /// OPER_VIEW has no branch in the constructor, so the header is left as it is and only
        /// btGet can be visible.
        /// </summary>
        public const int OPER_VIEW = 0;
        public const int OPER_CLOSE = 1;
        public const int OPER_UNDO = 2;


        /// <summary>
        /// Makes the constructor show btToWaiting with its own header text.
        /// </summary>
        public const int OPER_TOWAIT = 3;

        /// <summary>
        /// Stays null when no task is passed and there is no current task. FillSpec is then
        /// skipped.
        /// </summary>
        private DataTask _task;
        /// <summary>
        /// Rows built by FillSpec. A row whose third argument is true is a section title with an
        /// empty value.
        /// </summary>
        private List<ParamValue> _specValues;
        /// <summary>
        /// Always called with a null sender. False means back or cancel; true means the shown
        /// action was confirmed.
        /// </summary>
        private EventHandler<bool> _onSelectHandler;

        BaseControl BaseControl
        {
            get
            {
                return MainActivity.BaseControl;
            }
        }

        /// <summary>
        /// Twice the text height, rounded to int. For example, a TextHeight of 20.4 gives 40.8,
        /// which becomes 41.
        /// </summary>
        private int RowHeight
        {
            get
            {
                return Convert.ToInt32(BaseControl.TextHeight * 2.0); 
            }
        }

        public MainModel MainModel
        {
            get; private set;
        }

        public TaskViewDlg(MainModel mainModel, DataTask task, int operID, EventHandler<bool> onSelectHandler)
        {
            MainModel = mainModel;
            _onSelectHandler = onSelectHandler;
            InitializeComponent();
            if (task != null)
            {
                _task = task;
                TopStack.BackgroundColor = BaseControl.HeadTaskColor;
                // For a waiting task the get button reads "continue", and OnGetToWork only clears
                // the waiting flag instead of loading.
                if (task.isWaiting)
                    btGet.Text = "Продолжить";
            }
            else 
            {
                // If there is also no current task, _task stays null and no rows are filled.
                if (mainModel.CurTaskData != null)
                {
                    _task = mainModel.CurTaskData.task;
                }
                btGet.IsVisible = false;
                TopStack.BackgroundColor = BaseControl.HeadProcColor;
            }
            btBack.BackgroundColor = Color.Transparent;

            fBorder.Margin = BaseControl.MinSizeButton/2;
            fBorder.Padding = 0;
            fBorder.CornerRadius = (float)(BaseControl.MinSizeButton / 4);
            fBorder.BorderColor = BaseControl.BorderTaskCardColor;
            fPos.Padding = 0;
            fPos.CornerRadius = (float)lPos.FontSize * 2;
            fPos.Margin = lPos.FontSize;
            fPos.HeightRequest = BaseControl.MinSizeButton;
            fPos.WidthRequest = BaseControl.MinSizeButton;
            lNum.TextSizeIndex = 5;
            lNum.TextColor = BaseControl.EditColor;
            lNum.BackgroundColor = BaseControl.NumColor;
            lNum.MinimumWidthRequest = BaseControl.MinSizeButton;
            
            lComment.Margin = new Thickness(lPos.FontSize, 0, lPos.FontSize, 0);
            slBottom.Margin = lPos.FontSize;
            slComment.Margin = new Thickness(lPos.FontSize, 0, lPos.FontSize, lPos.FontSize);

            lInfo.BackgroundColor = BaseControl.BorderTaskCardColor;
            InfoSpecRowsView.BackgroundColor = BaseControl.TaskCardColorS;
            InfoSpecRowsView.SeparatorColor = BaseControl.BorderTaskCardColor;
            InfoSpecRowsView.RowHeight = RowHeight;

            // Bindings in the XAML resolve against _task, which may be null.
            BindingContext = _task;

            SizeChanged += OnSizeChanged;
            if (_task != null)
                FillSpec();

            btBack.ImageSource = BaseControl.BorderWidth == 1 ? "BackWS.png" : "BackW.png";
            if (operID == OPER_UNDO)
            {
                lbHeader.Text = "Отмена задания";
                btUndo.IsVisible = true;
            }
            else if (operID == OPER_CLOSE)
            {
                lbHeader.Text = "Завершение задания";
                btClose.IsVisible = true;
            }
            else if (operID == OPER_TOWAIT)
            {
                lbHeader.Text = "Перевод задания в отложенные";
                btToWaiting.IsVisible = true;
            }
            // Hides the bottom panel when no action button is visible, for example OPER_VIEW with
            // a null task argument.
            if (!btUndo.IsVisible && !btClose.IsVisible && !btGet.IsVisible && !btToWaiting.IsVisible)
            {
                slBottom.IsVisible = false;
            }
        }

        private void FillSpec()
        {
            _specValues = new List<ParamValue>();
            _specValues.Add(new ParamValue("Задание:", string.Empty, true));

            // DateTime.MinValue marks a task with no planned start, so the text "не задано" is
            // shown instead.
            if (_task.TimePlan != DateTime.MinValue)
                _specValues.Add(new ParamValue("приступить", ServiceFunc.DateTimeToStrOut(_task.TimePlan), false));
            else
                _specValues.Add(new ParamValue("приступить", "не задано", false));
            // The duration is converted to whole minutes, so 30 becomes "30 мин.".
            if (_task.workduration != null)
                _specValues.Add(new ParamValue("отведено", Convert.ToInt32(_task.workduration).ToString() + " мин.", false));

            if (_task.taskprops != null && _task.taskprops.Count() > 0)
            {
                foreach (var item in _task.taskprops)
                {
                    // Properties with a missing name or value are skipped.
                    if (item.propname != null && item.propvalue != null)
                        _specValues.Add(new ParamValue(item.propname, item.propvalue, false));
                }
            }

            // Planned and counted figures are added only when the shown task is the current task.
            if (MainModel.CurTaskData != null && MainModel.CurTaskData.task != null && MainModel.CurTaskData.task == _task)
            {
                int itemCount = 0;
                // itemCount comes back through the out parameter and is the number of planned
                // positions.
                List<DataCardEx> recspec = MainModel.BD_GetSpecForShow(null, MainModel.TaskId, false, out itemCount);
                if (itemCount > 0)
                {
                    // Sum of planned quantities over all returned rows.
                    decimal summ = recspec.Sum(m => m.quantity);
                    _specValues.Add(new ParamValue("артикулы", itemCount.ToString() + " поз.", false));
                    _specValues.Add(new ParamValue("количество", summ.ToString(), false));
                }

                _specValues.Add(new ParamValue("взято в работу", ServiceFunc.DateTimeToStrOut(MainModel.CurTaskData.task.TimeStart), false));
                _specValues.Add(new ParamValue("прошло", ServiceFunc.GetTimeSpan(DateTime.Now - MainModel.CurTaskData.task.TimeStart), false));
                _specValues.Add(new ParamValue("Посчитано:", string.Empty, true));
                // itemCount is reused here as the count of positions with any scanned quantity.
                // When nothing was planned, every returned row counts as counted.
                if (itemCount > 0)
                {
                    itemCount = recspec.Where(x => x.quantity_scan > 0).Count();
                    _specValues.Add(new ParamValue("артикулы", itemCount.ToString() + " поз.", false));
                }
                else                
                    _specValues.Add(new ParamValue("артикулы", recspec.Count.ToString() + " поз.", false));             
                // Each scan is multiplied by the barcode's pack quantity. A barcode for 6 units
                // scanned 2 times adds 12.
                decimal sumscan = recspec.Sum(m => m.quantity_barcode * m.quantity_scan);
                _specValues.Add(new ParamValue("количество", sumscan.ToString(), false));
                // Rows with no article are goods that were scanned but not found.
                int itemNull = recspec.Where(x => (string.IsNullOrEmpty(x.article))).Count();
                _specValues.Add(new ParamValue("неизвестные товары", itemNull.ToString() + " поз.", false));
                if (MainModel.CurTaskData.tasktype.with_sum)
                {
                    // The sum row appears only for task types flagged with_sum.
                    _specValues.Add(new ParamValue("сумма", ServiceFunc.ToPriceStr(MainModel.BD_SumLog(MainModel.TaskId)), false));
                }
            }

            InfoSpecRowsView.ItemsSource = _specValues;
            // Height is fixed to fit all rows with one extra unit per row. For example, 8 rows at
            // 41 give (41 + 1) * 8 = 336.
            InfoSpecRowsView.HeightRequest = (RowHeight + 1) * _specValues.Count;
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // Width is 0 before the first layout, so nothing is resized then. Each action button
            // takes half the card width.
            if (fBorder.Width > 0)
            {
                btGet.WidthRequest = fBorder.Width / 2;
                btUndo.WidthRequest = fBorder.Width / 2;
                btClose.WidthRequest = fBorder.Width / 2;
                btToWaiting.WidthRequest = fBorder.Width / 2;
                fPos.HeightRequest = BaseControl.MinSizeButton;
                fPos.MinimumHeightRequest = BaseControl.MinSizeButton;
                fPos.MinimumWidthRequest = BaseControl.MinSizeButton;
                fPos.WidthRequest = BaseControl.MinSizeButton;
            }
        }

        /// <summary>
        /// Returning true stops the platform from handling back itself; the callback with false is
        /// reported instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            _onSelectHandler.Invoke(null, false);
            return true;
        }

        private void OnBack(object sender, EventArgs e)
        {
            _onSelectHandler.Invoke(null, false);
        }

        private void OnGetToWork(object sender, EventArgs e)
        {
            if (_onGet)
                return;
            _onGet = true;
            // A waiting task is resumed by clearing its waiting flag in the database, with no HTTP
            // load.
            if (_task.isWaiting)
            {
                MainModel.BD_StTaskIsWaiting(_task.task_id, false);
                _onSelectHandler.Invoke(null, true);
            }
            else if (MainModel.IsPersistWaitingTasks())
            {
                // Asks before taking a new task while a waiting one exists. Yes loads the task; No
                // clears _onGet so the button works again.
                MessageBox.Show("У вас есть отложенное задание." + "Продолжить работу с новым заданием ?", "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, (sender2, ev2) =>
                {
                    if (ev2 == DialogResult.Yes)
                        this.LoadTask();
                    else
                        _onGet = false;
                });
            }
            else
                LoadTask();
        }

        private void LoadTask()
        {
            // The callback's Item2 holds error text, and Item1 holds the loaded task and its task
            // type.
            MainModel.HTTP_LoadTask(_task.task_id, (sender2, ev2) =>
            {
                if (!string.IsNullOrEmpty(ev2.Item2))
                {
                    // "ОТМЕНА" is not reported as an error, but it still ends with false and the
                    // task undone on the server.
                    if (ev2.Item2 != "ОТМЕНА")
                        Device.BeginInvokeOnMainThread(() => { ErrorHandler.Report(new Exception(ev2.Item2));});
                    _onSelectHandler.Invoke(null, false);
                    // Undo is queued on the main thread after the caller has already been told
                    // false.
                    Device.BeginInvokeOnMainThread(() => { MainModel.HTTP_UndoTaskEx(_task.task_id); });
                    return;
                }
                bool isLoadPrices = ev2.Item1.tasktype.with_price;
                bool isLoadGoods = ev2.Item1.tasktype.with_goods;
                string storeId = ev2.Item1.task.store_id;

                // These task types need card data before work starts, so the true result is
                // deferred to SelectClassifier.
                if (ev2.Item1.tasktype.IsLoadDataBefore)
                {
                    SelectClassifier(isLoadPrices, isLoadGoods, storeId);
                    return;
                }

                if (ev2 != null)
                    _onSelectHandler.Invoke(null, true);
                else
                    _onGet = false;
            });
        }

        /// <summary>
        /// Opens a modal selection dialog. If the user confirms with a non-empty selection, cards
        /// are downloaded for it. If the download fails, the dialog opens again, so the user can
        /// retry until it succeeds or they cancel. If the user confirms with nothing selected, it
        /// reports true without loading. Cancelling reports false and undoes the task.
        /// </summary>
        private void SelectClassifier(bool isLoadPrices, bool isLoadGoods, string storeId)
        {
            SelectClassifierDlg selClassifDlg;
            selClassifDlg = new SelectClassifierDlg(MainModel, (sender4, ev4) =>
            {
                if (ev4 != null && ev4.Item1)
                {
                    if (ev4.Item2 != null && ev4.Item2.Count > 0)
                    {
                        try
                        {
                            // The callback runs when the download finishes: an empty string means
                            // success, and any other text is an error message.
                            MainModel.HTTP_GetCardsArrayData(string.Empty, ev4.Item2, MainModel, isLoadPrices, isLoadGoods, storeId, (sender5, ev5) =>
                            {
                                if (!string.IsNullOrEmpty(ev5))
                                {
                                    if (ev5 != "ОТМЕНА")
                                        Device.BeginInvokeOnMainThread(() => { ErrorHandler.Report(new Exception(ev5)); });
                                    Device.BeginInvokeOnMainThread(() => { SelectClassifier(isLoadPrices, isLoadGoods, storeId); });
                                    return;
                                }
                                _onSelectHandler.Invoke(null, true);
                            });
                        }
                        catch (Exception) 
                        {
                            _onSelectHandler.Invoke(null, false);
                            Device.BeginInvokeOnMainThread(() => { MainModel.HTTP_UndoTaskEx(_task.task_id); });
                        }
                    }
                    else
                        _onSelectHandler.Invoke(null, true);
                }
                else
                {
                    _onSelectHandler.Invoke(null, false);
                    Device.BeginInvokeOnMainThread(() => { MainModel.HTTP_UndoTaskEx(_task.task_id); });
                }
                // The dialog is popped in every branch, right after starting the download and
                // before the download's callback has run.
                this.Navigation.PopModalAsync();
                selClassifDlg = null;
            });
            this.Navigation.PushModalAsync(selClassifDlg);
        }

        /// <summary>
        /// Undo, close and to-waiting only confirm with true; the caller performs the operation
        /// matching the operID it passed in.
        /// </summary>
        private void OnUndo(object sender, EventArgs e)
        {
            _onSelectHandler.Invoke(null, true);
        }

        private void OnClose(object sender, EventArgs e)
        {            
            _onSelectHandler.Invoke(null, true);
        }

        private void OnToWaiting(object sender, EventArgs e)
        {
            _onSelectHandler.Invoke(null, true);
        }
    }
}
