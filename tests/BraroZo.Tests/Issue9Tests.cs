using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace BraroZo.Tests
{
    /// <summary>
    /// Equipment: label printer setup and printing, electronic price tags (ESL/TFT over BLE).
    /// </summary>
    public class Issue9Tests
    {
        const string Tag1 = "@TFT-Shelf-01", Tag2 = "@TFT-Shelf-02";

        /// <summary>A logged-in user's equipment dialog (menu → "Настройка оборудования").</summary>
        static App Equipment()
        {
            var app = new App();
            app.Start();
            app.Run("menu", "tap Настройка оборудования");
            return app;
        }

        /// <summary>In the printer dialog: connection item (1 Wi-Fi, 2 BlueTooth), encoding item, label item.</summary>
        static string SetupPrinter(App app, int conn, int coding, int label)
        {
            app.Run("tap Подключение", $"item {conn}");
            if (conn == 1)
                app.Run("type Адрес принтера 127.0.0.1", $"type Порт {app.Server.PrinterPort}");
            else
                app.Run("tap BlueTooth принтер", "item 1");
            return app.Run("tap Кодировка", $"item {coding}", "tap Тип ценника", $"item {label}");
        }

        /// <summary>The seed template of a label type filled as the printer must get it.</summary>
        static string Label(App app, int type, string title, string price, string barcode, string article)
        {
            var template = string.Join("\r\n", app.Server.State.Seed.labels.First(l => l.pricecard_type == type).template) + "\r\n";
            return template.Replace("{title}", title).Replace("{price}", price).Replace("{old_price}", "")
                .Replace("{barcode}", barcode).Replace("{article}", article)
                .Replace("{date}", DateTime.Now.ToString("dd.MM.yyyy"));
        }

        /// <summary>What the Wi-Fi printer of the server stand-in received in its first n connections
        /// (it records each on disconnect).</summary>
        static byte[] WiFiPrinted(App app, int n)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 3000)
            {
                var posted = app.Server.State.Posts.Where(p => p.Kind == "printer-wifi").ToList();
                if (posted.Count >= n)
                    return posted.SelectMany(p => p.Bytes).ToArray();
                Thread.Sleep(20);
            }
            return new byte[0];
        }

        static string Output(App app, string file)
        {
            var path = Path.Combine(app.Out, file);
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        static string Tag(App app, string name) => Output(app, "ble-" + name.Replace('@', '_') + ".bin");

        const string VolumeFrame = "+SET-DEVICE:{\"Hardware\":{\"volume\":90}}\r\n";
        const string IpFrame = "+GET-DEVICE:{\"types\":\"ip\"}\r\n";

        static string WiFiFrame(string ssid, string pwd) => $"+SET-DEVICE:{{\"WIFI\":{{\"ssid\":\"{ssid}\",\"passwd\":\"{pwd}\"}}}}\r\n";

        [Fact]
        public void J38_EquipmentMenuOffersPrinterAndElectronicTag()
        {
            using var app = Equipment();
            Assert.Contains("Настройка оборудования", app.Screen);
            Assert.Contains("Печать", app.Screen);
            Assert.Contains("Электронный ценник", app.Screen);
            Assert.Contains("Принтер ценников", app.Send("tap Печать"));
        }

        /// <summary>A port that does not answer is reported; the server's printer port takes the test
        /// label, and the PDF of a server design; the choice is kept.</summary>
        [Fact]
        public void J39_WiFiPrinterUnreachableReportedThenTestPrintServerPdfAndSettingsKept()
        {
            using var app = Equipment();
            var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            int port = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            app.Send("tap Печать");
            SetupPrinter(app, 1, 3, 1);
            app.Send($"type Порт {port}");
            Assert.Contains($"Нет соединения с принтером 127.0.0.1:{port}.", app.Send("tap Тестовая печать"));
            app.Run("tap ОК", $"type Порт {app.Server.PrinterPort}", "tap Тестовая печать");
            var expected = Label(app, 1, "Тестовый ценник", "100.00", "0000000000000", "000000");
            var label = Encoding.GetEncoding(866).GetBytes(expected);
            Assert.Equal(label, WiFiPrinted(app, 1));

            // label type 2 has a server design: the server makes the PDF, the app prints it
            app.Run("tap Тип ценника", "item 2", "tap Тестовая печать");
            var pdf = app.Server.State.Posts.Single(p => p.Kind == "pdf");
            Assert.Contains("дизайн 1", pdf.Line);
            Assert.Equal(pdf.Bytes, WiFiPrinted(app, 2).Skip(label.Length));

            app.Send("back");
            var screen = app.Send("tap Печать");
            Assert.Contains("entry = \"Wi-Fi\"", screen);
            Assert.Contains("entry = \"127.0.0.1\"", screen);
            Assert.Contains($"entry = \"{app.Server.PrinterPort}\"", screen);
            Assert.Contains("entry = \"DOS (866)\"", screen);
            Assert.Contains("entry = \"Ценник 2\"", screen);
        }

        /// <summary>With no printer chosen the test print says so; then test labels in each encoding in
        /// turn: the filled template, encoded, on the bonded Bluetooth printer.</summary>
        [Fact]
        public void J39_PrinterNotChosenReportedThenTestLabelFilledInChosenEncodingOnBluetoothPrinter()
        {
            using var app = Equipment();
            Assert.Contains("Не выбрано подключение принтера.", app.Run("tap Печать", "tap Тестовая печать"));
            app.Send("tap ОК");
            SetupPrinter(app, 2, 1, 1);
            var expected = Label(app, 1, "Тестовый ценник", "100.00", "0000000000000", "000000");
            var printed = new MemoryStream();
            foreach (var (coding, codePage) in new[] { (1, 1251), (2, 65001), (3, 866) })
            {
                app.Run("tap Кодировка", $"item {coding}", "tap Тестовая печать");
                printed.Write(Encoding.GetEncoding(codePage).GetBytes(expected));
            }
            Assert.Equal(printed.ToArray(), File.ReadAllBytes(Path.Combine(app.Out, "bt-LabelPrinter-58.bin")));
        }

        /// <summary>Postpones the open task 101 and takes it up again (the processing page is built anew).</summary>
        static string ResumeTask(App app) =>
            app.Run("menu", "tap Отложить задание", "tap Отложить", "tap Пересчёт молочного отдела", "tap Продолжить");

        [Fact]
        public void J40_JournalCardsLabelsPrintedAndPrintedQuantityKept()
        {
            using var app = new App();
            app.Start(store: 1);
            app.Run("menu", "tap Настройка оборудования", "tap Печать");
            SetupPrinter(app, 1, 1, 1);
            // printing off: the row's label stays unprinted
            app.Run("back", "back", "back", "tap Пересчёт молочного отдела", "tap Взять в работу", "scan 46070029", "tap Добавить");

            app.Run("menu", "tap Настройка оборудования", "tap Печать", "tap Печать ценников", "back", "back", "back");
            app.Run("scan 4607001000013", "scan 4607001000013", "tap Добавить");
            var win = Encoding.GetEncoding(1251);
            var milk = win.GetBytes(Label(app, 1, "Молоко 3,2% 1 л", "89.90", "4607001000013", "10001"));
            Assert.Equal(milk.Concat(milk), WiFiPrinted(app, 1));

            Assert.Contains("В журнале есть товары без напечатанных ценников: 1 поз. Напечатать?", ResumeTask(app));
            app.Send("tap Да");
            var kefir = win.GetBytes(Label(app, 1, "Кефир 1% 900 г", "74.50", "46070029", "10002"));
            Assert.Equal(milk.Concat(milk).Concat(kefir), WiFiPrinted(app, 2));
            Assert.DoesNotContain("без напечатанных ценников", ResumeTask(app));
        }

        /// <summary>A label made from the server's PDF counts as printed only once it reached the printer.</summary>
        [Fact]
        public void PdfLabelNotReachingPrinterStaysUnprinted()
        {
            using var app = new App();
            app.Start(store: 1);
            app.Run("menu", "tap Настройка оборудования", "tap Печать", "tap Подключение", "item 1", "type Адрес принтера 127.0.0.1",
                "type Порт 1", "tap Тип ценника", "item 1", "tap Печать ценников", "back", "back", "back");
            // sugar has an old price: its label is the server's PDF
            app.Run("tap Пересчёт молочного отдела", "tap Взять в работу", "scan 4607001000044", "tap Добавить");
            Assert.Contains("Нет соединения с принтером 127.0.0.1:1.", app.Screen);
            app.Send("tap ОК");
            Assert.Contains("В журнале есть товары без напечатанных ценников: 1 поз.", ResumeTask(app));
        }

        /// <summary>The tag dialog takes the scans from the processing page's scanner and gives them
        /// back when closed: on ESL an EAN-13 or EAN-8 with a right check digit goes to the goods
        /// field, another code to the serial; on TFT a {"name": …} QR gives the BLE address. The tag
        /// type is kept.</summary>
        [Fact]
        public void J41_TagTypeKeptScansRoutedProcessingScannerClosedMeanwhile()
        {
            using var app = new App();
            app.Start(store: 1);
            app.Take("Пересчёт молочного отдела");
            app.Run("menu", "tap Настройка оборудования", "tap Электронный ценник");
            Assert.Contains("entry = \"ESL\" (Ценник)", app.Screen);
            foreach (var (code, field) in new[] { ("4607001000013", "Штрихкод товара (EAN)"), ("46070029", "Штрихкод товара (EAN)"),
                ("4607001000014", "Серийный номер") })
                Assert.Contains($"entry = \"{code}\" ({field})", app.Send("scan " + code));

            app.Run("tap Ценник", "item 2");
            Assert.Contains("Штрихкод \"SN-000123\" не содержит BlueTooth адрес!", app.Send("scan SN-000123"));
            app.Send("tap ОК");
            Assert.Contains($"entry = \"{Tag2}\" (BlueTooth адрес)", app.Send("scan {\"name\":\"" + Tag2 + "\"}"));
            Assert.Contains("entry = \"TFT\" (Ценник)", app.Run("back", "tap Электронный ценник"));

            var screen = app.Run("back", "back", "back");
            Assert.Contains("Начинайте сканировать", screen);
            Assert.DoesNotContain("Молоко", screen);
            Assert.Contains("Молоко 3,2% 1 л", app.Send("scan 4607001000013"));
        }

        [Fact]
        public void J43_BleSearchListsTagsAndConnectionWritesFrames()
        {
            using var app = Equipment();
            app.Run("tap Электронный ценник", "tap Ценник", "item 2");
            Assert.Contains("Не задано Bluetooth устройство ценника", app.Send("tap Соединение"));
            app.Send("tap ОК");
            // searches one after another in one run: each one's handler goes with its scan
            foreach (var tag in new[] { Tag1, Tag2 })
            {
                app.Send("scan {\"name\":\"" + tag + "\"}");
                Assert.Contains("TFT ценник", app.Send("tap Соединение"));
                Assert.Equal(VolumeFrame + IpFrame, Tag(app, tag));
                app.Send("back");
            }
            // a list left with Back ends its search: the next one finds the tags again
            app.Run("tap BlueTooth адрес", "back", "tap BlueTooth адрес");
            var list = app.Send("wait");
            Assert.Contains("1. " + Tag1, list);
            Assert.Contains("2. " + Tag2, list);
            Assert.DoesNotContain("Fitness-Band", list);
            Assert.Contains("TFT ценник", app.Send("item 1"));
        }

        /// <summary>A write without response holds 20 bytes: the Wi-Fi frame (76 bytes, a two-byte
        /// letter across the boundary at 60) reaches the tag whole; network and password are kept.</summary>
        [Fact]
        public void J44_WiFiNetworkAndPasswordSentToTagIn20ByteWritesAndKept()
        {
            using var app = Equipment();
            app.Run("tap Электронный ценник", "tap Ценник", "item 2", "scan {\"name\":\"" + Tag2 + "\"}", "tap Соединение");
            var networks = app.Send("tap WiFi ценника");
            Assert.Contains("1. Store-Floor", networks);
            Assert.Contains("3. Guest", networks);
            app.Run("item 2", "type Пароль WiFi ценника wifi24пароль");
            app.Send("tap Передать данные");
            Assert.Equal(VolumeFrame + IpFrame + WiFiFrame("Store-Office", "wifi24пароль"), Tag(app, Tag2));

            var screen = app.Run("back", "tap Соединение");
            Assert.Contains("entry = \"Store-Office\" (WiFi ценника)", screen);
            Assert.Contains("entry = \"wifi24пароль\" (Пароль WiFi ценника)", screen);
        }
    }
}
