/*
 * Tests for a task that has been taken to work: its journal and specification panel, photo
 * attachments, task information, postponing, undoing and finishing. Start connects to the server,
 * can register the terminal through the settings, and logs in with store 1. app.Take then opens a
 * task by its text. Add scans barcodes and writes each one to the journal, and OpenPanel swipes
 * the bottom panel fully open before choosing a tab. Assertions read the screen text, the fake
 * server's task status and posts, and counts from the local database.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace BraroZo.Tests
{
    /// <summary>Issue 8, J28–J37: the journal and the specification of a task taken to work,
    /// attachments, task information, postponing, undoing and finishing.</summary>
    public class Issue8JournalTests
    {
        // seed, store 1: 101 "Пересчёт товара" (counting, prices, sums; ivanov), 106 "Приёмка по списку"
        // (strict list with quantities and a specification; ivanov), 103 "Фотоотчёт выкладки" (journal and
        // photos; petrova), 105 "Проверка ценников" (no interruption; petrova)
        const string Recount = "Пересчёт молочного отдела";
        /// <summary>
        /// Comment of task 106, whose specification has planned quantities; kefir is planned at 10
        /// in the tests below.
        /// </summary>
        const string Acceptance = "Приёмка: молочная продукция и маркированный товар";
        const string Photos = "Фото выкладки напитков";
        /// <summary>
        /// Milk and MilkBox12 are both barcodes of article 10001, and MilkBox12 counts 12 units
        /// (J37 posts quantity 12 for it); Kefir is an 8-digit barcode of article 10002.
        /// </summary>
        const string Milk = "4607001000013", MilkBox12 = "4607001001010", Kefir = "46070029";

        /// <summary>Connected (the terminal registered through the settings when asked), logged in,
        /// store 1 chosen: the task list.</summary>
        static string Start(App app, string user = "ivanov", string password = "1111", bool register = false)
        {
            // The connection comes first because registration and login both need the server.
            app.ConnectServer();
            // Only a registered terminal can post a finished journal;
            // J37_UnregisteredTerminalCannotSend relies on the default false.
            if (register)
                app.Run("tap Настройки", "tap Регистрация ТСД", "type Логин администратора admin",
                    "type Пароль администратора admin", "tap ОК", "back", "back");
            return app.Login(user, password, store: 1);
        }

        /// <summary>Each barcode scanned and its card added to the journal.</summary>
        static string Add(App app, params string[] barcodes)
        {
            // "Добавить" writes the card on screen to the journal and returns to the scan prompt,
            // so every barcode becomes its own journal row.
            foreach (var b in barcodes)
                app.Run($"scan {b}", "tap Добавить");
            return app.Screen;
        }

        /// <summary>The journal/specification panel opened full (swipe up until it is).</summary>
        static string OpenPanel(App app, string tab = "Журнал")
        {
            // The panel opens in steps: at most three swipes up, stopping once the scan prompt is
            // gone. If the prompt is still shown after three swipes, the tab is tapped anyway.
            for (int i = 0; i < 3 && app.Screen.Contains("Начинайте сканировать"); i++)
                app.Send("swipe Журнал up");
            return app.Send($"tap {tab}");
        }

        [Fact]
        public void J28_EditJournalRowChangesQuantityAndSum()
        {
            using var app = new App();
            Start(app);
            app.Take(Recount);
            Add(app, Milk, Kefir);
            OpenPanel(app);

            // Tapping a row opens its editor with the row's own sum.
            var s = app.Send("tap Молоко");
            Assert.Contains("Сумма | 89.90", s);                // the edited row counted once
            // Typing 3 gives 3 × 89.90 = 269.70 and a total of 3.
            s = app.Send("type DCLV_etQty 3");
            Assert.Contains("Сумма | 269.70", s);
            Assert.Contains("Итого\n3", s.Replace("\r", ""));

            // Once "Обновить" saves the row, the journal shows the new quantity, and the panel
            // total adds kefir's 74.50.
            s = app.Send("tap Обновить");
            Assert.Contains("Молоко 3,2% 1 л | 10001", s);
            Assert.Contains("3 / 1", s);
            Assert.Contains("344.20", s);                        // 3 × 89.90 + 74.50
        }

        [Fact]
        public void J29_DeleteJournalRowBySwipe()
        {
            using var app = new App();
            Start(app);
            app.Take(Recount);
            Add(app, Milk, Kefir);
            OpenPanel(app);

            // A left swipe shows the row's DeleteRow action. After deleting, only the kefir row
            // and its sum remain.
            app.Send("swipe Молоко left");
            var s = app.Send("tap DeleteRow");
            Assert.DoesNotContain("Молоко", s);
            Assert.Contains("Кефир 1% 900 г", s);
            Assert.Contains("74.50", s);
        }

        /// <summary>FindInLogDlg lists the rows found and deletes those marked; an empty search asks,
        /// then lists the whole journal.</summary>
        [Fact]
        public void J30_SearchInJournalFindsRowsDeletesMarkedEmptyListsAll()
        {
            using var app = new App();
            Start(app);
            app.Take(Recount);
            // Milk is scanned twice, giving two separate journal rows, so the search below finds
            // two.
            Add(app, Milk, Kefir, Milk);
            OpenPanel(app);

            app.Send("tap btFind");
            var s = app.Send("type Поиск в журнале Молоко");
            Assert.Contains("== FindInLogDlg ==", s);
            // The found rows are counted by their checkboxes, one per row.
            Assert.Equal(2, s.Split('\n').Count(l => l.Contains("CheckBoxCtrl")));
            Assert.DoesNotContain("Кефир", s);

            // Item 1 checks the first found row, and "Удалить" deletes only the checked rows.
            s = app.Send("item 1");
            Assert.Contains("[x] CheckBoxCtrl", s);
            app.Send("tap Удалить");
            s = app.Send("back");
            // "back" returns to the processing page with its search field, where one milk row is
            // left.
            Assert.Contains("eFindProc", s);
            Assert.Contains("Кефир", s);
            Assert.Single(s.Split('\n'), l => l.Contains("Молоко 3,2% 1 л"));

            // An empty search asks before listing everything; "Да" lists all journal rows, the
            // remaining milk row and kefir.
            Assert.Contains("Отобрать все записи журнала?", app.Send("type eFindProc"));
            s = app.Send("tap Да");
            Assert.Contains("Все записи журнала", s);
            Assert.Equal(2, s.Split('\n').Count(l => l.Contains("CheckBoxCtrl")));
        }

        /// <summary>The row found is marked, a box barcode found by its article; no match is said.</summary>
        [Fact]
        public void J31_SearchInSpecificationMarksRowOrSaysNone()
        {
            using var app = new App();
            Start(app);
            app.Take(Acceptance);
            OpenPanel(app, "Спецификация");

            app.Send("tap btFind");
            // Each pair holds a search text and the row expected to be marked with ">". The second
            // pair uses a water box barcode, which is matched through its article.
            foreach (var (text, marked) in new[] { ("Кефир", "> Кефир 1% 900 г"), ("4607001001058", "> Вода питьевая 1,5 л") })
            {
                var s = app.Send($"type Поиск в спецификации {text}");
                Assert.Contains(marked, s);
                // Exactly one row is marked after each search.
                Assert.Single(s.Split('\n'), l => l.Contains(". >"));
            }
            // Text matching no specification row gives the no-match message.
            Assert.Contains("Нет позиций соответствующих поиску", app.Send("type Поиск в спецификации Хлеб"));
        }

        [Fact]
        public void J32_AddArticleFromSpecificationProposesWhatIsStillOpen()
        {
            using var app = new App();
            Start(app);
            app.Take(Acceptance);
            OpenPanel(app, "Спецификация");

            app.Send("swipe Кефир left");
            // AddRow proposes what is still open: plan 10 minus 0 in the journal gives 10.
            Assert.Contains("DCLV_etQty = \"10\"", app.Send("tap AddRow"));
            app.Send("type DCLV_etQty 4");
            // After saving 4, the specification row reads 4 of plan 10.
            Assert.Contains("10002 | кол | 4 | план | 10", app.Send("tap Обновить"));

            app.Send("swipe Кефир left");
            // The next proposal is 10 − 4 = 6; accepting it fills the plan.
            Assert.Contains("DCLV_etQty = \"6\"", app.Send("tap AddRow"));
            Assert.Contains("10002 | кол | 10 | план | 10", app.Send("tap Обновить"));

            var s = app.Send("tap Журнал");
            // Each AddRow adds a journal row of its own, so kefir appears twice.
            Assert.Equal(2, s.Split('\n').Count(l => l.Contains("Кефир 1% 900 г")));
        }

        /// <summary>Adding from the specification counts what the journal holds; saving over the
        /// plan asks, and "Нет" keeps the row as it was.</summary>
        [Fact]
        public void QuantityOverTheTasksAsksBeforeSaving()
        {
            using var app = new App();
            Start(app);
            app.Take(Acceptance);
            OpenPanel(app, "Спецификация");
            // Seven kefir are saved first, within the plan of 10.
            app.Run("swipe Кефир left", "tap AddRow", "type DCLV_etQty 7", "tap Обновить");

            app.Run("swipe Кефир left", "tap AddRow", "type DCLV_etQty 5");
            // Adding 5 more makes 7 + 5 = 12, over the plan of 10, so saving asks first.
            Assert.Contains("Количество 12 превышает плановое 10. Сохранить?", app.Send("tap Обновить"));
            // "Нет" discards the addition and "Закрыть" closes the editor, so the specification
            // keeps 7.
            app.Run("tap Нет", "tap Закрыть");
            Assert.Contains("кол | 7 | план | 10", app.Screen);

            // a journal row edited above the plan
            app.Run("tap Журнал", "tap Кефир", "type DCLV_etQty 14");
            // An edited journal row over the plan asks the same question; "Да" saves it, and the
            // specification follows it to 14.
            Assert.Contains("Количество 14 превышает плановое 10. Сохранить?", app.Send("tap Обновить"));
            app.Send("tap Да");
            Assert.Contains("кол | 14 | план | 10", app.Send("tap Спецификация"));
        }

        /// <summary>A photo taken, listed, viewed and deleted; viewing asks for a photo when there is
        /// none or none is chosen.</summary>
        [Fact]
        public void J33_PhotoTakenListedViewedDeleted()
        {
            using var app = new App();
            // The photo task belongs to the second seeded user.
            Start(app, "petrova", "2222");
            app.Take(Photos);

            // A left swipe on the scan area opens the attachments page with its photo button.
            Assert.Contains("[ Фото ]", app.Send("swipe Начинайте сканировать left"));
            Assert.Contains("Файлы вложений отсутствуют!", app.Send("tap Просмотр"));
            var s = app.Run("tap ОК", "tap Фото");
            // The new photo's file name is read from the first list row; Substring(3) drops the
            // leading "1. ".
            var name = s.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("1. DraneRex ")).Substring(3);
            Assert.Contains($"[image {name}]", s);
            // Single() requires exactly one file of that name under the app's data; its path is
            // kept to check the deletion.
            var path = Directory.GetFiles(app.Data, name, SearchOption.AllDirectories).Single();
            Assert.Contains("Выберите вложение для просмотра!", app.Send("tap Просмотр"));

            // Item 1 marks the row, and viewing then opens the zoom dialog with the image.
            Assert.Contains($"1. > {name}", app.Run("tap ОК", "item 1"));
            s = app.Send("tap Просмотр");
            Assert.Contains("== ZoomImageDlg ==", s);
            Assert.Contains($"[image {name}]", s);

            app.Send("back");
            // Deleting removes both the list row and the file on disk.
            s = app.Send("tap Удаление");
            Assert.DoesNotContain("DraneRex", s);
            Assert.False(File.Exists(path));

            // A new photo drops the choice, also while the list still marks the row.
            Assert.Contains("Выберите вложение для просмотра!", app.Run("tap Фото", "item 1", "tap Фото", "tap Просмотр"));
        }

        [Fact]
        public void J34_TaskInformationShowsProgressAndSum()
        {
            using var app = new App();
            Start(app);
            app.Take(Recount);
            // MilkBox12 counts 12 and kefir is scanned twice, giving 2 articles and 14 units.
            Add(app, MilkBox12, Kefir, Kefir);

            // Tapping the task-type header opens the task view with its progress; "\r" is removed
            // so lines compare the same on any line ending.
            var s = app.Send("tap Пересчёт товара").Replace("\r", "");
            Assert.Contains("Просмотр задания", s);
            Assert.Contains("взято в работу", s);
            Assert.Contains("артикулы | 2 поз.", s);
            Assert.Contains("количество | 14", s);
            Assert.Contains("сумма | 1227.80", s);               // 12 × 89.90 + 2 × 74.50
            // "back" returns to the processing page, whose header is the task type.
            Assert.Contains("Пересчёт товара [tap]", app.Send("back"));
        }

        /// <summary>The postponed task is listed so, with its journal; taking another one asks first;
        /// "Продолжить" resumes it (J19).</summary>
        [Fact]
        public void J35_PostponeAskBeforeAnotherThenResume()
        {
            using var app = new App();
            Start(app);
            app.Take(Recount);
            Add(app, Milk);

            Assert.Contains("Перевод задания в отложенные", app.Run("menu", "tap Отложить задание"));
            var s = app.Send("tap Отложить");
            // The list shows the task as postponed, but the server status stays 1, so postponing
            // keeps the task taken.
            Assert.Contains($"{Recount} | отложено | 101", s);
            Assert.Equal(1, app.Server.State.TaskStatus(101));

            s = app.Take("Приёмка поставки ООО");
            // Taking another task while one is postponed asks first.
            Assert.Contains("У вас есть отложенное задание.Продолжить работу с новым заданием ?", s);
            Assert.Contains("Просмотр задания", app.Send("tap Нет"));
            // "Нет" stays on the new task's view, and that task is not taken on the server.
            Assert.Equal(0, app.Server.State.TaskStatus(102));

            // Opening the postponed task from the list offers "Продолжить", which resumes it with
            // its journal intact.
            Assert.Contains("[ Продолжить ]", app.Run("back", $"tap {Recount}"));
            s = app.Send("tap Продолжить");
            Assert.Contains("10001 Молоко 3,2% 1 л | 1", s);
        }

        [Fact]
        public void J35_TypeWithoutInterruptionRefuses()
        {
            using var app = new App();
            Start(app, "petrova", "2222");
            app.Take("Проверка ценников после переоценки");
            // For this task type, postponing is refused with a message.
            Assert.Contains("Данный тип задания не поддерживает прерывание.", app.Run("menu", "tap Отложить задание"));
            // After OK and back, no task in the list is marked as postponed.
            Assert.DoesNotContain("отложено", app.Run("tap ОК", "back"));
        }

        [Fact]
        public void J36_UndoReturnsTaskToServerAndList()
        {
            using var app = new App();
            Start(app);
            app.Take(Recount);
            Add(app, Milk);
            Assert.Equal(1, app.Server.State.TaskStatus(101));

            Assert.Contains("Отмена задания", app.Run("menu", "tap Отменить задание"));
            // Undoing brings the task back to the list as a plain row and sets its server status
            // to 0.
            var s = app.Send("tap Отменить");
            Assert.Contains($"{Recount} | 101", s);
            Assert.Equal(0, app.Server.State.TaskStatus(101));

            Assert.DoesNotContain("Молоко", app.Take(Recount));   // the local journal went with it
        }

        [Fact]
        public void J37_FinishPostsJournalAndReturnsToList()
        {
            using var app = new App();
            // The terminal is registered so that finishing can post the journal.
            Start(app, register: true);
            app.Take(Recount);
            Add(app, MilkBox12, Kefir);

            Assert.Contains("Завершение задания", app.Run("menu", "tap Завершить задание"));
            // Finishing posts the journal and reports success; after OK the list no longer holds
            // the task, and the server status is 2.
            Assert.Contains("Задание передано!", app.Send("tap Завершить"));
            var s = app.Send("tap ОК");
            Assert.Contains("Задания", s);
            Assert.DoesNotContain(Recount, s);
            Assert.Equal(2, app.Server.State.TaskStatus(101));

            // the posted journal: a row per journal row, quantity = scanned × per barcode
            var log = app.Server.State.Posts.Single(p => p.Kind == "log" && p.TaskId == 101);
            // The post body is a JSON array with one object per journal row.
            var rows = JsonNode.Parse(log.Body).AsArray();
            Assert.Equal(2, rows.Count);
            var milk = rows.Single(r => (string)r["article"] == "10001");
            // The milk row keeps the box barcode, and its quantity is 12 for one scan; kefir's is
            // 1.
            Assert.Equal(MilkBox12, (string)milk["barcode"]);
            Assert.Equal(12m, (decimal)milk["quantity"]);
            Assert.Equal(1m, (decimal)rows.Single(r => (string)r["article"] == "10002")["quantity"]);
            // The post line names the terminal that sent it.
            Assert.Contains("ТСД 1001", log.Line);
        }

        [Fact]
        public void J37_EmptyJournalAsksAndPhotosArePosted()
        {
            using var app = new App();
            Start(app, "petrova", "2222", register: true);
            app.Take(Photos);
            // The photo is taken on the attachments page, and a right swipe returns to scanning
            // before finishing.
            app.Run("swipe Начинайте сканировать left", "tap Фото", "swipe Фото right", "wait");

            app.Run("menu", "tap Завершить задание");
            // An empty journal asks before finishing; "Нет" leaves the task in work with status 1.
            Assert.Contains("В журнале отсутствуют записи. Продолжать?", app.Send("tap Завершить"));
            app.Send("tap Нет");
            Assert.Equal(1, app.Server.State.TaskStatus(103));

            app.Run("menu", "tap Завершить задание", "tap Завершить");
            // "Да" finishes anyway: the photo is posted as a "file" whose body starts with the
            // photo's name prefix and whose bytes are not empty, and the task reaches status 2.
            Assert.Contains("Задание передано!", app.Send("tap Да"));
            var file = app.Server.State.Posts.Single(p => p.Kind == "file" && p.TaskId == 103);
            Assert.StartsWith("DraneRex ", file.Body);
            Assert.True(file.Bytes.Length > 0);
            Assert.Equal(2, app.Server.State.TaskStatus(103));
            Assert.DoesNotContain(Photos, app.Send("tap ОК"));    // the list read under the message
        }

        [Fact]
        public void J37_UnregisteredTerminalCannotSend()
        {
            using var app = new App();
            Start(app);
            app.Take(Recount);
            Add(app, Milk);

            app.Run("menu", "tap Завершить задание");
            // Without registration, finishing refuses with a message: nothing is posted and the
            // task stays in work.
            Assert.Contains("Запись журнала невозможна! ТСД не зарегистрирован!", app.Send("tap Завершить"));
            Assert.DoesNotContain(app.Server.State.Posts, p => p.Kind == "log");
            Assert.Equal(1, app.Server.State.TaskStatus(101));
        }
    }
}
