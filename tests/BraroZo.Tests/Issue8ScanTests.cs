using BraroZo.Controls;
using Xamarin.Forms;
using Xunit;

namespace BraroZo.Tests
{
    /// <summary>Issue 8, J21–J27: scanning a task taken to work, the goods card, quantities, the journal.</summary>
    public class Issue8ScanTests
    {
        // seed: task 101 "Пересчёт товара" (counting, prices, sums), 106 "Приёмка по списку" (strict
        // list with a specification, not counting), 205 "Пересчёт по списку" (counting with a
        // specification and quantities, store 2)
        const string Recount = "Пересчёт молочного отдела";
        const string Acceptance = "Приёмка: молочная продукция и маркированный товар";
        const string ListRecount = "Пересчёт по списку: бакалея";

        /// <summary>Logged in, the store chosen, the task taken to work: the processing page.</summary>
        static string TakeTask(App app, string comment, int store = 1)
        {
            app.Start(store: store);
            return app.Take(comment);
        }

        /// <summary>Background of the card's total ("X из Y"): the colour is not on the text screen.</summary>
        static Color TotalColour()
        {
            var page = Shell.Current.CurrentPage;
            return page.FindByName<CardCardView>("CardCard").FindByName<LabelRounded>("lAll").BackgroundColor;
        }

        [Fact]
        public void J21_ScanShowsCardSameAddsQuantityAnotherLogsPrevious()
        {
            using var app = new App();
            Assert.Contains("Начинайте сканировать", TakeTask(app, Recount));

            var s = app.Send("scan 4607001000013");
            Assert.Contains("Молоко 3,2% 1 л", s);
            Assert.Contains("10001", s);
            Assert.Contains("Цена | 89.90", s);
            Assert.Contains("InputQty = \"1\"", s);

            Assert.Contains("InputQty = \"2\"", app.Send("scan 4607001000013"));

            s = app.Send("scan 46070029");
            Assert.Contains("Кефир 1% 900 г", s);
            Assert.Contains("10001 Молоко 3,2% 1 л | 2", s);

            s = app.Send("scan 2220345012349");
            Assert.Contains("Сыр Российский весовой", s);
            Assert.Contains("1.234", s);
            Assert.Contains("10002 Кефир 1% 900 г | 1", s);

            s = app.Send("scan 4600000000000");
            Assert.Contains("Неизвестный товар", s);
            Assert.Contains("20345 Сыр Российский весовой | 1x1.234", s);

            Assert.Contains("Старая цена | 119.90", app.Send("scan 4607001000044"));
        }

        [Fact]
        public void J21_UnknownBarcodeOnStrictListTaskIsNotFound()
        {
            using var app = new App();
            TakeTask(app, Acceptance);
            var s = app.Send("scan 4600000000000");
            Assert.Contains("Штрихкод 4600000000000 не найден!", s);
            Assert.DoesNotContain("Неизвестный товар", app.Send("tap ОК"));
        }

        [Fact]
        public void J22_CameraScanShowsCardAsTheScanner()
        {
            using var app = new App();
            TakeTask(app, Recount);
            Assert.Contains("(camera: waiting for a code)", app.Send("tap Начинайте сканировать"));
            var s = app.Send("camera 46070036");
            Assert.Contains("Хлеб Бородинский 400 г", s);
            Assert.Contains("Цена | 52.00", s);
        }

        [Fact]
        public void J23_ManualEntryOfArticleAndBarcode()
        {
            using var app = new App();
            TakeTask(app, Recount);
            app.Send("tap btFind");
            var s = app.Send("type eFindProc 10002");
            Assert.Contains("Кефир 1% 900 г", s);
            s = app.Send("type eFindProc 46070036");
            Assert.Contains("Хлеб Бородинский 400 г", s);
            Assert.Contains("10002 [tap] | ", s);    // the journal row keeps the code typed, as for a barcode
            Assert.Contains("10002 Кефир 1% 900 г | 1", s);
            Assert.Contains("Начинайте сканировать", app.Send("tap btCloseFindProc"));
        }

        [Fact]
        public void J24_MarksAttachedCheckedAndRefused()
        {
            using var app = new App();
            TakeTask(app, Recount);
            Assert.Contains("Введите код маркированного товара", app.Send("scan 4607001000051"));
            var s = app.Send("scan 0104607001000051215aB7cD9eF1gH2");
            Assert.DoesNotContain("Введите код маркированного товара", s);
            Assert.Contains("0104607001000051215aB7cD9eF1gH2", app.Send("tap iBC"));

            s = app.Send("scan 0104607001000051217Zx1Yw2Vu3Ts4");
            Assert.Contains("Товар выведен из оборота", s);
            Assert.Contains("10005 Вода питьевая 1,5 л | 1", s);

            Assert.Contains("Введите марку алкогольного товара", app.Send("scan 4607001000075"));
            s = app.Send("scan 22N0000154NZ1K7R2M4P8D3Q0612010000123456789ABCDEFGHJKLMNPQRSTUVWXYZ1");
            Assert.Contains("Водка «Берёзка» 0,5 л", s);
            Assert.DoesNotContain("Введите марку алкогольного товара", s);
        }

