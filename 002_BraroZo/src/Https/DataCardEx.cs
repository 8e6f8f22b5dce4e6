/*
 * DataCardBar is a barcode with its pack quantity. DataCardEx extends DataCardSpec with scan state
 * (codes, scan counts, price, stock, printed labels) and is built from a server card plus the
 * scanned code. Its many read-only properties feed the card screen and the journal and
 * specification rows. Only IsSelected, IsChecked and BarcodeOrMark raise change notifications, so
 * after other fields change Refresh must be called to update the bindings. Clone gives an
 * independent copy without subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using BraroZo.Controls;
using BraroZo.Core;

namespace BraroZo.Https
{
    /// <summary>
    /// Штрихкод карточки
    /// </summary>
    public class DataCardBar
    {
        public string barcode { get; set; }
        /// <summary>Кол-во в упаковке (1 - штучный)</summary>
        public decimal quantity { get; set; }
    }

    /// <summary>
    /// Карточка с данными сканирования (карточка на экране, строка журнала и спецификации)
    /// </summary>
    public class DataCardEx : DataCardSpec, INotifyPropertyChanged
    {
        /// <summary>
        /// The three codes that BarcodeOrMark cycles through, in the order barcode, markcode,
        /// pdf417.
        /// </summary>
        public string barcode { get; set; }
        public string markcode { get; set; }
        public string pdf417 { get; set; }
        /// <summary>Ошибка проверки марки</summary>
        public string MarkError { get; set; }
        /// <summary>Кол-во сканирований</summary>
        public decimal quantity_scan { get; set; }
        /// <summary>Кол-во на штрихкод (упаковка, вес)</summary>
        public decimal quantity_barcode { get; set; } = 1;
        /// <summary>Уже добавлено в журнал по артикулу</summary>
        public decimal quantity_all { get; set; }
        /// <summary>Вес из штрихкода</summary>
        public bool IsWeight { get; set; }
        /// <summary>Товар из спецификации задания</summary>
        public bool is_task_article { get; set; }
        /// <summary>Время сканирования (DateScan строки журнала)</summary>
        public DateTime time { get; set; }
        public decimal? price { get; set; }
        public decimal? old_price { get; set; }
        public int pricecard_type { get; set; }
        /// <summary>Остаток, null - не известен</summary>
        public decimal? goods { get; set; }
        /// <summary>Напечатано ценников</summary>
        public decimal print_qty { get; set; }

        public DataCardEx() { }

        /// <summary>
        /// Карточка по данным сервера; code - отсканированный штрихкод или артикул
        /// </summary>
        public DataCardEx(DataCard card, string code)
        {
            article = card.article;
            title = card.title;
            cardclass_id = card.cardclass_id;
            mesname = card.mesname;
            mestype = card.mestype;
            is_pricers_for_tenth = card.is_pricers_for_tenth;
            mesname_for_tenth = card.mesname_for_tenth;
            marktype = card.marktype;
            cardprops = card.cardprops;
            cardbars = card.cardbars;
            image_url = card.image_url;
            // The specification quantity and ids are copied only when the server card is a
            // DataCardSpec; otherwise they keep their default values.
            if (card is DataCardSpec spec)
            {
                quantity = spec.quantity;
                spec_id = spec.spec_id;
                specitem = spec.specitem;
            }
            // Штрихкод сканирования, для артикула - первый штрихкод карточки
            var bar = card.cardbars?.FirstOrDefault(b => b.barcode == code) ?? card.cardbars?.FirstOrDefault();
            if (bar != null)
            {
                barcode = bar.barcode;
                // A zero or negative pack quantity is treated as 1 so that AllQty is never zeroed
                // or negated.
                quantity_barcode = bar.quantity > 0 ? bar.quantity : 1;
            }
            // A newly built card counts as one scan.
            quantity_scan = 1;
        }

        public bool IsWeightArticle => mestype == 1;

        public decimal Price => price ?? 0;

        /// <summary>Всего количество строки</summary>
        public decimal AllQty => quantity_scan * quantity_barcode;

        bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Raises a notification for all properties, because BcgrClr, MargPos and MargPos1
                // depend on selection.
                _isSelected = value;
                Refresh();
            }
        }

        bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        // 0 - штрихкод, 1 - марка, 2 - pdf417
        int _codeIdx;
        /// <summary>
        /// Показываемый код; присваивание переключает на следующий непустой код
        /// </summary>
        public string BarcodeOrMark
        {
            // Index 0, or any index other than 1 or 2, shows the barcode.
            get { return _codeIdx == 1 ? markcode : _codeIdx == 2 ? pdf417 : barcode; }
            set
            {
                // The assigned value is ignored; assignment only moves on to the next code.
                // Starting from the current index, the first later index with a non-empty code is
                // taken, and index 0 is always accepted. With barcode and pdf417 set but markcode
                // empty, the cycle is 0 to 2 and back to 0. The loop always stops by i = 3, which
                // returns to the current index.
                string[] codes = { barcode, markcode, pdf417 };
                for (int i = 1; i <= 3; i++)
                {
                    int idx = (_codeIdx + i) % 3;
                    if (idx == 0 || !string.IsNullOrEmpty(codes[idx]))
                    {
                        _codeIdx = idx;
                        break;
                    }
                }
                // Notifies even when the index did not change, for example when only the barcode
                // exists.
                OnPropertyChanged(nameof(BarcodeOrMark));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Перерисовать все привязки
        /// </summary>
        public void Refresh()
        {
            // A null property name tells bindings that every property may have changed.
            OnPropertyChanged(null);
        }

        public DataCardEx Clone()
        {
            // MemberwiseClone is shallow and also copies the event delegate. Clearing it keeps the
            // original's subscribers from being notified by the copy. Reference-type members such
            // as cardbars stay shared with the original.
            var res = (DataCardEx)MemberwiseClone();
            res.PropertyChanged = null;
            return res;
        }

        public bool IsFinded(string findStr)
        {
            // Case-insensitive substring search across article, barcode, title and mark code;
            // empty fields never match.
            return DataTask.Contains(article, findStr) || DataTask.Contains(barcode, findStr)
                || DataTask.Contains(title, findStr) || DataTask.Contains(markcode, findStr);
        }

        /// <summary>
        /// Цвет количества: превышение - тревога, выполнено - хорошо, иначе обычный
        /// </summary>
        public Color GetBgrQtyColor(decimal qty, decimal full)
        {
            // Checked in order: exceeding wins. For example 3 of 2 is an alert, 2 of 2 is good,
            // and 0 of 0 stays neutral because full must be positive.
            if (qty > full)
                return BaseControl.AlertColor;
            if (qty == full && full > 0)
                return BaseControl.GoodColor;
            return BaseControl.BgrdProcParamColor;
        }

        /// <summary>
        /// Параметры карточки: цена, остаток, сумма и характеристики
        /// </summary>
        public List<ParamValue> GetAdditionalParams(bool withPrice, bool withGoods, bool withSum, decimal sum)
        {
            // Parameters are added in a fixed order: price, old price if any, stock, sum, then the
            // card properties.
            var res = new List<ParamValue>();
            if (withPrice)
            {
                res.Add(new ParamValue("Цена", Price.ToPriceStr(), false));
                if (old_price.HasValue)
                    res.Add(new ParamValue("Старая цена", old_price.Value.ToPriceStr(), false));
            }
            if (withGoods)
                res.Add(new ParamValue("Остаток", goods.HasValue ? ServiceFunc.ToQuantityStr(goods.Value) : "нет данных", false));
            if (withSum)
                res.Add(new ParamValue("Сумма", sum.ToPriceStr(), false));
            if (cardprops != null)
            {
                foreach (var p in cardprops)
                    res.Add(new ParamValue(p.propname, p.propvalue, false));
            }
            return res;
        }

        #region Привязки строк журнала и спецификации
        BaseControl BC => MainActivity.BaseControl;

        /// <summary>
        /// Treated as true when no main activity or model is available.
        /// </summary>
        public bool IsNotPricePrint => MainActivity.Instance?.MainModel?.IsNotPricePrint ?? true;

        /// <summary>
        /// MinValue means no scan time was set, so the date text is empty.
        /// </summary>
        public string DateStr => time == DateTime.MinValue ? string.Empty : time.ToString("dd.MM HH:mm:ss");

        public string ImageBC => marktype == 3 || marktype == 4 ? "Markcode.png" : marktype == 1 || marktype == 2 ? "Alcocode.png" : "Barcode.png";

        /// <summary>Скан / кол. в упаковке</summary>
        public string ScanQty => ServiceFunc.ToQuantityStr(quantity_scan) + " / " + ServiceFunc.ToQuantityStr(quantity_barcode);

        /// <summary>
        /// With pack quantity 1 only the scan count is shown; with 3 scans of a 6-pack the text is
        /// the two numbers joined by "x".
        /// </summary>
        public string ScanQtyEx => quantity_barcode == 1 ? ServiceFunc.ToQuantityStr(quantity_scan)
            : ServiceFunc.ToQuantityStr(quantity_scan) + "x" + ServiceFunc.ToQuantityStr(quantity_barcode);

        public FormattedString FullTitle
        {
            get
            {
                var fs = new FormattedString();
                // The article span appears only when an article exists; without one, TitleColor
                // shows the title in the alert color.
                if (!string.IsNullOrEmpty(article))
                    fs.Spans.Add(new Span { Text = article + " ", TextColor = BaseControl.HeadProcColor });
                fs.Spans.Add(new Span { Text = title, TextColor = TitleColor });
                return fs;
            }
        }

        public Color TitleColor => string.IsNullOrEmpty(article) ? BaseControl.AlertColor : BaseControl.TextColor;

        public string articleOrBarcode => string.IsNullOrEmpty(article) ? barcode : article;

        /// <summary>Строка спецификации задания</summary>
        public bool isShowTaskQty => is_task_article;

        public Color ArticleColor => is_task_article ? BaseControl.HeadProcColor : BaseControl.AlertColor;

        public string SumQty => ServiceFunc.ToQuantityStr(AllQty);

        public string TaskQty => ServiceFunc.ToQuantityStr(quantity);

        /// <summary>
        /// Rows outside the specification always use the neutral background. Specification rows
        /// compare total scanned quantity with the planned quantity.
        /// </summary>
        public Color BgrQtyColor => is_task_article ? GetBgrQtyColor(AllQty, quantity) : BaseControl.BgrdProcParamColor;

        /// <summary>
        /// Text switches to EditColor whenever the background is alert or good, meaning any
        /// non-neutral state.
        /// </summary>
        public Color TxtQtyColor => BgrQtyColor == BaseControl.BgrdProcParamColor ? BaseControl.TextColor : BaseControl.EditColor;

        public Color BcgrClr => IsSelected ? BaseControl.ColorMustard : BaseControl.BorderTaskCardColor;

        /// <summary>
        /// Selected rows are shifted right by a quarter of MinSizeEdit (MargPos1 by a sixth), for
        /// example 10 for a size of 40.
        /// </summary>
        public Thickness MargPos => IsSelected ? new Thickness(BC.MinSizeEdit / 4, 0, 0, 0) : new Thickness(0);

        public Thickness MargPos1 => IsSelected ? new Thickness(BC.MinSizeEdit / 6, 0, 0, 0) : new Thickness(0);

        public Color AddColor => BaseControl.AddRowProcColor;

        public double AddWidth => BC.MinSizeButton;

        public Color DeleteColor => BaseControl.DelRowProcColor;

        public double DeleteWidth => BC.MinSizeButton;
        #endregion
    }
}
