/*
 * Card view for one scanned item. SetCard takes a DataCardEx and the page's MainModel, then fills
 * the labels, warning, image and extra parameters and picks one of two quantity inputs. A weighed
 * item, when the global model's IsNotPricePrint is set, keeps its quantity in quantity_barcode and
 * is typed into InputQty1. Any other item keeps it in quantity_scan and uses InputQty with plus
 * and minus buttons. Each change writes back into CardData, rebuilds the parameter list and
 * recomputes the total, which for quantity tasks queries SQLite. The Add button copies the current
 * quantity into CardData and raises Added.
 */
using BraroZo.Core;
using BraroZo.Https;
using BraroZo.Objects;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Controls
{
    #region Partial

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardCardView : ContentView
    {
        /// <summary>
        /// Raised by OnAdd only after CardData holds the entered quantity; this view is passed as
        /// sender.
        /// </summary>
        public event EventHandler Added;

        /// <summary>
        /// Viem-модель данных карты
        /// </summary>
        public DataCardEx CardData { get; private set; }
        /// <summary>
        /// Высота строк в пикселах
        /// </summary>
        int RowHeight => Convert.ToInt32(BaseControl.TextHeight * 1.5);
        /// <summary>
        /// Модель главной страницы
        /// </summary>
        MainModel MainModel { get; set; }
        /// <summary>
        /// Базовый котнрол приложения
        /// </summary>
        BaseControl BaseControl => MainActivity.BaseControl;
        /// <summary>
        /// Тексты с сообщениями ошибок, каждая в отдельной строке через конец строки
        /// </summary>
        string Errors { get; set; }
        /// <summary>
        /// Сообщения об ошибках
        /// </summary>
        string ShowErrors
        {
            // Only the first line of Errors is returned, with an ellipsis added when a non-blank
            // second line follows; e.g. "A\nB" gives "A...", while "A\n" gives "A". OnShowErrMess
            // shows the full text.
            get
            {
                if (!string.IsNullOrWhiteSpace(Errors))
                {
                    string[] errs = Errors.Split("\n", StringSplitOptions.None);
                    if (errs.Length > 1 && !string.IsNullOrWhiteSpace(errs[1]))
                        return errs[0] + "...";
                    else
                        return errs[0];
                }
                else
                    return string.Empty;
            }
        }
        /// <summary>
        /// true - учет не в ценах
        /// </summary>
        bool IsNotPricePrint => MainActivity.Instance.MainModel.IsNotPricePrint;
        /// <summary>
        /// true - весовой товар в режиме учета весовой позиции штрихкодом (когда учет не в ценах)
        /// </summary>
        bool IsWeightBehavior 
        {
            // Reads the model through MainActivity.Instance, not the MainModel given to SetCard,
            // so it can be evaluated before a model is stored; it is false while CardData is null.
            get
            {
                if (CardData != null && CardData.IsWeight && IsNotPricePrint)
                    return true;
                else
                    return false;
            }
        }        
        /// <summary>
        /// Текущее введенное количество
        /// </summary>
        decimal CurrentQuantity
        {
            // Parses whichever entry belongs to the current mode; text that does not parse yields
            // 0 rather than an error.
            get
            {
                decimal quantity = 0;
                if (IsWeightBehavior)
                {
                    if (ServiceFunc.TryParseDecimal(InputQty1.Text, out quantity))
                        return quantity;
                }
                else if (ServiceFunc.TryParseDecimal(InputQty.Text, out quantity))
                {
                    return quantity;
                }
                return 0;
            }
            // In weighted mode the assigned value is ignored: all three fields show
            // CardData.quantity_barcode, so a new weight must already be in that field. Otherwise
            // a negative value is stored and shown as 0, and any other value goes to both InputQty
            // and quantity_scan.
            set
            {
                if (CardData != null)
                {
                    if (IsWeightBehavior)
                    {
                        lbQtyWeight.Text = ServiceFunc.ToQuantityStr(CardData.quantity_barcode);
                        InputQty.Text = ServiceFunc.ToQuantityStr(CardData.quantity_barcode);
                        InputQty1.Text = ServiceFunc.ToQuantityStr(CardData.quantity_barcode);
                    }
                    else if (value < 0)
                    {
                        CardData.quantity_scan = 0;
                        InputQty.Text = "0";
                    }
                    else
                    {
                        InputQty.Text = ServiceFunc.ToQuantityStr(value);
                        CardData.quantity_scan = value;
                    }
                    // The extra parameters include a sum built from the quantity, so they are
                    // rebuilt after every change; this step is skipped while no MainModel has been
                    // stored.
                    if (MainModel != null)
                        FillAdditionalParams(MainModel);
                    // lAlready shows CardData.quantity_all after the new scan quantity has been
                    // stored.
                    lAlready.Text = ServiceFunc.ToQuantityStr(CardData.quantity_all);
                    SetAllQuantity();
                }
            }
        }

        /// <summary>
        /// Only styles controls from BaseControl sizes and colors; no card data is read, so the
        /// counters show "0" until SetCard runs.
        /// </summary>
        public CardCardView()
        {
            InitializeComponent();

            //Верхняя рамка
            fBorder.BackgroundColor = BaseControl.EditColor;
            fBorder.Padding = 0;
            // Corner radius is a quarter of the minimum edit height; e.g. MinSizeEdit 40 gives 10.
            fBorder.CornerRadius = (float)BaseControl.MinSizeEdit / 4;
            //ШК-артикул
            iBC.Margin = new Thickness(lBC.FontSize / 2, lBC.FontSize / 4, lBC.FontSize / 4, 0);
            lBC.TextColor = BaseControl.ColorMustard;
            //Заголовок
            lTitle.Margin = new Thickness(lBC.FontSize / 2, 0, lBC.FontSize / 2, 0);
            //Артикул
            iArticle.Margin = new Thickness(lBC.FontSize / 2, 0, lBC.FontSize / 2, 0);
            lArticle.TextColor = BaseControl.HeadProcColor;
            //Дополнительные параметры
            AdditionalParams.BackgroundColor = BaseControl.TaskCardColorS;
            AdditionalParams.SeparatorColor = BaseControl.BorderTaskCardColor;
            AdditionalParams.SeparatorVisibility = SeparatorVisibility.Default;
            AdditionalParams.RowHeight = RowHeight;
            AdditionalParams.HasUnevenRows = true;
            //Основные данные
            lData.BackgroundColor = BaseControl.TaskCardColorS;
            lSpec.BackgroundColor = BaseControl.TaskCardColorS;
            //Штуки
            QtyLayout.Padding = new Thickness(lBC.FontSize / 4, 0, lBC.FontSize / 4, 0);
            lAlready.Text = "0";
            lbAlready.TextColor = BaseControl.HeadProcColor;
            lAlready.BackgroundColor = BaseControl.BgrdProcParamColor;
            lAll.Text = "0";
            lbAll.TextColor = BaseControl.HeadProcColor;
            lAll.BackgroundColor = BaseControl.BgrdProcParamColor;
            //Ввод количества
            fOty.Padding = 1;
            // The outer frame and inner frame form a ring: the outer one has padding 1 and
            // HeadBigTextColor, and the inner radius is 2 less than the outer radius.
            fOty.CornerRadius = (float)BaseControl.MinSizeButton / 2;
            fOty.BackgroundColor = BaseControl.HeadBigTextColor;
            // Entry frame takes 40% of the screen width; OnSizeChanged later copies its rendered
            // width to btAdd.
            fOty.WidthRequest = BaseControl.ScreenWidth * 0.4;
            fOty.HeightRequest = BaseControl.MinSizeEdit;
            fOtyInner.Padding = 0;
            fOtyInner.CornerRadius = (float)BaseControl.MinSizeButton / 2 - 2;
            fOtyInner.BackgroundColor = BaseControl.BgrdProcParamColor;
            slQty.BackgroundColor = BaseControl.HeadBigTextColor;
            InputQty.BackgroundColor = BaseControl.EditColor;
            //Подклад под ввод количества
            BottomStack.Padding = new Thickness(lBC.FontSize / 4, 0, lBC.FontSize / 4, lBC.FontSize / 2);
            //Кнопка добавления
            btAdd.HeightRequest = BaseControl.MinSizeEdit;
            //Сообщение
            lbAttention.TextColor = BaseControl.AlertColor;
            //Весовой ввод
            InputQty1.BackgroundColor = BaseControl.EditColor;
            InputQty1.WidthRequest = BaseControl.ScreenWidth * 0.4;
            //Изменение размера
            this.SizeChanged += OnSizeChanged;
            //Изображение
            ImageArticle.WidthRequest = RowHeight * 3 - 2;
            // The image is a square three rows high minus 2; e.g. RowHeight 30 gives 88. The
            // minimum requests keep it from shrinking below that.
            ImageArticle.HeightRequest = RowHeight * 3 - 2;

            ImageArticle.MinimumWidthRequest = RowHeight * 3 - 2;
            ImageArticle.MinimumHeightRequest = RowHeight * 3 - 2;
            InputQty.IsDecQtyCtrl = true;
            InputQty1.IsDecQtyCtrl = true;
        }

        /// <summary>
        /// Выставляем кол-во и цвет
        /// </summary>
        void SetAllQuantity()
        {
            // Without quantity checking the label is CardData.AllQty plus quantity_all; e.g. 5 and
            // 2 give "7".
            lAll.Text = (CardData.AllQty + CardData.quantity_all).ToString();
            // For task types with quantity, the label text is replaced by "N из M" from the
            // database, e.g. "7 из 10", and its color marks how the counts compare.
            if (MainModel.CurTaskData.tasktype.with_quantity)
            {
                decimal AllQuantity = 0;
                decimal AllBDQuantity = 0;

                // A connection is opened and disposed on each call, so every quantity change costs
                // one database query.
                using (DataBase.SQLiteConn conn = new DataBase.SQLiteConn(MainModel.DB.DBPath))
                {
                    MainModel.IsQuantityExeedBD(conn, MainModel.CurTaskData.task.task_id, CardData.article, CardData.quantity_scan, CardData.quantity_barcode, out AllQuantity, out AllBDQuantity);
                    lAll.BackgroundColor = CardData.GetBgrQtyColor(AllQuantity, AllBDQuantity);
                    // White text is used whenever GetBgrQtyColor returns anything other than the
                    // neutral parameter background.
                    lAll.TextColor = (lAll.BackgroundColor == BaseControl.BgrdProcParamColor) ? BaseControl.TextColor : Color.White;
                }
                lAll.Text = AllQuantity.ToString() + " из " + AllBDQuantity.ToString();
            }
        }
        /// <summary>
        /// Когда изменяется размер
        /// </summary>
        void OnSizeChanged(object sender, EventArgs e)
        {
            // Runs only once layout has given fOty a real height.
            if (fOty.Height > 0)
            {
                // If the labels column is less than a quarter font size taller than the entry
                // frame, BottomStack's top padding grows to close the gap; e.g. FontSize 16, fOty
                // 40 and labels 38 give 4 + 40 - 38 = 6.
                if (lbLabelsQty.Height - fOty.Height < (lBC.FontSize / 4))
                {
                    double Padd = lBC.FontSize / 4 + fOty.Height - lbLabelsQty.Height;
                    BottomStack.Padding = new Thickness(lBC.FontSize / 4, Padd, lBC.FontSize / 4, lBC.FontSize / 2);
                }
                // Add button takes the rendered width of the entry frame.
                btAdd.WidthRequest = fOty.Width;
            }
        }
        /// <summary>
        /// Установить карточку
        /// </summary>
        /// <param name="cardData">Данные для карты</param>
        /// <param name="model">Модель всей страницы учета документов</param>
        public void SetCard(DataCardEx cardData, MainModel model)
        {
            // Errors is cleared first so messages from a card set earlier do not carry over to
            // this one.
            Errors = string.Empty;

            //Карта
            CardData = cardData;
            MainModel = model;
            if (cardData != null)
            {
                // An empty article turns the title to the alert color.
                lTitle.TextColor = string.IsNullOrEmpty(cardData.article) 
                    ? BaseControl.AlertColor 
                    : BaseControl.ColorDarkGray;

                //Проверяем, может быть введенное кол-во только для весового товара (который распознался по ШК),
                //по него выполняем перерасчет
                CurrentQuantity = IsWeightBehavior ? cardData.quantity_barcode : cardData.quantity_scan;

                grQuantity.IsVisible = !IsWeightBehavior;

                //Фокус ввода количества                
                if (!IsWeightBehavior)
                {
                    InputQty.Focus();                    
                    InputQty.StartAnimation();
                }

                // In weighted mode a weight already read from the barcode is shown as a label, and
                // only a zero weight opens InputQty1 for typing; e.g. 0.350 shows the label and 0
                // shows the entry.
                lbQtyWeight.IsVisible = IsWeightBehavior && CurrentQuantity > 0;
                InputQty1.IsVisible = IsWeightBehavior && CurrentQuantity == 0;
                if (InputQty1.IsVisible)
                {
                    InputQty1.Focus();
                    InputQty1.StartAnimation();
                }

                //Проверки
                lSpecAttention.IsVisible = !cardData.is_task_article && model.CurTaskData.tasktype.is_strict_list;
                if (lSpecAttention.IsVisible)
                    Errors = "Товар не входит в спецификацию";
                //Проверка на непроставленный код товара
                if (!lSpecAttention.IsVisible)
                {
                    // A missing markcode is flagged for marktype 3 and, in the next check, a
                    // missing pdf417 for marktype 1, both only when the model's IsCheckMark is
                    // set.
                    lSpecAttention.IsVisible = (cardData.marktype == 3
                     && string.IsNullOrEmpty(cardData.markcode) && model.IsCheckMark);
                    Errors = "Введите код маркированного товара";
                }
                if (!lSpecAttention.IsVisible)
                {
                    lSpecAttention.IsVisible = (cardData.marktype == 1
                     && string.IsNullOrEmpty(cardData.pdf417) && model.IsCheckMark);
                    Errors = "Введите марку алкогольного товара";
                }
                //Проверки с ошибками марок
                if (!string.IsNullOrEmpty(cardData.MarkError))
                {
                    // A mark error always shows the warning. With nothing flagged before, it is
                    // the only message; otherwise it is added on a new line, which ShowErrors
                    // turns into a trailing ellipsis.
                    if (!lSpecAttention.IsVisible)
                    {
                        lSpecAttention.IsVisible = true;
                        Errors = cardData.MarkError;
                    }
                    else
                        Errors = Errors + "\n" + cardData.MarkError;
                }
                //Проигрывание звука ошибки
                if (lSpecAttention.IsVisible)
                {
                    // The error sound needs a strict-list task type or a mark error, so a missing
                    // code in a non-strict task warns without sound.
                    if (model.CurTaskData.tasktype.is_strict_list || !string.IsNullOrEmpty(cardData.MarkError))
                        ServiceFunc.PlayError();
                    // With the warning shown, the quantity block sits at End without expanding;
                    // otherwise it uses EndAndExpand.
                    QtyLayout.VerticalOptions = LayoutOptions.End;
                }
                else
                    QtyLayout.VerticalOptions = LayoutOptions.EndAndExpand;

                lbAttention.Text = ShowErrors;

                // The image is loaded only when a URL is present, after HttpToHttps; otherwise it
                // is hidden.
                if (!string.IsNullOrEmpty(cardData.image_url))
                {
                    ImageArticle.IsVisible = true;
                    ImageArticle.PictureUri = ServiceFunc.HttpToHttps(CardData.image_url);
                }
                else
                    ImageArticle.IsVisible = false;


                //Картинка штрих-кода
                if(CardData.marktype == 3 || CardData.marktype == 4)
                    iBC.Source = "Markcode.png";
                else if (CardData.marktype == 1 || CardData.marktype == 2)
                    iBC.Source = "Alcocode.png";
                else
                    iBC.Source = "Barcode.png";
                // Entry, labels and bottom stack are hidden only when the current task's
                // IsCounting is false; a missing model or task data keeps them visible.
                if (MainModel is not null && MainModel.CurTaskData != null && MainModel.CurTaskData.task.IsCounting == false)
                {
                    fOty.IsVisible = false;
                    lbLabelsQty.IsVisible = false;
                    BottomStack.IsVisible = false;
                }
                else
                {
                    fOty.IsVisible = true;
                    lbLabelsQty.IsVisible = true;
                    BottomStack.IsVisible = true;
                }
            }

            // Also runs when cardData is null, in which case the list keeps its previous items.
            FillAdditionalParams(model);

            // XAML bindings read the card's own properties; a null card gives a null context.
            BindingContext = CardData;
        }

        /// <summary>
        /// Заполняем дополнительные параметры
        /// </summary>
        /// <param name="model">Модель для заполнения</param>
        void FillAdditionalParams(MainModel model)
        {
            if (CardData != null)
            {
                // The sum passed in is the database sum for the article plus quantity times price,
                // with the quantity also multiplied by quantity_barcode outside weighted mode. For
                // example, DB sum 100, quantity 3, quantity_barcode 1 and price 25 give 175.
                _specValues = CardData.GetAdditionalParams(model.CurTaskData.tasktype.with_price, model.CurTaskData.tasktype.with_goods,
                    model.CurTaskData.tasktype.with_sum, model.BD_CardSums(CardData.article) + CurrentQuantity * (IsWeightBehavior ? 1 : CardData.quantity_barcode) * CardData.Price);
                AdditionalParams.ItemsSource = _specValues;
            }
        }
        /// <summary>
        /// Holds the list last given to AdditionalParams.
        /// </summary>
        private List<ParamValue> _specValues;
        
        /// <summary>
        /// Вызывает событие добавления карты из вьюшки
        /// </summary>
        /// <param name="e">Параметры</param>
        void OnAdded(EventArgs e)
        {
            // The null-conditional call does nothing when no handler is attached.
            Added?.Invoke(this, e);
        }

        /// <summary>
        /// Добавить карту в документ
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Параметры</param>
        void OnAdd(object sender, EventArgs e)
        {
            if (CardData != null)
            {
                // The quantity goes into the field for the active mode before Added is raised, so
                // handlers read the final value from CardData.
                if (IsWeightBehavior) //весовой товар распознается штрихкодом и учет не в ценах
                    CardData.quantity_barcode = CurrentQuantity;
                else
                    CardData.quantity_scan = CurrentQuantity;
                OnAdded(e);
            }
        }
        /// <summary>
        /// Плюсуем штуку
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Параметры</param>
        void OnPlus(object sender, EventArgs e)
        {
            AddQuantity();
            // lbMax gets the highlight animation, which is not awaited.
            StartPushAnimPlusMinus(lbMax);
        }

        /// <summary>
        /// Добавить кол-во
        /// </summary>
        public void AddQuantity()
        {
            InputQty1.ChangeFocus(false);
            // Goes through the setter, which already refreshes the totals; SetAllQuantity then
            // runs once more.
            CurrentQuantity = CurrentQuantity + 1;
            SetAllQuantity();
        }

        /// <summary>
        /// Минусуем 
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Параметры</param>
        void OnMinus(object sender, EventArgs e)
        {
            // Decrement only above zero. A fractional value such as 0.5 becomes -0.5, which the
            // setter stores as 0.
            if (CurrentQuantity > 0)
                CurrentQuantity = CurrentQuantity - 1;
            if(CurrentQuantity < 0)
                CurrentQuantity = 0;
            // The highlight is async and not awaited, so the totals refresh right away instead of
            // after the animation.
            StartPushAnimPlusMinus(lbMin);
            SetAllQuantity();
        }
        /// <summary>
        /// Анимация для кнопки плюс\мнус
        /// </summary>
        /// <param name="bt">Стэк для изменения</param>
        async void StartPushAnimPlusMinus(StackLayout bt)
        {
            // The original color is saved before the tap highlight; a tap during the highlight
            // leaves it to the running animation.
            if (bt.BackgroundColor == BaseControl.BtDisableColor)
                return;
            Color oldClr = bt.BackgroundColor;
            bt.BackgroundColor = BaseControl.BtDisableColor;
            // Fades to half opacity over 250 ms, holds for 300 ms, restores the saved color, then
            // fades back over 250 ms, about 800 ms in all.
            await bt.FadeTo(0.5, 250);
            await System.Threading.Tasks.Task.Delay(300);
            bt.BackgroundColor = oldClr;
            await bt.FadeTo(1, 250);
        }
        /// <summary>
        /// Тап по штрих-коду
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Параметры</param>
        void OnBarcode(object sender, EventArgs e)
        {
            if (CardData != null )
            {
                // A tap changes the barcode label's color only for marktype 3 or 1; any other type
                // is ignored.
                if (CardData.marktype == 3 || CardData.marktype == 1)
                {
                    // Reassigns the property to itself so that its setter runs; the color is then
                    // picked from the value it holds afterwards.
                    CardData.BarcodeOrMark = CardData.BarcodeOrMark;
                    // The color shows which code is displayed: markcode, pdf417, or any other
                    // value.
                    if (CardData.BarcodeOrMark == CardData.markcode)
                        lBC.TextColor = BaseControl.ButtonIconScan;
                    else if (CardData.BarcodeOrMark == CardData.pdf417)
                        lBC.TextColor = BaseControl.ColorDarkGray;
                    else
                        lBC.TextColor = BaseControl.ColorMustard;
                }
            }
        }

        /// <summary>
        /// При вводе количества для небесового товара
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Параметры</param>
        void OnInputQtyChanging(object sender, EventArgs e)
        {
            // Acts only outside weighted mode, and only when the typed value differs from the
            // stored quantity_scan.
            if (!IsWeightBehavior && CardData.quantity_scan != CurrentQuantity)
            {
                decimal quantity = 0;
                ServiceFunc.TryParseDecimal(InputQty.Text, out quantity);
                // Negative input is replaced by 0 in both the entry and quantity_scan; e.g. typing
                // -2 leaves 0.
                if (quantity < 0)//Если получилось отрицательное кол-во
                {
                    CardData.quantity_scan = 0;
                    InputQty.Text = "0";
                }
                else
                    CardData.quantity_scan = quantity;
                if (MainModel != null)
                    FillAdditionalParams(MainModel);
                lAlready.Text = ServiceFunc.ToQuantityStr(CardData.quantity_all);
                SetAllQuantity();
            }
        }

        /// <summary>
        /// При вводе количества для весового товара
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Параметры</param>
        void OnInputQtyChangingWeight(object sender, EventArgs e)
        {
            // Counterpart of OnInputQtyChanging for weighted mode: it reads InputQty1 and writes
            // quantity_barcode, then refreshes the parameters and totals the same way.
            if (IsWeightBehavior && CardData.quantity_barcode != CurrentQuantity)
            {
                decimal quantity = 0;
                ServiceFunc.TryParseDecimal(InputQty1.Text, out quantity);
                if (quantity < 0)//Если получилось отрицательное кол-во
                {
                    CardData.quantity_barcode = 0;
                    InputQty1.Text = "0";
                }
                else
                    CardData.quantity_barcode = quantity;
                if (MainModel != null)
                    FillAdditionalParams(MainModel);
                lAlready.Text = ServiceFunc.ToQuantityStr(CardData.quantity_all);
                SetAllQuantity();
            }
        }
        /// <summary>
        /// Открыть окно с сообщениямми об ошибках
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Параметры</param>
        void OnShowErrMess(object sender, EventArgs e)
        {
            // Shows all lines of Errors, while lbAttention shows only the first.
            Dialogs.MessageBox.Show(Errors, "Внимание!", Dialogs.MessageBoxButtons.OK, Dialogs.MessageBoxIcon.Exclamation);
        }
    }

    #endregion Partial
}