        /// <summary>"X из Y" counts what the journal holds; its background marks the plan reached
        /// and passed.</summary>
        [Fact]
        public void J25_PlusMinusAndTypedQuantityShowOfPlanAndColourOverIt()
        {
            using var app = new App();
            TakeTask(app, ListRecount, 2);
            Assert.Contains("1 из 3", app.Send("scan 46070036"));
            Assert.Contains("2 из 3", app.Send("tap lbMax"));
            Assert.Equal(BaseControl.BgrdProcParamColor, TotalColour());
            Assert.Contains("3 из 3", app.Send("tap lbMax"));
            Assert.Equal(BaseControl.GoodColor, TotalColour());
            var s = app.Send("tap lbMin");
            Assert.Contains("2 из 3", s);
            Assert.Contains("InputQty = \"2\"", s);
            Assert.Contains("5 из 3", app.Send("type InputQty 5"));
            Assert.Equal(BaseControl.AlertColor, TotalColour());

            app.Run("type InputQty 2", "tap Добавить");
            Assert.Contains("3 из 3", app.Send("scan 46070036"));
            Assert.Contains("4 из 3", app.Send("tap lbMax"));
            Assert.Equal(BaseControl.AlertColor, TotalColour());
        }

        /// <summary>Only specification rows make a card a task article: one outside the specification
        /// stays outside it when scanned again.</summary>
        [Fact]
        public void ArticleOutsideSpecificationStaysOutsideOnRescan()
        {
            using var app = new App();
            TakeTask(app, ListRecount, 2);
            app.Run("scan 4607001000013", "tap Добавить", "scan 4607001000013", "tap Добавить", "scan 46070036", "tap Добавить");
            Assert.Equal(0, app.Count("SELECT COUNT(*) FROM log WHERE article = '10001' AND is_task_article = 1"));
            Assert.Equal(1, app.Count("SELECT COUNT(*) FROM log WHERE article = '10003' AND is_task_article = 1"));
        }

        /// <summary>"Добавить" and a next card add to the journal; the sum counts a pack's quantity
        /// and a weight.</summary>
        [Fact]
        public void J26_AddWritesJournalAndSumCountsPackQuantityAndWeight()
        {
            using var app = new App();
            TakeTask(app, Recount);
            var card = app.Send("scan 4607001001010");
            Assert.Contains("12", Lines(card));                              // a pack of 12
            Assert.Contains("Сумма | 1078.80", card);                        // on the card too
            Assert.Contains("Сумма | 924.27", app.Send("scan 2220345012349")); // 1.234 × 749.00
            app.Send("scan 4600000000000");
            var s = app.Send("tap Добавить");
            Assert.Contains("Начинайте сканировать", s);
            Assert.Contains("10001 Молоко 3,2% 1 л | 1x12", s);
            Assert.Contains("20345 Сыр Российский весовой | 1x1.234", s);
            Assert.Contains("2003.07", Lines(s));                            // 12 × 89.90 + 1.234 × 749.00 + 0
        }

        [Fact]
        public void J27_TabsSwipesAndTheKeptMode()
        {
            using var app = new App();
            TakeTask(app, Acceptance);
            var s = app.Send("tap Спецификация");
            Assert.Contains("Кроссовки мужские", s);
            Assert.DoesNotContain("Кроссовки мужские", app.Send("swipe BottomStack left"));
            Assert.Contains("Кроссовки мужские", app.Send("swipe BottomStack right"));
            s = app.Send("swipe BottomStack up");
            Assert.DoesNotContain("Начинайте сканировать", s);
            Assert.Contains("Кроссовки мужские", s);
            Assert.Contains("> Кроссовки мужские", app.Send("tap Кроссовки мужские"));   // the row selected
            Assert.Contains("Начинайте сканировать", app.Send("back"));
            app.Send("swipe BottomStack down");
            Assert.DoesNotContain("Спецификация", app.Send("swipe BottomStack down"));

            // the app started again on its data: the task in work, the panel still hidden
            app.Restart();
            s = app.Login();
            Assert.Contains("Начинайте сканировать", s);
            Assert.DoesNotContain("Спецификация", s);
            Assert.Contains("Спецификация", app.Send("swipe BottomStack up"));
        }
    
        static string[] Lines(string screen) => screen.Replace("\r", "").Split('\n');

        /// <summary>Weight barcodes of 13 digits (prefix, article, grams, check digit) are in J21; with
        /// no weight the quantity is typed in.</summary>
        [Fact]
        public void WeightBarcodeGivesArticleAndWeight()
        {
            using var app = new App();
            TakeTask(app, Recount);
            var s = app.Send("scan 2220346000009");
            Assert.Contains("Колбаса докторская весовая", s);
            Assert.Contains("InputQty1 = \"0\"", Lines(s));
        }

        /// <summary>Marks: "01", GTIN, "21", serial from 24 characters, or 29 with the GTIN first;
        /// alcohol excise marks of 68 (PDF417) and 150 (DataMatrix); anything else is a barcode.</summary>
        [Fact]
        public void MarkAndAlcoholCodeLengths()
        {
            using var app = new App();
            TakeTask(app, Recount);
            foreach (var (start, length, expected) in new[] {
                ("04607001000068", 29, "Код маркировки не найден"),                           // GTIN first, checked
                ("010460700100005121", 24, "Код маркировки не найден"),                       // shortest mark
                ("22N", 68, "Введён штрихкод алкогольной марки неизвестного товара."),        // excise PDF417
                ("22N", 150, "Введён штрихкод алкогольной марки неизвестного товара."),       // excise DataMatrix
                ("22N", 67, "Неизвестный товар") })                                           // neither: a barcode
            {
                Assert.Contains(expected, app.Send("scan " + start.PadRight(length, 'X')));
                if (app.Screen.Contains("== dialog =="))
                    app.Send("tap ОК");
            }
        }
    }
}
