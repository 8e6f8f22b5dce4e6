/*
 * Prints price labels for goods in two ways: it fills a local text template and sends the bytes to
 * a Bluetooth or Wi-Fi printer, or it asks the server to render a layout as PDF files, which are
 * then downloaded and sent to the same printer. TryPrintCards groups journal rows by label type
 * and hands each group to TryPrintLabels, which picks the path. The template path reports success
 * at once. The PDF path returns false and records printed quantities later through SendPdf and
 * SetPrinted. Printer settings are read from user settings on each send.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Android.Bluetooth;
using BraroZo.Core;
using BraroZo.Dialogs;
using BraroZo.Https;
using BraroZo.Objects;
using Settings = BraroZo.UserSettings.UserSettings;

namespace BraroZo
{
    /// <summary>
    /// Печать ценников: шаблон ценника заполняется данными товара и передаётся на принтер
    /// (BlueTooth или Wi-Fi); ценники с макетом сервера печатаются из PDF, сформированных сервером.
    /// </summary>
    public partial class MainModel
    {
        // последовательный порт BlueTooth (SPP)
        const string SppUuid = "00001101-0000-1000-8000-00805F9B34FB";
        /// <summary>
        /// Milliseconds that SendWiFi waits for the TCP connection before it treats the printer as
        /// unreachable.
        /// </summary>
        const int PrinterTimeout = 5000;

        /// <summary>
        /// Задание с ценами при включённой печати ценников: каждое добавление в журнал печатает
        /// ценник, весовой штрихкод даёт один ценник, а не вес
        /// </summary>
        public bool IsPricePrint
        {
            // Three conditions must all hold: a task is loaded, its task type has with_price set,
            // and the auto-print setting is on. With no task loaded this is false whatever the
            // setting.
            get { return CurTaskData != null && CurTaskData.tasktype.with_price && Settings.GetPrintAuto(); }
        }

        /// <summary>
        /// Учёт количества (не печать ценников)
        /// </summary>
        public bool IsNotPricePrint
        {
            get { return !IsPricePrint; }
        }

        /// <summary>
        /// Печать ценников включена и принтер настроен; isShowMess - сообщить, чего не хватает
        /// </summary>
        public bool IsCanAutoPrint(bool isShowMess)
        {
            if (!IsPricePrint)
            {
                return false;
            }
            // A null or empty error means the selected printer connection is fully configured.
            // Otherwise the text is shown, with a hint on where to set the printer up, only when
            // isShowMess is true.
            string err = GetPrinterError();
            if (string.IsNullOrEmpty(err))
            {
                return true;
            }
            if (isShowMess)
            {
                MessageBox.Show(err + "\nНастройте принтер: \"Настройка оборудования\" - \"Печать\".", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            return false;
        }

        /// <summary>
        /// Печать ценника товара; количество - ещё не напечатанные единицы строки журнала
        /// </summary>
        public bool TryPrintCard(DataCardEx card)
        {
            return TryPrintCards(new[] { card });
        }

        /// <summary>
        /// При открытии задания предлагает допечатать ценники строк журнала
        /// </summary>
        public void CheckPrint()
        {
            // Passing false keeps this check silent, so opening a task with price printing off or
            // with an unconfigured printer shows nothing.
            if (!IsCanAutoPrint(false))
            {
                return;
            }
            var rows = BD_GetUnprintedLog(TaskId);
            if (rows == null || rows.Count == 0)
            {
                return;
            }
            MessageBox.Show($"В журнале есть товары без напечатанных ценников: {rows.Count} поз. Напечатать?", "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, (sndr, ev) =>
            {
                // For a server-layout label type, TryPrintCards returns false, so SetPrinted is
                // skipped here. In that case it runs from SendPdf once the PDFs have been sent to
                // the printer.
                if (ev != DialogResult.Yes || !TryPrintCards(rows))
                {
                    return;
                }
                SetPrinted(rows);
            });
        }

        /// <summary>
        /// Ценники строк журнала напечатаны: количество сохраняется, журнал обновляется
        /// </summary>
        void SetPrinted(IEnumerable<DataCardEx> rows)
        {
            // Each row's printed quantity is saved for the current task, then OnPrintUnprinted
            // lets listeners refresh the journal.
            foreach (var row in rows)
            {
                UpdatePrintQty(TaskId, row);
            }
            OnPrintUnprinted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Тестовый ценник выбранного типа
        /// </summary>
        public void TestPrint()
        {
            var label = DataPriceCardLabel.Test();
            int type = Settings.GetPriceCardType();
            // The server layout is used only when the chosen type has a nonzero pricecard_design
            // and the printer is configured. Otherwise the template path runs, and it reports a
            // missing printer or label type itself. Neither path passes rows, so a test print
            // saves no quantities.
            var priceCard = PiceCards?.FirstOrDefault(pc => pc.pricecard_type == type);
            if (priceCard != null && priceCard.pricecard_design != 0 && string.IsNullOrEmpty(GetPrinterError()))
            {
                Connection.PrintTestPricesNet(this, priceCard.pricecard_design, (sndr, ev) => SendPdf(ev));
                return;
            }
            TryPrintLabels(type, new[] { label });
        }

        /// <summary>
        /// Prints one batch of labels per label type. The label count for a row is the
        /// not-yet-printed scanned quantity times quantity_barcode, rounded up and never below one:
        /// scanned 3, printed 1, factor 1 gives 2 labels; scanned 1.2, printed 0 gives 2; a fully
        /// printed row still gives 1. Returns false as soon as any group returns false, so later
        /// groups are not sent in this call. Also returns false when no row has an article.
        /// </summary>
        bool TryPrintCards(IEnumerable<DataCardEx> cards)
        {
            // товар без артикула (неизвестный) ценника не имеет
            var known = cards.Where(c => c != null && !string.IsNullOrEmpty(c.article));
            foreach (var group in known.GroupBy(GetPriceCardType))
            {
                var labels = group.Select(c => new DataPriceCardLabel()
                {
                    article = c.article,
                    barcode = c.barcode,
                    title = c.title,
                    price = c.Price,
                    old_price = c.old_price,
                    quantity = Math.Max(1, (int)Math.Ceiling((c.quantity_scan - c.print_qty) * c.quantity_barcode))
                }).ToArray();
                if (!TryPrintLabels(group.Key, labels, group))
                {
                    return false;
                }
            }
            return known.Any();
        }

        /// <summary>
        /// Тип ценника товара, если он есть среди ценников сервера, иначе выбранный в настройках
        /// </summary>
        int GetPriceCardType(DataCardEx card)
        {
            // A card type missing from the server list, or any type when the list is not loaded,
            // falls back to the settings type, so such rows share one group.
            if (PiceCards != null && PiceCards.Any(pc => pc.pricecard_type == card.pricecard_type))
            {
                return card.pricecard_type;
            }
            return Settings.GetPriceCardType();
        }

        /// <summary>
        /// false и для PDF сервера: напечатанное количество строк cards сохраняется, когда PDF передан на принтер
        /// </summary>
        bool TryPrintLabels(int type, DataPriceCardLabel[] labels, IEnumerable<DataCardEx> cards = null)
        {
            string err = GetPrinterError();
            var priceCard = PiceCards?.FirstOrDefault(pc => pc.pricecard_type == type);
            // Printer configuration errors are reported before a missing label type. A negative
            // type means none was selected in settings.
            if (string.IsNullOrEmpty(err) && priceCard == null)
            {
                err = type < 0 ? "Не выбран тип ценника." : $"Отсутствует ценник {type}.";
            }
            if (!string.IsNullOrEmpty(err))
            {
                MessageBox.Show(err, "Ошибка печати", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            // макет сервера: ценники формирует сервер в PDF
            if (priceCard.pricecard_design != 0)
            {
                // The request completes asynchronously, so false tells callers that nothing has
                // been printed yet. The cards are passed on to SendPdf so their quantities are
                // saved only after sending.
                Connection.PrintPricesNet(this, Store?.store_id, priceCard.pricecard_design, labels, (sndr, ev) => SendPdf(ev, cards));
                return false;
            }

            string path = PriceCardFile.GetPriceCardFilePath(type);
            if (string.IsNullOrEmpty(path))
            {
                MessageBox.Show($"Отсутствует шаблон ценника {type}.", "Ошибка печати", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            // The template is read once and filled separately for each label. Each filled copy is
            // appended quantity times into one buffer, so the whole batch goes to the printer over
            // a single connection.
            string template = File.ReadAllText(path);
            var text = new StringBuilder();
            foreach (var label in labels)
            {
                string one = FillPriceCard(template, label);
                for (int i = 0; i < label.quantity; i++)
                {
                    text.Append(one);
                }
            }

            try
            {
                // The encoding follows the printer coding setting. A failed connection or write
                // shows the exception message and counts as not printed, so callers save no
                // quantities.
                SendToPrinter(GetPrinterEncoding().GetBytes(text.ToString()));
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка печати", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
        }

        static string FillPriceCard(string template, DataPriceCardLabel label)
        {
            // Replaces each placeholder with label data. A missing old price clears {old_price},
            // and {date} becomes today's date as day.month.year in the invariant culture.
            return template.Replace("{title}", label.title)
                .Replace("{price}", label.price.ToPriceStr())
                .Replace("{old_price}", label.old_price.HasValue ? label.old_price.Value.ToPriceStr() : string.Empty)
                .Replace("{barcode}", label.barcode)
                .Replace("{article}", label.article)
                .Replace("{date}", DateTime.Now.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// PDF-файлы ценников с сервера передаются на принтер
        /// </summary>
        void SendPdf(string[] urls, IEnumerable<DataCardEx> cards = null)
        {
            if (urls == null || urls.Length == 0)
            {
                return;
            }
            // Downloading and sending run inside a modal worker. Each URL is fetched and written
            // to the printer in turn, blocking on the download result, and Result is set true only
            // after the whole loop finishes.
            ModalWorker.Run<string[], bool>("Печать ценников", urls, (sndr, ev) =>
            {
                using (var client = HTTPReqBase.CreateHttpClient())
                {
                    foreach (var url in ev.Argument)
                    {
                        SendToPrinter(client.GetByteArrayAsync(url).Result);
                    }
                }
                ev.Result = true;
            }, (sndr, ev) =>
            {
                // Printed quantities are saved only when the worker reports success and rows were
                // passed in.
                if (ev.Result && cards != null)
                {
                    SetPrinted(cards);
                }
            });
        }

        static string GetPrinterError()
        {
            // Null means the selected connection has everything it needs. Wi-Fi needs both an
            // address and a positive port, and any connection value other than Bluetooth or Wi-Fi
            // returns an error.
            string conn = Settings.GetPrinterConn();
            if (conn == PickerPrinterConnDlg.CONN_BT)
            {
                return string.IsNullOrEmpty(Settings.GetPrinterBT()) ? "Не выбран принтер BlueTooth." : null;
            }
            if (conn == PickerPrinterConnDlg.CONN_WIFI)
            {
                return string.IsNullOrEmpty(Settings.GetPrinterAddress()) || Settings.GetPrinterPort() <= 0 ? "Не задан адрес принтера Wi-Fi." : null;
            }
            return "Не выбрано подключение принтера.";
        }

        static Encoding GetPrinterEncoding()
        {
            // UTF-8 is created without a byte-order mark, so no extra bytes come before the label
            // text. Any setting other than Utf8 or Dos falls to code page 1251.
            switch (Settings.GetPrinterCoding())
            {
                case CodingIndex.Utf8:
                    return new UTF8Encoding(false);
                case CodingIndex.Dos:
                    return Encoding.GetEncoding(866);
                default:
                    return Encoding.GetEncoding(1251);
            }
        }

        static void SendToPrinter(byte[] data)
        {
            // Any connection value other than Bluetooth is sent over Wi-Fi.
            if (Settings.GetPrinterConn() == PickerPrinterConnDlg.CONN_BT)
            {
                SendBlueTooth(Settings.GetPrinterBT(), data);
            }
            else
            {
                SendWiFi(Settings.GetPrinterAddress(), Settings.GetPrinterPort(), data);
            }
        }

        static void SendBlueTooth(string name, byte[] data)
        {
            var adapter = BluetoothAdapter.DefaultAdapter;
            if (adapter == null || !adapter.IsEnabled)
            {
                throw new Exception("BlueTooth выключен.");
            }
            BluetoothDevice printer = null;
            // Only already paired devices are searched, by display name. If several share the
            // name, the last one found is used.
            foreach (var device in adapter.BondedDevices)
            {
                if (device.Name == name)
                {
                    printer = device;
                }
            }
            if (printer == null)
            {
                throw new Exception($"Принтер {name} отсутствует среди сопряжённых устройств.");
            }

            // A new RFCOMM socket is opened for every send and is closed in finally, even when
            // connecting or writing throws.
            var socket = printer.CreateRfcommSocketToServiceRecord(Java.Util.UUID.FromString(SppUuid));
            try
            {
                socket.Connect();
                socket.OutputStream.Write(data, 0, data.Length);
                socket.OutputStream.Flush();
            }
            finally
            {
                socket.Close();
            }
        }

        static void SendWiFi(string address, int port, byte[] data)
        {
            using (var client = new TcpClient())
            {
                bool connected;
                try
                {
                    // Wait returns false when the connect has not finished within PrinterTimeout.
                    // A refused connection or bad address surfaces as AggregateException and is
                    // handled the same way.
                    connected = client.ConnectAsync(address, port).Wait(PrinterTimeout);
                }
                catch (AggregateException)
                {
                    // отказ в соединении, неверный адрес
                    connected = false;
                }
                if (!connected)
                {
                    throw new Exception($"Нет соединения с принтером {address}:{port}.");
                }
                // Leaving the using block disposes the client, which closes the connection after
                // the flushed write.
                var stream = client.GetStream();
                stream.Write(data, 0, data.Length);
                stream.Flush();
            }
        }
    }
}
