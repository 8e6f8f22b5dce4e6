/*
 * A Xamarin.Forms page for working through one task. It takes codes from a hardware scanner, a
 * camera button or the search entry, resolves them through MainModel into a product card, and
 * shows that card in CardCard. For counting tasks, it writes the card to the log and may print it
 * before the next card replaces it. Below the card, the log and spec lists appear twice: in a
 * short pane (LogRowsView/SpecRowsView) and a full pane (LogRowsView2/SpecRowsView2).
 * RefreshLogSpec rebinds both panes. The search entry's placeholder doubles as the current mode
 * and decides what a search or scan does. The constructor builds the layout, loads the lists and
 * opens the scanner; CloseScaner releases the scanner.
 */
using SkiaSharp;
using BraroZo.Controls;
using BraroZo.Core;
using BraroZo.DataBase;
using BraroZo.Dialogs.DialogsModel;
using BraroZo.Https;
using BraroZo.Scanner;
using BraroZo.UserSettings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using static BraroZo.Controls.BaseControl;

namespace BraroZo.Dialogs
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ShellPageProc : ContentPage
  {

    /// <summary>
    /// Backed directly by the full log list's ItemsSource with no field of its own, so it reads as
    /// null until RefreshLogSpec first binds an ObservableCollection.
    /// </summary>
    public ObservableCollection<DataCardEx> LogRows
    {
      get { return LogRowsView2.ItemsSource as ObservableCollection<DataCardEx>; }
      set { LogRowsView2.ItemsSource = value; }
    }

    public ObservableCollection<DataCardEx> SpecRows
    {
      get { return SpecRowsView2.ItemsSource as ObservableCollection<DataCardEx>; }
      set { SpecRowsView2.ItemsSource = value; }
    }

    /// <summary>
    /// Currently highlighted rows of the full log and spec lists; the setters below keep each row's
    /// IsSelected flag in step with these fields.
    /// </summary>
    DataCardEx _currentLogItem, _currentSpecItem;
    public DataCardEx CurrentLogItem
    {
      get { return _currentLogItem; }
      // Clears the highlight on the previous row first, then highlights and stores the new one; a
      // null value only removes the previous highlight.
      set
      {
        if (_currentLogItem != null)
        {
          _currentLogItem.IsSelected = false;
        }
        if (value is not null)
        {
          value.IsSelected = true;
          this._currentLogItem = value;
        }
      }
    }
    public DataCardEx CurrentSpecItem
    {
      get { return _currentSpecItem; }
      set
      {
        if (_currentSpecItem != null)
        {
          _currentSpecItem.IsSelected = false;
        }
        if (value is not null)
        {
          value.IsSelected = true;
          this._currentSpecItem = value;
        }
      }
    }

    /// <summary>
    /// Switches both the short and the full pane to the log tab, so the two panes always show the
    /// same tab.
    /// </summary>
    void OnLog2(object sender, EventArgs e)
    {
      SetBottomPage(true);
      SetBottomPage2(true);
    }

    void OnSpec2(object sender, EventArgs e)
    {
      SetBottomPage(false);
      SetBottomPage2(false);
    }

    /// <summary>
    /// Full-pane counterpart of SetBottomPage. The placeholder is recomputed last because
    /// GetFindPlaceholder reads SpecLayout2.IsVisible, which is set just above.
    /// </summary>
    public void SetBottomPage2(bool isLog)
    {
      lLog2.TextColor = isLog ? ActiveTextColor : SettingsColor;
      lSpec2.TextColor = isLog ? SettingsColor : ActiveTextColor;
      LogLine2.IsVisible = isLog;
      SpecLine2.IsVisible = !isLog;
      LogLayout2.IsVisible = isLog;
      SpecLayout2.IsVisible = !isLog;
      eFindProc.Placeholder = GetFindPlaceholder();
    }


    /// <summary>
    /// Styles the full log/spec pane and opens it on the log tab.
    /// </summary>
    private void SetLogSpecControls()
    {
      HeadLogSpecStack.BackgroundColor = EditColor;
      LogLayout2.BackgroundColor = EditColor;
      bDevider2.Color = ProcLogColor;

      LogLine2.WidthRequest = BaseControl.ScreenWidth / 3;
      SpecLine2.WidthRequest = BaseControl.ScreenWidth / 3;
      LogLine2.Color = ActiveTextColor;
      SpecLine2.Color = ActiveTextColor;

      HeadLogSpecStack.Padding = new Thickness(0, BaseControl.MinSizeEdit / 5, 0, BaseControl.MinSizeEdit / 5);

      LogRowsView2.SeparatorColor = BorderTaskCardColor;
      // Full-pane rows are taller than short-pane rows by a sixth of MinSizeEdit; e.g. TextHeight
      // 20 gives LogRowHeight 68, and MinSizeEdit 48 adds 8, giving 76.
      LogRowsView2.RowHeight = LogRowHeight + Convert.ToInt32(BaseControl.MinSizeEdit / 6);
      LogRowsView2.HasUnevenRows = false;

      SpecRowsView2.SeparatorColor = BorderTaskCardColor;
      SpecRowsView2.RowHeight = LogRowHeight + Convert.ToInt32(BaseControl.MinSizeEdit / 6);
      SpecRowsView2.HasUnevenRows = false;

      SetBottomPage2(true);
    }


    /// <summary>
    /// Holds the most recently created card dialog; each tap or swipe that opens a card replaces
    /// it.
    /// </summary>
    CardLogViewDlg _cardLogViewDlg;

    /// <summary>
    /// Opens the tapped log row in a card dialog. The sender is the LogCardView whose
    /// BindingContext is the row. Extra properties are loaded once and cached on the row, while
    /// quantity_all is re-read from the database on every tap. When the dialog reports back, spec
    /// and the short log are refreshed without reloading the log from the database, and the row
    /// redraws itself.
    /// </summary>
    void OnSelectLog(object sender, EventArgs e)
    {
      LogCardView crd = sender as LogCardView;

      DataCardEx item = crd.BindingContext as DataCardEx;

      if (item.cardprops == null)
      {
        item.cardprops = MainModel.BD_GetAddProp(null, item.article);
      }
      item.quantity_all = MainModel.BD_GetSumArticle(null, MainModel.TaskId, item.article, item.barcode);
      // Captured before the dialog is created so the selection setter runs only when a different
      // row was tapped.
      bool isCur = (item == _currentLogItem);

      _cardLogViewDlg = null;
      _cardLogViewDlg = new CardLogViewDlg(item, MainModel, (sndr3, ev3) =>
      {
        RefreshLogSpec(true);
        item.Refresh();
      }, false);
      if (!isCur)
      {
        CurrentLogItem = item;
      }
    }

    /// <summary>
    /// Swipe-to-delete on a log row. The row is removed from the database first, then from the
    /// bound collection so the list updates at once. The field is cleared directly because the
    /// deleted row needs no highlight change. Any exception is passed to ErrorHandler instead of
    /// escaping the event handler.
    /// </summary>
    private void OnDeleteLog(object sender, EventArgs e)
    {
      try
      {
        DataCardEx item = (sender as SwipeItemView).BindingContext as DataCardEx;
        MainModel.BD_DeleteFromLog(null, MainModel.TaskId, item);
        LogRows.Remove(item);
        _currentLogItem = null;
        RefreshLogSpec(false);
      }
      catch (Exception E1)
      {
        ErrorHandler.Report(E1);
      }
    }

    /// <summary>
    /// Maps a LogCardViewLight back to its row; the card sits directly inside the ViewCell, so one
    /// Parent step reaches the cell whose BindingContext is the row.
    /// </summary>
    private DataCardEx GetLogItemData(object sender)
    {
      if (sender is not null)
      {
        LogCardViewLight crd = (LogCardViewLight)sender;
        if (crd is not null)
        {
          var cell = crd.Parent as ViewCell;
          if (cell.View is not null)
          {
            return cell.BindingContext as DataCardEx;
          }
        }
      }
      return null;
    }



    /// <summary>
    /// Selects the tapped spec row unless it is already the stored current one; any exception is
    /// swallowed, so a failed lookup leaves the selection as it was.
    /// </summary>
    void OnSelectSpec(object sender, EventArgs e)
    {
      try
      {
        var item = GetSpecItemData(sender);
        if (item != _currentSpecItem)
        {
          CurrentSpecItem = item;
        }
      }
      catch (Exception E1)
      {
      }
    }

    /// <summary>
    /// Same lookup as GetLogItemData, but the spec card is nested one container deeper, so two
    /// Parent steps are needed to reach the ViewCell.
    /// </summary>
    private DataCardEx GetSpecItemData(object sender)
    {
      if (sender is not null)
      {
        SpecCardViewLight crd = (SpecCardViewLight)sender;
        if (crd is not null)
        {
          var cell = crd.Parent.Parent as ViewCell;
          if (cell.View is not null)
          {
            return cell.BindingContext as DataCardEx;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Index of the last spec row matched by FindInSpec; -1 means the next search starts from the
    /// top. FillCard resets it for each new card.
    /// </summary>
    private int _findedSpecIdx = -1;

    /// <summary>
    /// Searches the spec list and wraps around, so repeating the same search steps through all
    /// matches. Example: 5 rows, last hit at 2 → rows 3 and 4 are checked, then 0, 1 and 2. With no
    /// previous hit, or when the last hit was the final row, the scan starts at 0. The second loop
    /// includes the last hit itself, so a single matching row is found again.
    /// </summary>
    private void FindInSpec(string findStr)
    {
      if (_findedSpecIdx < 0 || _findedSpecIdx >= SpecRows.Count() - 1)
      {
        for (int i = 0; i < SpecRows.Count(); i++)
        {
          if (IsFindSpec(i, findStr))
          {
            return;
          }
        }
      }
      else
      {
        for (int i = _findedSpecIdx + 1; i < SpecRows.Count(); i++)
        {
          if (IsFindSpec(i, findStr))
          {
            return;
          }
        }

        for (int i = 0; i <= _findedSpecIdx; i++)
        {
          if (IsFindSpec(i, findStr))
          {
            return;
          }
        }
      }

      //Поиск штрихкода в базе
      string art = MainModel.GetArticleByBarcode(MainModel.TaskId, findStr);
      // Reached only when no row matched the text itself: the text is treated as a barcode, and
      // the article it maps to for this task is searched from the top of the list.
      if (!string.IsNullOrEmpty(art))
      {
        for (int i = 0; i < SpecRows.Count(); i++)
        {
          if (IsFindSpec(i, art))
          {
            return;
          }
        }
      }
      MessageBox.Show("Нет позиций соответствующих поиску", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Row i matches when its IsFinded accepts the text; a match records the index, selects the row
    /// unless it is already highlighted and scrolls the full spec list to it. Returning true makes
    /// the caller stop searching.
    /// </summary>
    private bool IsFindSpec(int i, string findStr)
    {
      if (SpecRows[i].IsFinded(findStr))
      {
        _findedSpecIdx = i;
        var item = SpecRows[i];
        if (!item.IsSelected)
        {
          CurrentSpecItem = item;
        }
        SpecRowsView2.ScrollTo(item, ScrollToPosition.MakeVisible, true);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Non-null while the log search dialog is open; FindInLog uses it to refuse to open a second
    /// dialog, for example on repeated scans.
    /// </summary>
    FindInLogDlg _findInLogDlg;
    /// <summary>
    /// Shows the log search as a modal dialog over the current LogRows. Its callback closes the
    /// modal, frees the guard field, and reloads both lists only when the dialog reports true.
    /// </summary>
    private void FindInLog(string findStr)
    {
      if (_findInLogDlg == null)
      {
        _findInLogDlg = new FindInLogDlg(MainModel, findStr, LogRows, (sndr, ev) =>
        {
          Navigation.PopModalAsync();
          _findInLogDlg = null;
          if (ev)
          {
            RefreshLogSpec(false);
          }
        });
        Navigation.PushModalAsync(_findInLogDlg);
      }
    }

    /// <summary>
    /// Swipe action that adds a spec row as a card. For counting tasks, the row's article is fed
    /// through the normal barcode path on the scan page. For other tasks, a card dialog opens
    /// directly, prefilled with the quantity still left for that article.
    /// </summary>
    void OnAddArticle(object sender, EventArgs e)
    {
      if (MainModel.CurTaskData.task.IsCounting)
      {
        var item = (sender as SwipeItemView).BindingContext as DataCardEx;
        IsActiveScanPage = true;
        item.is_task_article = true;
        GetCardByBarcode(item.article);
        return;
      }

      SwipeItemView crd = sender as SwipeItemView;
      DataCardEx item1 = crd.BindingContext as DataCardEx;
      item1.is_task_article = true;
      decimal QtyRest = 0, QtyAll = 0;
      // Of the two out values, the second minus the first is taken as the remaining quantity. E.g.
      // QtyAll 10 and QtyRest 4 → 6 is prefilled as quantity_scan. A result of 0 or less leaves
      // quantity_scan as it was, and only quantity_barcode is set to 1.
      MainModel.IsQuantityExeedBD(null, MainModel.TaskId, item1.article, 0, 0, out QtyRest, out QtyAll);
      QtyRest = QtyAll - QtyRest;
      if (QtyRest > 0)
      {
        item1.quantity_scan = QtyRest;
        item1.quantity_barcode = 1;
      }
      else
      {
        item1.quantity_barcode = 1;
      }

      if (item1.cardprops == null)
      {
        item1.cardprops = MainModel.BD_GetAddProp(null, item1.article);
      }

      item1.quantity_all = 0;
      _cardLogViewDlg = null;
      _cardLogViewDlg = new CardLogViewDlg(item1, MainModel, (sndr3, ev3) =>
      {
        RefreshLogSpec(false);
        item1.Refresh();
      }, true);
    }

    /// <summary>
    /// The card shown in CardCard; null shows the start prompt instead. Only FillCard assigns it.
    /// </summary>
    public DataCardEx CurCard { get; private set; }

    /// <summary>
    /// Handed to MainModel.GetScanner so the hardware scanner can raise it; OnScan is attached
    /// before the call so no code raised afterwards goes unhandled.
    /// </summary>
    private event EventHandler<string> Scan;

    /// <summary>
    /// The hardware scanner is optional (GetScanner may return null), while both camera buttons
    /// always route their results into OnScan.
    /// </summary>
    public void InitScanner()
    {
      Scan += OnScan;
      _scanner = MainModel.GetScanner(Scan);
      if (_scanner != null)
      {
        _scanner.Open();
      }
      btCamera.SetScanEvent(OnScan);
      btCamera1.SetScanEvent(OnScan);
    }

    /// <summary>
    /// Null when no hardware scanner is in use or after CloseScaner.
    /// </summary>
    IScanner _scanner;
    /// <summary>
    /// Common entry for scanned codes. The scanner is deactivated while a code is handled and
    /// reactivated afterwards, so a second scan cannot start mid-processing. The code is trimmed of
    /// newlines, spaces and NUL characters. Off the scan page (placeholder is log or spec), a
    /// non-empty code is typed into the search entry and searched; otherwise it is looked up as a
    /// product barcode.
    /// </summary>
    public void OnScan(object sender, string e)
    {
      if (_scanner != null)
      {
        _scanner.Activate(false);
      }
      try
      {
        string ean = e.AvoidNull().Trim('\n', ' ', '\0');
        if ((GetFindPlaceholder() == FIND_SPEC || GetFindPlaceholder() == FIND_LOG) && !string.IsNullOrEmpty(ean))
        {
          eFindProc.Text = ean;
          FindSpecLog();
        }
        else
        {
          GetCardByBarcode(ean);
        }
      }
      catch (Exception E1)
      {
        ErrorHandler.Report(E1);
        if (_scanner != null)
        {
          _scanner.Activate(true);
        }
      }
      if (_scanner != null)
      {
        _scanner.Activate(true);
      }
    }


    /// <summary>
    /// Turns a scanned or typed code into the displayed card. A mark or alcohol code first
    /// completes the current card if it is waiting for one; an alcohol code with no such card is
    /// rejected. Otherwise the code is split by GetBarcodeData and looked up asynchronously, and
    /// the result callback decides between a found card, an unknown-product card and a not-found
    /// message.
    /// </summary>
    private void GetCardByBarcode(string barcode)
    {
      barcode = barcode.AvoidNull().Trim('\n', ' ', '\0');
      //Идет ввод марки
      bool isMark = MainModel.IsMark(barcode);
      bool isAlco = MainModel.IsAlco(barcode);
      // marktype 3 waits for a mark in markcode, and marktype 1 waits for an alcohol code in
      // pdf417; the first matching code fills the empty slot and redraws the same card.
      if (CurCard != null && CurCard.marktype == 3 && string.IsNullOrEmpty(CurCard.markcode) && isMark)
      {
        //Устанавливаем считанную марку в текущую карточку
        CurCard.markcode = barcode;
        FillCard(CurCard);
        return;
      }
      if (CurCard != null && CurCard.marktype == 1 && string.IsNullOrEmpty(CurCard.pdf417) && isAlco)
      {
        //Устанавливаем считанную марку в текущую карточку
        CurCard.pdf417 = barcode;
        FillCard(CurCard);
        return;
      }
      // An alcohol code is only usable as the completion of a current card, so here it ends
      // processing after the message.
      if (isAlco)
      {
        MessageBox.Show("Введён штрихкод алкогольной марки неизвестного товара.\nВведите штрихкод или артикул алкогольного товара перед вводом марки",
          "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand, (sndr1, ev1) =>
          {
            return;
          });
        return;
      }

      MainModel.GetBarcodeData(barcode, out string ArticlePart, out decimal Quantity, out bool IsWeight);
      // True when the task type does not preload its data, in which case a lookup error still
      // produces an unknown-product card instead of the returned card.
      bool IsLoadData = !MainModel.CurTaskData.tasktype.IsLoadDataBefore;

      bool IsWithGoods = MainModel.CurTaskData.tasktype.with_goods;
      bool IsWithPrice = MainModel.CurTaskData.tasktype.with_price;

      // The callback's Item1 is the card found, and Item2 an error text. An error is shown first,
      // and the choice between an unknown card and the returned card is made after the user closes
      // the message.
      MainModel.GetCardByBarcodeEx(ArticlePart, IsLoadData, IsWithPrice, IsWithGoods, (sndr2, ev2) =>
      {
        //Если есть сообщение об ошибке, сообщаем и оставляем карточку по базе штрихкодов
        if (ev2 != null && !string.IsNullOrEmpty(ev2.Item2))
        {
          MessageBox.Show(ev2.Item2, "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand, (sndr1, ev1) =>
          {
            if (IsLoadData)
            {
              AddUnknown(barcode, isMark, ArticlePart, IsWeight, Quantity);
              return;
            }
            FillCardData(ev2.Item1);
          });
          return;
        }
        if (ev2.Item1 != null)
        {
          // A mark is checked over HTTP before the card is shown. A failed check with a message is
          // stored in MarkError, but the card is still displayed.
          if (isMark)
          {
            ev2.Item1.markcode = barcode;
            //Проверить информацию по марке
            MainModel.HTTP_CheckMark(barcode, (sndr1, evM) =>
            {
              if (!evM.Item1 && !string.IsNullOrEmpty(evM.Item2))
              {
                ev2.Item1.MarkError = evM.Item2;
              }
              FillFoundCardData(isMark, isAlco, IsWeight, barcode, ArticlePart, Quantity, ev2);
            });
            return;
          }
          FillFoundCardData(isMark, isAlco, IsWeight, barcode, ArticlePart, Quantity, ev2);
          return;
        }

        // Not found: a task without a strict list accepts the code as an unknown product. A
        // strict-list task shows a message and then passes the empty result on, which clears the
        // current card.
        if (!MainModel.CurTaskData.tasktype.is_strict_list)
        {
          AddUnknown(barcode, isMark, ArticlePart, IsWeight, Quantity);
          return;
        }
        MessageBox.Show($"Штрихкод {barcode} не найден!", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand, (sndr1, ev1) =>
        {
          FillCardData(ev2.Item1);
        });

      });

    }

    /// <summary>
    /// Prepares a found card before display. For a mark, the barcode becomes the article part taken
    /// from the mark. For a weight barcode without price printing, the embedded quantity is used,
    /// while price printing forces 1. If the barcode gives no weight data, mestype 1 decides
    /// IsWeight. A zero quantity_barcode becomes 1 unless the card is weighed without price
    /// printing. Finally, the article's total for the task is read from the log.
    /// </summary>
    private void FillFoundCardData(bool isMark, bool isAlco, bool IsWeight, string barcode, string ArticlePart, decimal Quantity, Tuple<DataCardEx, string> ev2)
    {
      if (isAlco)
      {
        ev2.Item1.pdf417 = barcode;
      }
      ev2.Item1.quantity_scan = 1;
      if (isMark)
      {
        ev2.Item1.barcode = ArticlePart;
      }
      else
      {
        if (!string.IsNullOrEmpty(ev2.Item1.barcode))
        {
          ev2.Item1.barcode = barcode;
        }
      }
      if (IsWeight && MainModel.IsNotPricePrint)
      {
        ev2.Item1.quantity_barcode = Quantity;
      }
      if (MainModel.IsPricePrint)
      {
        ev2.Item1.quantity_barcode = 1;
      }
      ev2.Item1.IsWeight = IsWeight;

      //Не установлено в ценнике взвешивать на весах
      if ((!IsWeight && string.IsNullOrEmpty(barcode)) || string.IsNullOrEmpty(ev2.Item1.barcode))
      {
        ev2.Item1.IsWeight = ev2.Item1.mestype == 1;
      }

      if (!(ev2.Item1.IsWeight && MainModel.IsNotPricePrint))
      {
        if (ev2.Item1.quantity_barcode == 0)
        {
          ev2.Item1.quantity_barcode = 1;
        }
      }
      //Есть информация по сумме
      ev2.Item1.quantity_all = MainModel.BD_GetSumArticle(null, MainModel.TaskId, ev2.Item1.article, ev2.Item1.barcode);

      FillCardData(ev2.Item1);
    }

    /// <summary>
    /// Builds an unnamed product card from the scanned code: a mark contributes only its article
    /// part as the barcode, and a weight barcode contributes its embedded quantity, otherwise 1.
    /// </summary>
    private void AddUnknown(string barcode, bool isMark, string ArticlePart, bool IsWeight, decimal Quantity)
    {
      string barcodeS = barcode;
      if (isMark)
      {
        barcodeS = ArticlePart;
      }
      var dlgData = new DataCardEx()
      {
        barcode = barcodeS,
        quantity_barcode = IsWeight ? Quantity : 1,
        quantity_scan = 1,
        IsWeight = IsWeight,
        title = "Неизвестный товар"
      };
      FillCardData(dlgData);
    }

    /// <summary>
    /// Decides whether an incoming card replaces the current one or adds to it. A null card, or no
    /// current card, goes straight to FillCard, so null clears the display. A repeat scan of the
    /// same plain barcode only increments CardCard's quantity. A different barcode, or a weighed or
    /// marked current card, first commits the current card via TryPrintAndAddToLog, and the new
    /// card is shown only if that succeeds.
    /// </summary>
    public void FillCardData(DataCardEx card)
    {

      if (CurCard != null && card != null)
      {
        if (CurCard.barcode != card.barcode
          || CurCard.IsWeight || CurCard.marktype == 3 || CurCard.marktype == 1)
        {
          // On a strict-list task, a current card that is not a task article is replaced without
          // being written to the log.
          if (!CurCard.is_task_article && MainModel.CurTaskData.tasktype.is_strict_list)
          {
            FillCard(card);
            return;
          }
          if (TryPrintAndAddToLog())
          {
            FillCard(card);
          }
        }
        else
        {
          CardCard.AddQuantity();
        }
      }
      else
      {
        FillCard(card);
      }
    }

    /// <summary>
    /// Shows the card, or the start prompt when it is null. For spec tasks that are not counting,
    /// the spec search and selection restart; a strict-list task article is then located and
    /// highlighted in the spec list automatically.
    /// </summary>
    private void FillCard(DataCardEx card)
    {
      CurCard = card;
      StartStack.IsVisible = CurCard == null;
      CardCard.IsVisible = CurCard != null;
      CardCard.SetCard(CurCard, MainModel);

      if (!MainModel.CurTaskData.task.IsCounting && MainModel.CurTaskData.task.IsSpec)
      {
        _findedSpecIdx = -1;
        CurrentSpecItem = null;
        if (CurCard != null && !string.IsNullOrEmpty(CurCard.article) && CurCard.is_task_article && MainModel.CurTaskData.tasktype.is_strict_list)
        {
          FindInSpec(CurCard.article);
        }
      }
    }


    /// <summary>
    /// Commits the current card; only on success are the card and the search text cleared.
    /// </summary>
    void OnAdd(object sender, EventArgs e)
    {
      if (TryPrintAndAddToLog())
      {
        FillCardData(null);
        eFindProc.Text = string.Empty;
      }
    }

    /// <summary>
    /// Returns clones of at most the first two rows; null or empty input yields an empty list.
    /// </summary>
    private List<DataCardEx> GetShortLogSpecList(IEnumerable<DataCardEx> rows)
    {
      var shortRows = new List<DataCardEx>();
      if (rows is not null && rows.Count() > 0)
      {
        for (int i = 0; i < Math.Min(rows.Count(), 2); i++)
        {
          var item = rows.ElementAt(i).Clone();
          shortRows.Add(item);
        }
      }
      return shortRows;
    }

    /// <summary>
    /// Only counting tasks write to the log. The card is printed only after TryAddToLog succeeds,
    /// and both lists are then reloaded. Other tasks return true without writing anything.
    /// </summary>
    private bool TryPrintAndAddToLog()
    {
      if (MainModel.CurTaskData.task.IsCounting)
      {
        if (!MainModel.TryAddToLog(null, MainModel.TaskId, CurCard))
        {
          return false;
        }
        TryPrint();
        RefreshLogSpec(false);
      }
      return true;
    }

    /// <summary>
    /// The printed quantity is updated only when auto-print is allowed and the print itself
    /// succeeded.
    /// </summary>
    private void TryPrint()
    {
      if (MainModel.IsCanAutoPrint(true) && MainModel.TryPrintCard(CurCard))
      {
        MainModel.UpdatePrintQty(MainModel.TaskId, CurCard);
      }
    }

    /// <summary>
    /// With IsOnlySpec true, the log is not re-read from the database; the short log pane is
    /// rebound over the current LogRows. The spec list is re-read in both cases. Each call binds
    /// new ObservableCollection instances to the panes.
    /// </summary>
    private void RefreshLogSpec(bool IsOnlySpec)
    {
      if (!IsOnlySpec)
      {
        var logL = MainModel.BD_GetLogForShow(null, MainModel.TaskId, false);
        LogRows = new ObservableCollection<DataCardEx>(logL);
        var shortL = GetShortLogSpecList(logL);
        LogRowsShort = new ObservableCollection<DataCardEx>(logL);
      }
      else
      {
        GetShortLogSpecList(LogRows);
        LogRowsShort = new ObservableCollection<DataCardEx>(LogRows);
      }

      var specL = MainModel.BD_GetSpecForShow(null, MainModel.TaskId, false);
      SpecRows = new ObservableCollection<DataCardEx>(specL);
      var specShort = GetShortLogSpecList(specL);
      SpecRowsShort = new ObservableCollection<DataCardEx>(specL);
      if (MainModel.CurTaskData.tasktype.with_sum)
      {
        // Both sum labels, one per pane, show the same log total and are filled only for task
        // types with sums.
        lAllSumVal.Text = MainModel.BD_SumLog(MainModel.TaskId).ToPriceStr();
        lAllSumVal1.Text = MainModel.BD_SumLog(MainModel.TaskId).ToPriceStr();
      }
    }

    /// <summary>
    /// Does nothing when no scanner is open, so calling it twice is harmless; the event is detached
    /// so OnScan no longer receives codes.
    /// </summary>
    public void CloseScaner()
    {
      if (_scanner != null)
      {
        _scanner.Close();
        Scan -= OnScan;
        _scanner = null;
      }
    }

    void OnClickScan(object sender, EventArgs e)
    {
      GalvorioHMSBC();
    }

    /// <summary>
    /// Requests a code from MainActivity through a callback and sends non-empty results into
    /// OnScan, the same path as the hardware scanner.
    /// </summary>
    public void GalvorioHMSBC()
    {
      MainActivity.Instance.GalvorioHMSBC((sndr, val) =>
      {
        if (!string.IsNullOrEmpty(val))
        {
          OnScan(this, val);
        }
      });
      return;
    }


    public MainModel MainModel { get; private set; }

    private BaseControl BaseControl { get { return MainActivity.BaseControl; } }
    /// <summary>
    /// Three and four-tenths text lines, rounded; e.g. TextHeight 20 → 68.
    /// </summary>
    public static int LogRowHeight { get { return Convert.ToInt32(MainActivity.BaseControl.TextHeight * 3.4); } }
    /// <summary>
    /// Task type title with the first character upper-cased using the current culture, e.g. "count"
    /// → "Count"; null, empty and one-character titles are returned unchanged.
    /// </summary>
    public string TaskType
    {
      get
      {
        string title = MainModel.CurTaskData.task.tasktype_title;
        if (!string.IsNullOrEmpty(title) && title.Length > 1)
        {
          return title[0].ToString().ToUpper() + title.Substring(1);
        }
        return title;
      }
    }

    /// <summary>
    /// The short log and spec panes are bound through these properties in the same way as LogRows
    /// and SpecRows.
    /// </summary>
    public ObservableCollection<DataCardEx> LogRowsShort
    {
      get { return LogRowsView.ItemsSource as ObservableCollection<DataCardEx>; }
      set { LogRowsView.ItemsSource = value; }
    }

    public ObservableCollection<DataCardEx> SpecRowsShort
    {
      get { return SpecRowsView.ItemsSource as ObservableCollection<DataCardEx>; }
      set { SpecRowsView.ItemsSource = value; }
    }
    /// <summary>
    /// These texts serve both as the search placeholder and as the mode marker. OnScan and
    /// FindSpecLog compare GetFindPlaceholder's result against these constants to choose what a
    /// search does.
    /// </summary>
    public const string FIND_SCAN = "Поиск штрихкода";
    public const string FIND_LOG = "Поиск в журнале";
    public const string FIND_SPEC = "Поиск в спецификации";
    public const string PageTitle = "Proc";

    /// <summary>
    /// The scan card area and the log/spec area are mutually exclusive; the getter reads the scan
    /// stack's visibility, and the setter refreshes the placeholder because the search mode depends
    /// on it.
    /// </summary>
    public bool IsActiveScanPage 
    {
      get { return ScanStack.IsVisible; }
      set { 
        ScanStack.IsVisible = value; 
        LogSpecStack.IsVisible = !value;
        eFindProc.Placeholder = GetFindPlaceholder();
      }

    }

    /// <summary>
    /// MainModel is assigned before anything reads TaskType or the task settings. Both panes are
    /// styled and set to the log tab before RefreshLogSpec loads the lists. The scanner is opened
    /// near the end of construction. The saved card-show mode and the task's IsLog/IsSpec flags
    /// then adjust which pane parts remain visible.
    /// </summary>
    public ShellPageProc(MainModel model)
    {
      MainModel = model;
      InitializeComponent();
      Title = PageTitle;
      lbProc.Text = TaskType;
      MainStack.BackgroundColor = BgrdProcColor;
      CameraLayout.BackgroundColor = BgrdProcColor;
      BottomFrame.BorderColor = ButtonScanBorder;
      BottomFrame.CornerRadius = new CornerRadius(BaseControl.MinSizeEdit / 2, BaseControl.MinSizeEdit / 2, 0, 0);
      BottomFrame.Padding = 0;
      GrayLine.WidthRequest = BaseControl.MinSizeEdit;
      GrayLine.Margin = BaseControl.MinSizeEdit / 2;
      GrayLine.Color = GrayLineColor;
      bDevider.Color = ProcLogColor;
      LogLine.WidthRequest = BaseControl.ScreenWidth / 3;
      SpecLine.WidthRequest = BaseControl.ScreenWidth / 3;
      LogLine.Color = ActiveTextColor;
      SpecLine.Color = ActiveTextColor;

      SetBottomPage(true);
      SetLogSpecControls();

      lSum.IsVisible = MainModel.CurTaskData.tasktype.with_sum;
      lSum1.IsVisible = MainModel.CurTaskData.tasktype.with_sum;


      lAllSumVal.BackgroundColor = BgrdProcParamColor;
      lAllSumVal1.BackgroundColor = BgrdProcParamColor;


      StartStack.Margin = new Thickness(BaseControl.MinSizeEdit, BaseControl.MinSizeEdit, BaseControl.MinSizeEdit, BaseControl.MinSizeEdit / 2);
      eStartText1.TextColor = HeadBigTextColor;
      eStartText2.TextColor = EditColor;
      eStartText2.Text = "или \n\rвоспользуйтесь поиском";
      CardCard.Margin = new Thickness(BaseControl.MinSizeEdit / 2, BaseControl.MinSizeEdit / 4, BaseControl.MinSizeEdit / 2, BaseControl.MinSizeEdit / 4);

      RefreshLogSpec(false);

      LogRowsView.SeparatorColor = BorderTaskCardColor;
      LogRowsView.RowHeight = LogRowHeight;

      SpecRowsView.SeparatorColor = BorderTaskCardColor;
      SpecRowsView.RowHeight = LogRowHeight;
      RefreshPageData();

      eFindProc.PlaceholderColor = BgrdProcColor;
      eFindProc.TextColor = EditColor;
      FindStack.BackgroundColor = SearchProcColor;
      // Tab label height is twice lLog's font size; e.g. FontSize 14 → 28, and the header row adds
      // 4 → 32.
      lLog.HeightRequest = lLog.FontSize == 16 ? 2 * 16 : lLog.FontSize * 2;
      lLog.MinimumHeightRequest = lLog.FontSize == 16 ? 2 * 16 : lLog.FontSize * 2;
      lSpec.HeightRequest = lLog.FontSize == 16 ? 2 * 16 : lLog.FontSize * 2;
      lSpec.MinimumHeightRequest = lLog.FontSize == 16 ? 2 * 16 : lLog.FontSize * 2;
      gridHeader.HeightRequest = (lLog.FontSize == 16 ? 2 * 16 : lLog.FontSize * 2) + 4;
      gridHeader.MinimumHeightRequest = (lLog.FontSize == 16 ? 2 * 16 : lLog.FontSize * 2) + 4;
      // Default short pane height: two rows plus 4, matching card-show mode 0 in OnSwipedLogSpec.
      LogSpecGrid.HeightRequest = LogRowHeight * 2 + 4;
      LogSpecGrid.MinimumHeightRequest = LogRowHeight * 2 + 4;

      lLog2.HeightRequest = lLog2.FontSize == 16 ? 2 * 16 : lLog2.FontSize * 2;
      lLog2.MinimumHeightRequest = lLog2.FontSize == 16 ? 2 * 16 : lLog2.FontSize * 2;
      lSpec2.HeightRequest = lLog2.FontSize == 16 ? 2 * 16 : lLog2.FontSize * 2;
      lSpec2.MinimumHeightRequest = lLog2.FontSize == 16 ? 2 * 16 : lLog2.FontSize * 2;
      gridHeader2.HeightRequest = (lLog.FontSize == 16 ? 2 * 16 : lLog.FontSize * 2) + 2;
      gridHeader2.MinimumHeightRequest = (lLog.FontSize == 16 ? 2 * 16 : lLog.FontSize * 2) + 2;

      LogSpecStack.BackgroundColor = EditColor;

      InitScanner();
      InsertionView.Margin = new Thickness(BaseControl.MinSizeEdit, 0, 0, 0);
      InsertionView.SetModel(MainModel);


      // Mode 1 shrinks the short pane to one row, and mode 2 hides it along with its header; any
      // other value keeps the two-row default.
      int cardShowMode = UserSettings.UserSettings.GetCardShowMode();
      if (cardShowMode == 1)
      {
        LogSpecGrid.HeightRequest = LogRowHeight + 4;
        LogSpecGrid.MinimumHeightRequest = LogRowHeight + 4;
      }
      else if (cardShowMode == 2)
      {
        gridHeader.IsVisible = false;
        LogSpecGrid.IsVisible = false;
      };
      MainModel.CheckPrint();
      // With neither log nor spec, the bottom area is hidden. A spec-only task hides the log tabs
      // and switches both panes to spec, and a log-only task hides the spec tabs.
      if (!MainModel.CurTaskData.task.IsLog && !MainModel.CurTaskData.task.IsSpec)
      {
        BottomStack.IsVisible = false;
      }
      else
      {
        if (!MainModel.CurTaskData.task.IsLog)
        {
          stackLog.IsVisible = false;
          stackLog2.IsVisible = false;
          SetBottomPage(false);
          SetBottomPage2(false);
        }
        else
        {
          if (!MainModel.CurTaskData.task.IsSpec)
          {
            stackSpec.IsVisible = false;
            stackSpec2.IsVisible = false;
          }
        }
      }
    }

    /// <summary>
    /// Short-pane tab switch: the active tab gets ActiveTextColor and its underline, and only that
    /// tab's list is shown.
    /// </summary>
    public void SetBottomPage(bool isLog)
    {
      lLog.TextColor = isLog ? ActiveTextColor : SettingsColor;
      lSpec.TextColor = isLog ? SettingsColor : ActiveTextColor;
      LogLine.IsVisible = isLog;
      SpecLine.IsVisible = !isLog;
      LogLayout.IsVisible = isLog;
      SpecLayout.IsVisible = !isLog;
      eFindProc.Placeholder = GetFindPlaceholder();
    }

    void OnFind(object sender, EventArgs e)
    {
      btFind.IsVisible = false;
      lbProc.IsVisible = false;
      FindStack.IsVisible = true;
      eFindProc.Placeholder = GetFindPlaceholder();
      eFindProc.Focus();
    }
    /// <summary>
    /// Scan page first; otherwise spec mode only while the full pane's spec tab is visible. Every
    /// other state means log search.
    /// </summary>
    private string GetFindPlaceholder()
    {
      if (IsActiveScanPage) return FIND_SCAN;
      if (!IsActiveScanPage && SpecLayout2.IsVisible) return FIND_SPEC;
      return FIND_LOG;
    }
    void OnFindProc(object sender, EventArgs e)
    {
      FindSpecLog();
    }
    /// <summary>
    /// An empty query is allowed only in log mode, where, after confirmation, the log search opens
    /// with an empty string to list every record. On the scan page the text is resolved like a
    /// scanned barcode.
    /// </summary>
    private void FindSpecLog()
    {
      string findStr = eFindProc.Text;
      if (!string.IsNullOrEmpty(findStr))
      {
        findStr = findStr.Trim();
      }
      if (string.IsNullOrEmpty(findStr) && GetFindPlaceholder() != FIND_LOG)
      {
        MessageBox.Show("Введите строку поиска", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        return;
      }
      if (IsActiveScanPage)
      {
        GetCardByBarcode(findStr);
        return;
      }
      if (GetFindPlaceholder() == FIND_SPEC)
      {
        FindInSpec(findStr);
        return;
      }
      if (string.IsNullOrEmpty(findStr))
      {
        MessageBox.Show("Отобрать все записи журнала?", "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, (sndr2, ev2) =>
        {
          if (ev2 == DialogResult.Yes)
          {
            FindInLog(findStr);
          }
        });
        return;
      }
      FindInLog(findStr);
    }
    /// <summary>
    /// Closing the search also clears the current card through FillCardData(null), without writing
    /// it to the log.
    /// </summary>
    void OnCloseFindProc(object sender, EventArgs e)
    {
      btFind.IsVisible = true;
      lbProc.IsVisible = true;
      FindStack.IsVisible = false;
      eFindProc.Text = string.Empty;
      FillCardData(null);
    }

    void FindTextChanged(object sender, TextChangedEventArgs e)
    {

    }
    void OnLog(object sender, EventArgs e)
    {
      SetBottomPage(true);
      SetBottomPage2(true);
    }

    void OnSpec(object sender, EventArgs e)
    {
      SetBottomPage(false);
      SetBottomPage2(false);
    }

    /// <summary>
    /// Up expands the short pane step by step: from hidden to visible (mode 1), from one row to two
    /// (mode 0), and, once it is already full, it leaves the scan page. Down reverses this: from
    /// two rows to one (mode 1), then hidden (mode 2). Left and Right select the log and spec tabs.
    /// Each branch blocks the calling thread for 100 ms.
    /// </summary>
    void OnSwipedLogSpec(object sender, SwipedEventArgs e)
    {
      switch (e.Direction)
      {
        case SwipeDirection.Up:
          if (!gridHeader.IsVisible || !LogSpecGrid.IsVisible)
          {
            gridHeader.IsVisible = true;
            LogSpecGrid.IsVisible = true;
            UserSettings.UserSettings.SetCardShowMode(1);
          }
          else
          {
            if (LogSpecGrid.Height < LogRowHeight * 2 + 4)
            {
              LogSpecGrid.HeightRequest = LogRowHeight * 2 + 4;
              LogSpecGrid.MinimumHeightRequest = LogRowHeight * 2 + 4;
              UserSettings.UserSettings.SetCardShowMode(0);
            }
            else
            {
              IsActiveScanPage = false;
            }
          }
          System.Threading.Thread.Sleep(100);
          break;


        case SwipeDirection.Left:
          SetBottomPage(true);
          SetBottomPage2(true);
          System.Threading.Thread.Sleep(100);
          break;

        case SwipeDirection.Right:
          SetBottomPage(false);
          SetBottomPage2(false);
          System.Threading.Thread.Sleep(100);
          break;

        case SwipeDirection.Down:
          if (LogSpecGrid.Height > LogRowHeight + 4)
          {
            LogSpecGrid.HeightRequest = LogRowHeight + 4;
            LogSpecGrid.MinimumHeightRequest = LogRowHeight + 4;
            UserSettings.UserSettings.SetCardShowMode(1);
          }
          else
          {
            gridHeader.IsVisible = false;
            LogSpecGrid.IsVisible = false;
            UserSettings.UserSettings.SetCardShowMode(2);
          }
          System.Threading.Thread.Sleep(100);
          break;
      }
    }


    /// <summary>
    /// Shows both camera buttons and the camera area only when MainActivity reports camera
    /// scanning; being public, it can be called again when that setting changes.
    /// </summary>
    public void RefreshPageData()
    {
      btCamera.IsVisible = MainActivity.Instance.IsScanCamera;
      btCamera1.IsVisible = MainActivity.Instance.IsScanCamera;
      CameraLayout.IsVisible = MainActivity.Instance.IsScanCamera;
    }

    /// <summary>
    /// Only for insertion tasks. Left slides the insertion grid in from the right edge over 250 ms;
    /// Right slides it back out and only then restores the main grid.
    /// </summary>
    async void OnSwipedIns(object sender, SwipedEventArgs e)
    {
      if (MainModel.CurTaskData.task.IsInsertion)
      {
        switch (e.Direction)
        {
          case SwipeDirection.Left:
            MainGrid.IsVisible = false;
            InsertionGrid.IsVisible = true;
            InsertionGrid.TranslationX = BaseControl.ScreenWidth - BaseControl.MinSizeEdit;
            await Task.WhenAny(InsertionGrid.TranslateTo(0, 0, 250));
            break;
          case SwipeDirection.Right:
            InsertionGrid.TranslationX = 0;
            await Task.WhenAny(InsertionGrid.TranslateTo(BaseControl.ScreenWidth - BaseControl.MinSizeEdit, 0, 250));
            MainGrid.IsVisible = true;
            InsertionGrid.IsVisible = false;
            break;
        }
      }
    }


    /// <summary>
    /// Shows the task details in view mode as a modal; its callback closes the modal.
    /// </summary>
    void OnProcInfo(object sender, EventArgs e)
    {
      TaskViewDlg procInfoDlg = null;

      procInfoDlg = new TaskViewDlg(MainModel, null, TaskViewDlg.OPER_VIEW, (sndr, ev) =>
      {
        Navigation.PopModalAsync();
        procInfoDlg = null;
      });
      Navigation.PushModalAsync(procInfoDlg);
    }

    /// <summary>
    /// Called after unprinted cards have been printed: reloads the spec list and rebinds the short
    /// log without re-reading the log from the database.
    /// </summary>
    public void OnPrintUnprinted()
    {
      RefreshLogSpec(true);
    }

  }
}
