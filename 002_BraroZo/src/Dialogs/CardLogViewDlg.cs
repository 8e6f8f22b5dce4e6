/*
 * Builds and shows a modal Android dialog for one log row of a task card, with its barcode, title,
 * article, an optional picture, counters, a quantity field, and Close and Refresh buttons. The
 * constructor stores the card, the model and the caller's handler, then CreateLogViewDlg inflates
 * the layout and styles each view. It uses the weight and mark settings to decide whether quantity
 * is typed by hand or only shown, and then shows the dialog. Typing in the quantity field writes
 * into CardData.quantity_scan and recalculates the extra parameter list and the totals through
 * SetAllQuantity, which reads its numbers from the SQLite database. Refresh copies CurrentQuantity
 * back into the card and passes it to MainModel.TryUpdateLog; on success it refreshes the card,
 * raises the handler and closes the dialog. The quantity property, the text handler and
 * SetAllQuantity all share CardData and the view fields, so every view must be looked up before
 * the first quantity is set.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using BraroZo;
using BraroZo.Controls;
using BraroZo.Core;
using BraroZo.DataBase;
using BraroZo.Https;
using BraroZo.Objects;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using Switch = Android.Widget.Switch;
using View = Android.Views.View;
using Button = Android.Widget.Button;
using ListView = Android.Widget.ListView;

namespace BraroZo.Dialogs
{
    /// <summary>
    /// The dialog is built and shown inside the constructor, so creating an instance is enough to
    /// open it; no separate show call exists. Its public properties let outside code read the
    /// current quantity and the two counter labels.
    /// </summary>
    public class CardLogViewDlg
    {
        #region Переменные
        /// <summary>Базовый контрол</summary>
        BaseControl BaseControl => MainActivity.BaseControl;
        /// <summary>Текущая карточка</summary>
        public DataCardEx CardData { get; private set; }
        /// <summary>Диалог карточки товара</summary>
        AlertDialog _dialog;
        /// <summary>Обработчик добавления/удаления строки журнала</summary>
        EventHandler<DataCardEx> _onLogSelHandler;
        /// <summary>Данные задания</summary>
        DataTaskHeader _taskData;

        /// <summary>Объект Полубайт, поле количества факт</summary>
        EditText _editQty;
        /// <summary>Объект Полубайт, поле количества по весу</summary>
        EditText _editWeightQty;
        /// <summary>Объект надпись количества по весу</summary>
        TextView _labelWeightQty;
        /// <summary>Объект картинка изделия</summary>
        ImageView _pictureArticle;
        /// <summary>Объект Полубайт с количеством этого товара уже в счетчике в задании</summary>
        public TextView AlreadyVal { get; private set; }
        /// <summary>Объект Полубайт общее количество, в том числе то, что уже в счетчике</summary>
        public TextView AllQty { get; private set; }
        /// <summary>Список доп. параметров</summary>
        ListView _lvAddParam;
        /// <summary>Одна строка добавления</summary>
        bool _isOneLogRow;
        /// <summary>Главная модель</summary>
        public MainModel MainModel { get; private set; }
        /// <summary>Тип поведения действия не печатать ценники</summary>
        private bool IsNotPricePrint => MainActivity.Instance.MainModel.IsNotPricePrint;
        /// <summary>Вес по справочнику</summary>
        private bool IsWeightBehavior
        {
            // True only when all three hold: a card is present, it is weighed by barcode or by
            // article, and the model is set not to print price tags. The barcode part of this test
            // depends on CardData.IsWeight, which CreateLogViewDlg overwrites from the barcode
            // data partway through building, so checks made before that point can differ from
            // later ones.
            get
            {
                if (CardData != null)
                {
                    if (CardData.IsWeight || CardData.IsWeightArticle)
                    {
                        if (IsNotPricePrint) return true;
                    }
                }
                return false;
            }
        }
        /// <summary>Текущее количество</summary>
        public decimal CurrentQuantity
        {
            // Reads the hidden weight field in weight mode and the manual field otherwise. Any
            // text that does not parse gives 0, so an empty field or text such as "abc" counts as
            // a zero quantity, which the Refresh button then rejects.
            get
            {
                decimal retq = 0.0M;
                if (IsWeightBehavior)
                {
                    if (ServiceFunc.TryParseDecimal(_editWeightQty.Text, out retq))
                        return retq;
                }
                else
                {
                    if (ServiceFunc.TryParseDecimal(_editQty.Text, out retq))
                        return retq;
                }
                return 0.0M;
            }
            // Only the third branch stores value. In weight mode the fields show quantity_barcode,
            // and for a checked Row or PackPlace mark they show quantity_scan; in both cases value
            // is ignored and the manual field is locked. Setting _editQty.Text also fires its
            // TextChanged handler, which in the manual branch repeats the parameter and total
            // update.
            set
            {
                if (CardData != null)
                {
                    if (IsWeightBehavior)
                    {
                        // The same text goes into all three fields so that the getter reads the
                        // stored weight through _editWeightQty even though that field stays hidden.
                        _editQty.Text = ServiceFunc.ToQuantityStr(CardData.quantity_barcode);
                        _labelWeightQty.Text = ServiceFunc.ToQuantityStr(CardData.quantity_barcode);
                        _editWeightQty.Text = ServiceFunc.ToQuantityStr(CardData.quantity_barcode);
                        _editQty.Enabled = false;
                        return;
                    }
                    if (CardData.marktype == (short)MarkType.Row || CardData.marktype == (short)MarkType.PackPlace)
                        if (MainModel.IsCheckMark)
                        {
                            _editQty.Text = ServiceFunc.ToQuantityStr(CardData.quantity_scan);
                            _labelWeightQty.Text = ServiceFunc.ToQuantityStr(CardData.quantity_scan);
                            _editWeightQty.Text = ServiceFunc.ToQuantityStr(CardData.quantity_scan);
                            _editQty.Enabled = false;
                            return;
                        }
                    // This test looks at the stored quantity_scan, not at value. A negative stored
                    // amount is reset to 0 and value is dropped; otherwise value replaces it. For
                    // example, a stored 2 with value 5 leaves 5 in both the card and the field.
                    if (CardData.quantity_scan < 0.0M)
                    {
                        CardData.quantity_scan = 0.0M;
                        _editQty.Text = "0";
                    }
                    else
                    {
                        CardData.quantity_scan = value;
                        _editQty.Text = ServiceFunc.ToQuantityStr(value);
                    }
                    // Keeps the cursor at the end of the text, so further typing appends to the
                    // number instead of landing in front of it.
                    _editQty.RequestFocus();
                    _editQty.SetSelection(_editQty.Text.Length);
                    // Доп. параметры
                    var adps = CardData.GetAdditionalParams(MainModel.CurTaskData.tasktype.with_price,
                        MainModel.CurTaskData.tasktype.with_goods,
                        MainModel.CurTaskData.tasktype.with_sum,
                        MainModel.BD_CardSums(CardData.article, CardData.time) + CurrentQuantity * (IsWeightBehavior ? 1 : CardData.quantity_barcode) * CardData.Price);
                    _lvAddParam.Adapter = new CustomListAdapterParVals(MainActivity.Instance, Resource.Layout.custom_adapter_item_parval, adps);
                    // With more than three parameters, the list is fixed to three rows of
                    // TextHeight*1.5+1 each, so it scrolls instead of stretching the dialog. The
                    // picture padding matches the size set for the image, which is also about
                    // three rows tall.
                    if (adps != null && adps.Count > 3) { // другое выравнивание
                        var list_lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                        _pictureArticle.SetPadding(5, 5, 5, 5);
                        list_lp.Height = BaseControl.GetPxSize(BaseControl.TextHeight * 1.5 + 1) * 3;
                        _lvAddParam.LayoutParameters = list_lp;
                    }
                }
            }
        }
        #endregion

        #region Конструкторы
        /// <summary>Конструктор</summary>
        /// <param name="card">Карточка для выбора фронта работ</param>
        public CardLogViewDlg(DataCardEx card, MainModel mainModel, EventHandler<DataCardEx> onLogSelHandler, bool isOneLogRow = false)
        {
            // The fields are set before CreateLogViewDlg runs, because building the views reads
            // CardData, MainModel, _taskData and _isOneLogRow.
            CardData = card;
            MainModel = mainModel;
            _taskData = mainModel.CurTaskData;
            _onLogSelHandler = onLogSelHandler;
            _isOneLogRow = isOneLogRow;
            CreateLogViewDlg();
        }
        #endregion

        #region Открытые методы
        /// <summary>Эффект границы для лэйбла</summary>
        /// <param name="textSizeIndex">Индекс размера текста</param>
        /// <param name="color">Цвет фона</param>
        private Drawable LabelRoundFrame(int textSizeIndex, Xamarin.Forms.Color color)
        {
            // The corner radius equals the pixel size of the chosen text size, so a label with
            // text index 3 gets corners as round as its own letters are tall.
            GradientDrawable gd = new GradientDrawable();
            gd.SetColor(color.ToAndroid()); // Changes this drawbale to use a single color instead of a gradient
            gd.SetCornerRadius(BaseControl.GetPxSize(BaseControl.GetTextSizeByIndex(textSizeIndex)));
            return gd;
        }
        /// <summary>Эффект границы для кнопок +-</summary>
        /// <param name="isPlus">Знак +</param>
        /// <returns></returns>
        private Drawable PlusMinusFrame(bool isPlus)
        {
            // The eight values are x/y radius pairs for the top-left, top-right, bottom-right and
            // bottom-left corners. Minus rounds only its left corners and plus only its right
            // ones, so with the square edit box between them the three form one pill shape.
            GradientDrawable gd = new GradientDrawable();
            gd.SetColor(BaseControl.BgrdProcParamColor.ToAndroid()); // Changes this drawbale to use a single color instead of a gradient
            int sz = BaseControl.GetPxSize(BaseControl.MinSizeButton / 2);
            float[] cr = new float[] { sz, sz, 0f, 0f, 0f, 0f, sz, sz };
            if (isPlus) cr = new float[] { 0f, 0f, sz, sz, sz, sz, 0f, 0f };
            gd.SetStroke(1, BaseControl.HeadBigTextColor.ToAndroid());
            gd.SetCornerRadii(cr);
            return gd;
        }
        /// <summary>Эффект границы для окна ввода</summary>
        /// <returns></returns>
        private Drawable EditFrame()
        {
            // A plain rectangle with no corner radius, so the edit box meets the rounded minus and
            // plus buttons with straight sides.
            GradientDrawable gd = new GradientDrawable();
            gd.SetColor(BaseControl.EditColor.ToAndroid()); // Changes this drawbale to use a single color instead of a gradient
            gd.SetStroke(1, BaseControl.HeadBigTextColor.ToAndroid());
            return gd;
        }
        #endregion

        #region Закрытые методы
        private void CreateLogViewDlg()
        {
            // The layout is inflated with no parent because it is only attached later through
            // SetContentView, after the dialog has been shown.
            var layout = LayoutInflater.From(MainActivity.Instance).Inflate(Resource.Layout.layout_log_dlg, null);
            layout.SetBackgroundColor(Color.White);

            var magImg = layout.FindViewById<ImageView>(Resource.Id.freeImg_00);
            magImg.SetImageResource(Resource.Drawable.Free_64);
            var img_lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            // One unit based on text size index 3, used in halves and quarters for most margins
            // below. If it came to 24 px, the icon would get margins of 12 on the left, 6 on top
            // and 6 on the right.
            var img_mrg = BaseControl.GetPxSize(BaseControl.GetTextSizeByIndex(3));
            img_lp.SetMargins(img_mrg / 2, img_mrg / 4, img_mrg / 4, 0);
            magImg.LayoutParameters = img_lp;
            // Иконка на мешоке
            var storeImg = layout.FindViewById<ImageView>(Resource.Id.LD_Result);
            // These icons are set before the null check, so they appear even when no card was
            // passed.
            storeImg.SetImageResource(Resource.Drawable.ic);
            var seller_img_lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            seller_img_lp.SetMargins(img_mrg / 2, 0, img_mrg / 2, 0);
            storeImg.LayoutParameters = seller_img_lp;

            if (CardData != null)
            {
                #region Настройки
                // BigPack and PackPlace cards show the bag icon, and Row and RowPgRwPglPanel cards
                // show the other icon. Any other mark type keeps the default icon set above.
                if (CardData.marktype == (short)MarkType.BigPack || CardData.marktype == (short)MarkType.PackPlace)  // Упаковка КИТАЙ
                    magImg.SetImageResource(Resource.Drawable.Bags2_64_Free);
                else if (CardData.marktype == (short)MarkType.Row || CardData.marktype == (short)MarkType.RowPgRwPglPanel) // Shoes марка
                    magImg.SetImageResource(Resource.Drawable.doors_128);
                // ШК
                TextView barcode = layout.FindViewById<TextView>(Resource.Id.DCLV_Barcode);
                // The field first shows the plain barcode in mustard; tapping the icon can switch
                // the text and its colour.
                barcode.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)BaseControl.GetTextSizeByIndex(3));
                barcode.SetTextColor(BaseControl.ColorMustard.ToAndroid());
                barcode.Text = CardData.barcode;
                // Reacts only for the same four mark types that received a special icon, so
                // tapping the default icon changes nothing.
                magImg.Click += delegate
                {
                    if (CardData != null)
                    {
                        if (CardData.marktype == (short)MarkType.BigPack || 
                            CardData.marktype == (short)MarkType.PackPlace ||
                            CardData.marktype == (short)MarkType.Row ||
                            CardData.marktype == (short)MarkType.RowPgRwPglPanel) // Упаковка КИТАЙ // марка
                        {
                            CardData.BarcodeOrMark = CardData.BarcodeOrMark;
                            barcode.Text = CardData.BarcodeOrMark;
                            // The colour tells which code is on screen: mustard by default, the
                            // scan-button colour when it equals markcode, and dark gray when it
                            // equals pdf417. The pdf417 test runs last, so it wins if both codes
                            // match.
                            Color tc = BaseControl.ColorMustard.ToAndroid();
                            if (CardData.BarcodeOrMark == CardData.markcode)
                                tc = BaseControl.ButtonIconScan.ToAndroid();
                            if (CardData.BarcodeOrMark == CardData.pdf417)
                                tc = BaseControl.ColorDarkGray.ToAndroid();
                            barcode.SetTextColor(tc);
                        }
                    }
                };
                // Наименование
                TextView title = layout.FindViewById<TextView>(Resource.Id.DCLV_Title);
                title.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)BaseControl.GetTextSizeByIndex(3));
                title.SetTextColor(BaseControl.TextColor.ToAndroid());
                title.Text = CardData.title;
                LinearLayout.LayoutParams title_lp = new
                    LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                title_lp.SetMargins(img_mrg / 2, 0, img_mrg / 2, 0);
                title.LayoutParameters = title_lp;
                // Артикул
                TextView article = layout.FindViewById<TextView>(Resource.Id.DCLV_Article);
                article.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)BaseControl.GetTextSizeByIndex(4));
                article.SetTextColor(BaseControl.HeadProcColor.ToAndroid());
                article.Text = CardData.article;
                // The list must be found here, because both the quantity setter and the text
                // handler later replace its adapter.
                _lvAddParam = layout.FindViewById<ListView>(Resource.Id.DCLVD_ListVLS);
                _lvAddParam.SetBackgroundColor(BaseControl.TaskCardColorS.ToAndroid());
                GradientDrawable divDrw = new GradientDrawable();
                divDrw.SetColor(BaseControl.BorderTaskCardColor.ToAndroid()); // Changes this drawbale to use a single color instead of a gradient
                _lvAddParam.Divider = divDrw;
                _lvAddParam.DividerHeight = 1;
                layout.FindViewById<LinearLayout>(Resource.Id.DCLll_Btns).SetBackgroundColor(BaseControl.TaskCardColorS.ToAndroid());
                GradientDrawable edt_wnd_grd = new GradientDrawable();
                edt_wnd_grd.SetColor(BaseControl.EditColor.ToAndroid()); // Changes this drawbale to use a single color instead of a gradient
                edt_wnd_grd.SetCornerRadius(BaseControl.GetPxSize(5));
                edt_wnd_grd.SetStroke(1, BaseControl.BorderNoActive.ToAndroid());
                // The rounded frame with an inactive border is applied to the container that holds
                // the quantity controls.
                layout.FindViewById<LinearLayout>(Resource.Id.DCLll_ll).Background = edt_wnd_grd;
                _pictureArticle = layout.FindViewById<ImageView>(Resource.Id.DCLV_ArticleImage);
                // An image is requested only when the card has an image URL. Without one, the view
                // is hidden and its maximum width set to 0 so it takes no room beside the text.
                if (!String.IsNullOrEmpty(CardData.image_url))
                {
                    // Sized about three list rows tall, the same height the parameter list is
                    // fixed to when it has more than three entries.
                    int imgSz = BaseControl.GetPxSize(BaseControl.TextHeight * 1.5 * 3 - 2);
                    _pictureArticle.Visibility = ViewStates.Visible;
                    _pictureArticle.SetMaxWidth(imgSz);
                    _pictureArticle.SetMinimumWidth(imgSz);
                    _pictureArticle.SetMaxHeight(imgSz);
                    _pictureArticle.SetMinimumHeight(imgSz);
                    _pictureArticle.SetAdjustViewBounds(true);
                    _pictureArticle.SetScaleType(ImageView.ScaleType.FitCenter);
                    _pictureArticle.SetPadding(5, 5, 5, 5);
                    // The picture is read through ModalWorker so that the download does not run in
                    // the UI code. The completion callback does nothing, so a failed download
                    // leaves the image empty without any message.
                    ModalWorker.Run<object, bool>("Чтение картинки", null,
                    (sndr, e) =>
                    {
                        // Below API level 26 no picture is loaded, yet the result is still
                        // reported as true. The picture is read here and shown on the main thread.
                        if ((int)Build.VERSION.SdkInt >= 26)
                        {
                            Bitmap bitmap;
                            using (var stream = ServiceFunc.GetURL(CardData.image_url).OpenStream())
                                bitmap = BitmapFactory.DecodeStream(stream);
                            // Android views may only be changed on the main thread, so the decoded
                            // bitmap and the picture icon are set inside this callback.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                _pictureArticle.SetImageBitmap(bitmap);
                                layout.FindViewById<ImageView>(Resource.Id.DCLV_pictIcon).SetImageResource(Resource.Drawable.PicIcon);
                            });
                        }
                        e.Result = true;
                    },
                    (sndr, ev) =>
                    {
                    }
                    );
                }
                else
                {
                    _pictureArticle.Visibility = ViewStates.Invisible;
                    _pictureArticle.SetMaxWidth(0);
                }

                // Расположение
                if (!CardData.is_task_article && _taskData.tasktype.is_strict_list)
                {
                    ImageView posLocImg = layout.FindViewById<ImageView>(Resource.Id.DCLV_PosLocImg);
                    posLocImg.SetImageResource(Resource.Drawable.pos_shelf2_128);
                    var posLoc_img_lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                    posLoc_img_lp.SetMargins(BaseControl.GetPxSize(5), 0, BaseControl.GetPxSize(5), 0);
                    posLocImg.LayoutParameters = posLoc_img_lp;
                    TextView posLoc = layout.FindViewById<TextView>(Resource.Id.DCLV_PosLoc);
                    posLoc.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)BaseControl.GetTextSizeByIndex(4));
                    posLoc.SetTextColor(BaseControl.AlertColor.ToAndroid());
                }
                else
                {
                    // Invisible alone would still hold the row's space, so its height is also set
                    // to 0 and only a quarter-unit bottom margin is left.
                    View articleRow = layout.FindViewById<LinearLayout>(Resource.Id.DCLV_Link);
                    articleRow.Visibility = ViewStates.Invisible;
                    LinearLayout.LayoutParams lp_visible = new
                        LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    lp_visible.Height = 0;
                    lp_visible.SetMargins(0, 0, 0, img_mrg / 4);
                    articleRow.LayoutParameters = lp_visible;
                }
                // Заработано
                TextView gotLab = layout.FindViewById<TextView>(Resource.Id.DCLV_GotVal);
                gotLab.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)BaseControl.GetTextSizeByIndex(4));
                gotLab.SetTextColor(BaseControl.HeadProcColor.ToAndroid());
                // In one-row mode the earned and total labels are made invisible but keep their
                // space, so the layout does not shift.
                if (_isOneLogRow)
                    gotLab.Visibility = ViewStates.Invisible;
                // Значение заработанного - Полубайт
                AlreadyVal = layout.FindViewById<TextView>(Resource.Id.DCLV_GotVal_FX);
                AlreadyVal.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)BaseControl.GetTextSizeByIndex(3));
                AlreadyVal.SetTextColor(BaseControl.ColorDarkGray.ToAndroid());
                AlreadyVal.Text = ServiceFunc.ToQuantityStr(CardData.quantity_all);
                AlreadyVal.Background = LabelRoundFrame(3, BaseControl.BgrdProcParamColor);
                AlreadyVal.SetPadding(img_mrg / 2, 0, img_mrg / 2, 0);
                if (_isOneLogRow)
                    AlreadyVal.Visibility = ViewStates.Invisible;
                var alw_lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                alw_lp.SetMargins(img_mrg / 2, 0, img_mrg / 2, 1);
                AlreadyVal.LayoutParameters = alw_lp;
                // Всего
                TextView ordLab = layout.FindViewById<TextView>(Resource.Id.DCLV_OrderVal);        // Заказ
                ordLab.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)BaseControl.GetTextSizeByIndex(4));
                ordLab.SetTextColor(BaseControl.HeadProcColor.ToAndroid());
                if (_isOneLogRow)
                    ordLab.Visibility = ViewStates.Invisible;
                // Полубайт всего
                AllQty = layout.FindViewById<TextView>(Resource.Id.DCLV_GotVal_FX1);
                AllQty.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)BaseControl.GetTextSizeByIndex(3));
                // This first call fills AllQty from the database before the quantity field exists;
                // the text handler and the setter call it again later.
                SetAllQuantity();
                AllQty.SetPadding(img_mrg / 2, 0, img_mrg / 2, 0);
                if (_isOneLogRow)
                    AllQty.Visibility = ViewStates.Invisible;
                var aq_lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                aq_lp.SetMargins(img_mrg / 2, 0, img_mrg / 2, 0);
                AllQty.LayoutParameters = aq_lp;
                // Вес по ШК
                MainModel.GetBarcodeData(CardData.barcode, out string id, out decimal qty, out bool isWeight);
                CardData.IsWeight = isWeight;
                LinearLayout wnd_edt_qty = layout.FindViewById<LinearLayout>(Resource.Id.DCLV_LL_QtyByHand);
                LinearLayout.LayoutParams lp_wnd_edt_qty = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                // Количество вручную
                _editQty = layout.FindViewById<EditText>(Resource.Id.DCLV_etQty);
                // The handler is attached before the first quantity is set at the end of this
                // block, so that first assignment already runs it. In weight mode it does nothing,
                // because there the field is locked and not the source of the quantity.
                _editQty.TextChanged += delegate
                {
                    if (!IsWeightBehavior)
                    {
                        decimal newQty = 0.0M;
                        ServiceFunc.TryParseDecimal(_editQty.Text, out newQty);
                        // Writing "0" into the field fires this handler again; on that second pass
                        // the text parses to 0, which is not negative, so the loop stops there.
                        // Text that does not parse also sets quantity_scan to 0, but the field
                        // keeps the text as typed.
                        if (newQty < 0.0M)
                        {
                            CardData.quantity_scan = 0.0M;
                            _editQty.Text = "0";
                        }
                        else
                            CardData.quantity_scan = newQty;
                        _editQty.RequestFocus();
                        _editQty.SetSelection(_editQty.Text.Length);
                        // Доп. параметры
                        var adps = CardData.GetAdditionalParams(MainModel.CurTaskData.tasktype.with_price,
                            MainModel.CurTaskData.tasktype.with_goods,
                            MainModel.CurTaskData.tasktype.with_sum,
                            MainModel.BD_CardSums(CardData.article, CardData.time) + CurrentQuantity * (IsWeightBehavior ? 1 : CardData.quantity_barcode) * CardData.Price);
                        _lvAddParam.Adapter = new CustomListAdapterParVals(MainActivity.Instance, Resource.Layout.custom_adapter_item_parval, adps);
                        if (adps != null && adps.Count > 3)
                        { // другое выравнивание
                            var list_lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                            list_lp.TopMargin = 5;
                            list_lp.Height = BaseControl.GetPxSize(BaseControl.TextHeight * 1.5 + 1) * 3;
                            _lvAddParam.LayoutParameters = list_lp;
                        }
                        // Recomputed after each edit, so the totals and counters follow the number
                        // as the user types it.
                        SetAllQuantity();
                    }
                };
                // Скрыть ручной ввод
                if (IsWeightBehavior || ((CardData.marktype == (short)MarkType.Row ||
                    CardData.marktype == (short)MarkType.PackPlace) && MainModel.IsCheckMark))
                {
                    wnd_edt_qty.Visibility = ViewStates.Invisible;
                    // A zero width and height are needed as well as Invisible, because Invisible
                    // alone keeps the block's space in the layout.
                    lp_wnd_edt_qty.Width = 0;
                    lp_wnd_edt_qty.Height = 0;
                    wnd_edt_qty.LayoutParameters = lp_wnd_edt_qty;
                }
                else
                {
                    wnd_edt_qty.Visibility = ViewStates.Visible;
                    // The block is 0.4 of the screen width; minus (0.113), the edit box (0.174)
                    // and plus (0.113) together add up to that 0.4.
                    lp_wnd_edt_qty.Width = BaseControl.GetPxSize(BaseControl.ScreenWidth * 0.4);
                    lp_wnd_edt_qty.Height = BaseControl.GetPxSize(BaseControl.MinSizeEdit);
                    wnd_edt_qty.LayoutParameters = lp_wnd_edt_qty;
                    // Количество -
                    View minusBtn = layout.FindViewById<LinearLayout>(Resource.Id.DCLV_LL_Qty_Minus);
                    minusBtn.Background = PlusMinusFrame(false);
                    // Touches on minus and plus go to MyTouchListener, which is given this dialog
                    // and the sign of the button.
                    minusBtn.SetOnTouchListener(new MyTouchListener(this, false));
                    var minus_btn_lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                    minus_btn_lp.Width = BaseControl.GetPxSize(BaseControl.ScreenWidth * 0.113);
                    minus_btn_lp.Height = BaseControl.GetPxSize(BaseControl.MinSizeEdit);
                    minus_btn_lp.Gravity = GravityFlags.Center;
                    minusBtn.LayoutParameters = minus_btn_lp;
                    ImageView minusBtnImg = layout.FindViewById<ImageView>(Resource.Id.DCLV_LL_MinusIcon);
                    minusBtnImg.SetImageResource(Resource.Drawable.documentMinus_64_2);
                    LinearLayout.LayoutParams minusBtnImg_lp = new
                        LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    minusBtnImg_lp.Gravity = GravityFlags.Center;
                    minusBtnImg.LayoutParameters = minusBtnImg_lp;
                    // Количество
                    View qtyEdit = layout.FindViewById<LinearLayout>(Resource.Id.DCLV_LL_QtyEdit);
                    qtyEdit.Background = EditFrame();
                    LinearLayout.LayoutParams qtyEdit_lp = new
                        LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    qtyEdit_lp.Width = BaseControl.GetPxSize(BaseControl.ScreenWidth * 0.174);
                    qtyEdit_lp.Height = BaseControl.GetPxSize(BaseControl.MinSizeEdit);
                    qtyEdit_lp.Gravity = GravityFlags.Center;
                    qtyEdit.LayoutParameters = qtyEdit_lp;
                    _editQty.SetTextColor(BaseControl.ColorDarkGray.ToAndroid());
                    // The negative vertical padding lets the text fit inside the fixed MinSizeEdit
                    // height of the box.
                    _editQty.SetPadding(0, BaseControl.GetPxSize(-5), 0, BaseControl.GetPxSize(-5));

                    // Количество +
                    View plusBtn = layout.FindViewById<LinearLayout>(Resource.Id.DCLV_LL_Qty_Plus);
                    plusBtn.Background = PlusMinusFrame(true);
                    plusBtn.SetOnTouchListener(new MyTouchListener(this, true));
                    var plus_btn_lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                    plus_btn_lp.Width = BaseControl.GetPxSize(BaseControl.ScreenWidth * 0.113);
                    plus_btn_lp.Height = BaseControl.GetPxSize(BaseControl.MinSizeEdit);
                    plus_btn_lp.Gravity = GravityFlags.Center;
                    plusBtn.LayoutParameters = plus_btn_lp;
                    ImageView plusBtnImg = layout.FindViewById<ImageView>(Resource.Id.DCLV_LL_PlusIcon);
                    plusBtnImg.SetImageResource(Resource.Drawable.documentPlus_64_2);
                    LinearLayout.LayoutParams plusBtnImg_lp = new
                        LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    plusBtnImg_lp.Gravity = GravityFlags.Center;
                    plusBtnImg.LayoutParameters = plusBtnImg_lp;
                }
                // Вес по ШК
                GradientDrawable gradient0 = new GradientDrawable();
                gradient0.SetColor(BaseControl.BgrdProcParamColor.ToAndroid()); // Changes this drawbale to use a single color instead of a gradient
                gradient0.SetCornerRadius(BaseControl.GetPxSize(BaseControl.MinSizeButton / 2));
                gradient0.SetStroke(1, BaseControl.HeadBigTextColor.ToAndroid());
                // Текст - количество по весам
                LinearLayout weightLabel = layout.FindViewById<LinearLayout>(Resource.Id.DCLV_LL_Weight);
                weightLabel.Background = gradient0;
                LinearLayout.LayoutParams weightLabel_lp = new
                    LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                _labelWeightQty = layout.FindViewById<TextView>(Resource.Id.DCLV_WeightLabel);
                // The read-only label takes the place of manual entry, at the same 0.4 width,
                // whenever manual entry is hidden.
                if (IsWeightBehavior || ((CardData.marktype == (short)MarkType.Row ||
                    CardData.marktype == (short)MarkType.PackPlace) && MainModel.IsCheckMark))
                {
                    weightLabel.Visibility = ViewStates.Visible;
                    weightLabel_lp.Width = BaseControl.GetPxSize(BaseControl.ScreenWidth * 0.4);
                    weightLabel_lp.Height = BaseControl.GetPxSize(BaseControl.MinSizeEdit);
                    weightLabel_lp.Gravity = GravityFlags.Center;
                    weightLabel.LayoutParameters = weightLabel_lp;
                    _labelWeightQty.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)BaseControl.GetTextSizeByIndex(2));
                    _labelWeightQty.SetTextColor(BaseControl.ColorDarkGray.ToAndroid());
                }
                else
                {
                    weightLabel.Visibility = ViewStates.Invisible;
                    weightLabel_lp.Width = 0;
                    weightLabel_lp.Height = 0;
                    weightLabel.LayoutParameters = weightLabel_lp;
                }
                // Поле ввода вес по ШК
                GradientDrawable gradient1 = new GradientDrawable();
                gradient1.SetColor(BaseControl.EditColor.ToAndroid()); // Changes this drawbale to use a single color instead of a gradient
                gradient1.SetCornerRadius(BaseControl.GetPxSize(BaseControl.MinSizeButton / 2));
                gradient1.SetStroke(1, BaseControl.HeadBigTextColor.ToAndroid());
                View weightEdit = layout.FindViewById<LinearLayout>(Resource.Id.DCLV_LL_QtyByWeight);
                weightEdit.Background = gradient1;
                LinearLayout.LayoutParams weightEdit_lp = new
                    LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                // The weight edit field is always collapsed. It is kept only because the
                // CurrentQuantity getter reads the weight from its text.
                _editWeightQty = layout.FindViewById<EditText>(Resource.Id.DCLV_etQty1);
                weightEdit.Visibility = ViewStates.Invisible;
                weightEdit_lp.Width = 0;
                weightEdit_lp.Height = 0;
                weightEdit.LayoutParameters = weightEdit_lp;
                // This must come after every view used by the setter and the handler has been
                // found. In weight mode the setter ignores the value and shows quantity_barcode
                // anyway.
                CurrentQuantity = IsWeightBehavior ? CardData.quantity_barcode : CardData.quantity_scan;
                #endregion
            }

            // Кнопка Закрыть
            GradientDrawable close_btn_grd = new GradientDrawable();
            close_btn_grd.SetColor(BaseControl.EditColor.ToAndroid()); // Changes this drawbale to use a single color instead of a gradient
            close_btn_grd.SetCornerRadius(BaseControl.GetPxSize(BaseControl.MinSizeButton / 2));
            close_btn_grd.SetStroke(1, BaseControl.HeadBigTextColor.ToAndroid());
            Button dlgBtnClose = layout.FindViewById<Button>(Resource.Id.DCLV_BtnClose);
            BaseControl.SetAndroidButtonAtributes(dlgBtnClose, false, true, true);
            dlgBtnClose.SetTextColor(BaseControl.ColorMustard.ToAndroid());
            dlgBtnClose.Background = close_btn_grd;
            // The Close button has the same 0.4 screen width as the Refresh button, so the two
            // line up.
            dlgBtnClose.LayoutParameters.Width = BaseControl.GetPxSize(BaseControl.ScreenWidth * 0.4);
            dlgBtnClose.SetPadding(0, -5, 0, -5);
            // Кнопка Обновить
            Button dlgBtnRefr = layout.FindViewById<Button>(Resource.Id.DCLV_BtnRefresh);
            BaseControl.SetAndroidButtonAtributes(dlgBtnRefr, false, false, true);
            dlgBtnRefr.LayoutParameters.Height = BaseControl.GetPxSize(BaseControl.MinSizeEdit) + 2;
            dlgBtnRefr.LayoutParameters.Width = BaseControl.GetPxSize(BaseControl.ScreenWidth * 0.4);
            dlgBtnRefr.SetPadding(0, -5, 0, -5);
            // Refresh is hidden whenever the quantity cannot be edited. This is the same test that
            // collapses the manual entry block.
            dlgBtnRefr.Visibility = (IsWeightBehavior || ((CardData.marktype == (short)MarkType.Row ||
                CardData.marktype == (short)MarkType.PackPlace) && 
                MainModel.IsCheckMark)) ? ViewStates.Invisible : ViewStates.Visible;
            // Расположение контейнера кнопок
            LinearLayout btnLayout = layout.FindViewById<LinearLayout>(Resource.Id.DCLV_BtnLayout);
            var btl_lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            // The button container is aligned to the right edge of the dialog.
            btl_lp.Gravity = GravityFlags.Right;
            btl_lp.SetMargins(0, img_mrg / 4, 0, img_mrg / 2);
            btnLayout.LayoutParameters = btl_lp;

            // Установка объекта и отображение
            var alert = new Android.App.AlertDialog.Builder(MainActivity.Instance);
            // Show is called before SetContentView; the inflated layout then replaces the dialog's
            // standard alert content.
            _dialog = alert.Create();
            _dialog.Show();
            _dialog.SetContentView(layout);
            // The dialog is one edit height narrower than the screen, and its height wraps its
            // content.
            int w = BaseControl.GetPxSize(BaseControl.ScreenWidth - BaseControl.MinSizeEdit);
            _dialog.Window.SetLayout(w, LinearLayout.LayoutParams.WrapContent);
            // The transparent window background removes the dialog's default frame, so only the
            // layout's own white background shows.
            _dialog.Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent));
            // Clearing these flags lets the EditText inside the dialog take focus and open the
            // soft keyboard, which an AlertDialog does not allow by default.
            _dialog.Window.ClearFlags(WindowManagerFlags.NotFocusable | WindowManagerFlags.AltFocusableIm);
            _dialog.Window.SetSoftInputMode(SoftInput.StateVisible);
            dlgBtnClose.Click += delegate
            {
                _dialog.Dismiss();
            };
            dlgBtnRefr.Click += delegate
            {
                // Zero or negative amounts are refused except in one-row mode. The check uses
                // CurrentQuantity, so unparseable text counts as 0 here.
                if (CurrentQuantity <= 0 && !_isOneLogRow)
                {
                    MessageBox.Show("Ошибка обновления товара с нулевым количеством!", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                // Weight mode writes the amount back into quantity_barcode; otherwise it goes into
                // quantity_scan.
                if (IsWeightBehavior)
                    CardData.quantity_barcode = CurrentQuantity;
                else
                    CardData.quantity_scan = CurrentQuantity;
                //Идентификатор задания
                MainModel.TryUpdateLog(null, MainModel.TaskId, CardData, 
                    (sndr1, ev1) =>
                    {
                        // Only on success is the card refreshed, the caller notified and the
                        // dialog closed; if the update fails, the dialog stays open with the
                        // entered value.
                        if (ev1)
                        {
                            CardData.Refresh();
                            _onLogSelHandler(this, CardData);
                            _dialog.Dismiss();
                        }
                    }, _isOneLogRow);
            };
            // Направить фокус и открыть клавиатуру
            if (_isOneLogRow && _editQty.Enabled)
            {
                if (MainActivity.Instance.IsVirtKeyboard)
                    _dialog.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
                _editQty.SetSelection(0, _editQty.Text.Length);
            }
        }
        /// <summary>
        /// Public, so code outside the dialog can also recalculate the two counters. It needs
        /// CardData, AllQty and AlreadyVal to be set before it runs.
        /// </summary>
        public void SetAllQuantity()
        {
            decimal quantity = 0.0M;
            decimal quantity_full = 0.0M;
            // Обновим значения
            using (SQLiteConn conn = new SQLiteConn(MainModel.DB.DBPath))
            {
                // The extra condition leaves out rows whose DateScan equals this card's time. The
                // fragment is passed into the database query along with the task, the article and
                // both quantities.
                string addDate = SqlText.Format(" AND DateScan !=  {0:T}", CardData.time);
                MainModel.IsQuantityExeedBD(conn,
                    MainModel.CurTaskData.task.task_id, CardData.article,
                    CardData.quantity_scan, CardData.quantity_barcode,
                    out quantity, out quantity_full, addDate);
            }
            // Формируем новые значения полей
            // Заработано всего
            if (MainModel.CurTaskData.tasktype.with_quantity)
            {
                // With quantities tracked by the task type, the background colour comes from the
                // card's own comparison of counted and total, and the text is shown as "counted из
                // total".
                Xamarin.Forms.Color qtyColor = CardData.GetBgrQtyColor(quantity, quantity_full);
                AllQty.Background = LabelRoundFrame(3, qtyColor);
                // The default background keeps the normal text colour; any other background gets
                // the edit colour for contrast.
                AllQty.SetTextColor(qtyColor == BaseControl.BgrdProcParamColor ? 
                    BaseControl.TextColor.ToAndroid () : BaseControl.EditColor.ToAndroid () );
                AllQty.Text = quantity.ToString() + " из " + quantity_full.ToString();
            }
            else AllQty.Text = quantity.ToString();
            // Заработано в счетчике
            AlreadyVal.Text = (quantity - CardData.quantity_barcode * CardData.quantity_scan).ToString();
        }
        #endregion
    }
}
