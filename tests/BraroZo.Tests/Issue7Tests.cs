/*
 * UI tests that drive the app through the App harness with text commands (tap, item, menu, back,
 * type) and assert on the rendered screen text. They also reach into the fake server's seed and
 * state and count rows in the app's local database. Tasks() reduces a screen to the task numbers
 * of its list rows, so order and content can be compared as one string. Restart followed by Login
 * checks which choices survive a new start on the same data.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BraroZo.Tests
{
    /// <summary>Issue 7: store choice, task list, sort, filter, search, task view, taking a task, classifier preload.</summary>
    public class Issue7Tests
    {
        /// <summary>
        /// Label the store button shows while no store is chosen; tests tap the button by this
        /// text.
        /// </summary>
        const string NoStore = "Место хранения не задано!";

        /// <summary>Task numbers of the list rows, top to bottom.</summary>
        static string Tasks(string screen) =>
            string.Join(",", Regex.Matches(screen, @"^\s+\d+\. .*\| (\d+)( \[scrolled to\])?\r?$", RegexOptions.Multiline)
                .Select(m => m.Groups[1].Value));

        [Fact]
        public void J13_StoreButtonListsServerStoresAndChoiceIsKeptForNextStart()
        {
            using var app = new App();
            app.Start();
            // With no store chosen the list has no rows, so the helper yields an empty string.
            Assert.Equal("", Tasks(app.Screen));
            app.Run("menu", "tap " + NoStore);
            // Cancel in the picker leaves the store unset, so the button still shows the no-store
            // text.
            Assert.Contains(NoStore + " [tap]", app.Send("tap Отмена"));
            var picker = app.Send("tap " + NoStore);
            Assert.Contains("1. Магазин №1, ул. Ленина, 10", picker);
            Assert.Contains("2. Магазин №2, пр. Мира, 25", picker);
            Assert.Contains("Магазин №2, пр. Мира, 25 [tap]", app.Send("item 2"));
            // Sorting the numbers makes the check independent of the list's sort setting, which
            // J15 covers.
            var tasks = string.Join(",", Tasks(app.Send("back")).Split(',').OrderBy(x => x));
            Assert.Equal("201,203,204,205", tasks);

            // Restart keeps the app's data, and Login goes straight to the list, so an equal set
            // of tasks shows the store choice was kept.
            app.Restart();
            Assert.Equal(tasks, string.Join(",", Tasks(app.Login()).Split(',').OrderBy(x => x)));
            Assert.Contains("Магазин №2, пр. Мира, 25 [tap]", app.Send("menu"));
        }

        [Fact]
        public void J13_SingleStoreIsChosenByItself()
        {
            using var app = new App();
            // With only store 2 left in the seed, Start reaches that store's task list with no
            // picker, and the menu names the store.
            app.Server.State.Seed.stores.RemoveAll(s => s.store_id != "2");
            var screen = app.Start();
            Assert.Contains("Пересчёт напитков", screen);
            Assert.Contains("Магазин №2, пр. Мира, 25 [tap]", app.Send("menu"));
        }

        [Fact]
        public void J14_TaskCardsOfStoreAndStaffComeFromServerAndRefreshReloads()
        {
            using var app = new App();
            // store: 1 picks the first store in the picker during start.
            var screen = app.Start(store: 1);
            // ivanov: his own (102, 108 taken), his position's (106), everybody's (101, 104)
            Assert.Equal("102,108,106,101,104", Tasks(screen));
            // A row reads: the type's first letter as the tap target, type name, due day, time,
            // comment, task number.
            Assert.Contains("П [tap] | Пересчёт товара | сегодня | 18:00 | Пересчёт молочного отдела | 101", screen);
            Assert.Contains("И [tap] | Инвентаризация раздела | ", screen);

            // The seed is changed after the list was shown; the new comment only appears after the
            // refresh button, so refresh rereads the server.
            app.Server.State.Seed.tasks.First(t => t.task_id == 101).comment = "Пересчёт молочного отдела и сыров";
            Assert.Contains("Пересчёт молочного отдела и сыров | 101", app.Send("tap Refresh.png"));
        }

        [Fact]
        public void J14_NoTaskTypesGivesMessage()
        {
            using var app = new App();
            app.Start();
            // Task types are cleared after start, so choosing a store from the menu shows the
            // message instead of a list.
            app.Server.State.Seed.tasktypes.Clear();
            var screen = app.Run("menu", "tap " + NoStore, "item 1");
            Assert.Contains("Отсутствуют типы заданий", screen);
        }

        [Fact]
        public void J15_SortReordersListAndIsKeptAcrossRestart()
        {
            using var app = new App();
            Assert.Equal("102,108,106,101,104", Tasks(app.Start(store: 1)));
            // The sort button is tapped by the label it currently shows; option 2 puts 108 before
            // 102.
            Assert.Equal("108,102,106,101,104", Tasks(app.Run("tap сначала мои", "item 2")));
            // Task 101 is taken and then postponed from the processing menu, making it the only
            // postponed task.
            app.Run("tap Пересчёт молочного отдела", "tap Взять в работу", "menu", "tap Отложить задание", "tap Отложить");
            // Option 3 moves the postponed 101 to the top; the rest keep their previous relative
            // order.
            Assert.Equal("101,108,102,106,104", Tasks(app.Run("tap срочные", "item 3")));

            app.Restart();
            var screen = app.Login();
            // The button's label after login shows the sort chosen before the restart, and 101 is
            // still first.
            Assert.Contains("отложенные [tap]", screen);
            Assert.Equal("101", Tasks(screen).Split(',')[0]);
        }

        /// <summary>Date and performer filters, each counted in the badge ("все" not); kept across a
        /// restart until reset.</summary>
        [Fact]
        public void J16_FilterSelectsTasksCountsFiltersAndIsKeptUntilReset()
        {
            using var app = new App();
            app.Start(store: 1);
            // Sort option 2 fixes the row order first; then date "просроченные" and performer
            // "мои" are set as two filters.
            app.Run("tap сначала мои", "item 2", "tap Фильтры", "tap Дата", "tap просроченные", "tap Исполнитель", "tap мои");
            var screen = app.Send("back");
            Assert.Equal("108,102", Tasks(screen));
            // The badge under the filter button holds 2; removing "\r" lets the expected "\n"
            // match on any line ending.
            Assert.Contains("Фильтры [tap]\n2\n", screen.Replace("\r", ""));

            app.Restart();
            Assert.Equal("108,102", Tasks(app.Login()));
            // After the restart both filters are still on; date "все" plus performer "для
            // должности" leaves only 106.
            screen = app.Run("tap Фильтры", "tap Дата", "tap все", "tap Исполнитель", "tap для должности", "back");
            Assert.Equal("106", Tasks(screen));
            // The badge drops to 1 because "все" is not counted as a filter.
            Assert.Contains("Фильтры [tap]\n1\n", screen.Replace("\r", ""));
            screen = app.Run("tap Фильтры", "tap Сбросить всё", "tap btBack");
            Assert.Equal("108,102,106,101,104", Tasks(screen));
            // After a reset there is no badge line, so the button is followed directly by the
            // first list row.
            Assert.Contains("Фильтры [tap]\n  1.", screen.Replace("\r", ""));
        }

        [Fact]
        public void J17_SearchSelectsNextMatchInTurn()
        {
            using var app = new App();
            app.Start(store: 1);
            app.Send("tap btFind");
            // Searching with an empty field asks for a search string.
            Assert.Contains("Введите строку поиска", app.Send("tap btFindTask"));
            app.Run("tap ОК", "type eFindTask приёмка");
            // Matches are visited in list order and wrap round: 102, then 106, then 102 again.
            Assert.Contains("| 102 [scrolled to]", app.Send("tap btFindTask"));
            Assert.Contains("| 106 [scrolled to]", app.Send("tap btFindTask"));
            Assert.Contains("| 102 [scrolled to]", app.Send("tap btFindTask"));
            app.Send("type eFindTask инвентаризация витрины");
            // A string matching no task gives the no-match message.
            Assert.Contains("Нет заданий соответствующих поиску", app.Send("tap btFindTask"));
        }

        [Fact]
        public void J18_TappedCardOpensTaskView()
        {
            using var app = new App();
            app.Start(store: 1);
            // Item 1 is the first row of the default order, task 102.
            var screen = app.Send("item 1");
            Assert.Contains("Просмотр задания", screen);
            Assert.Contains("Приёмка поставки ООО «Бакалея-Опт», накладная 4512", screen);
            // The start date depends on when the test runs, so only its format and the time are
            // fixed.
            Assert.Matches(@"приступить \| \d\d\.\d\d\.\d{4} 10:00", screen);
            Assert.Contains("отведено | 120 мин.", screen);
            Assert.Contains("Накладная | 4512", screen);
            Assert.Contains("[ Взять в работу ]", screen);
        }

        [Fact]
        public void J19_TakenTaskIsMarkedOnServerLoadedPageByPageAndProcessed()
        {
            using var app = new App();
            app.Start(store: 1);
            // Taking task 102 opens the processing page.
            var screen = app.Run("tap Приёмка поставки ООО", "tap Взять в работу");
            Assert.Contains("== Proc ==", screen);
            Assert.Contains("Спецификация", screen);
            // The server marks the task: status 1, and taken_by is set to "101".
            Assert.Equal(1, app.Server.State.TaskStatus(102));
            Assert.Equal("101", app.Server.State.Seed.tasks.First(t => t.task_id == 102).taken_by);
            // The local database holds exactly one row for the taken task.
            Assert.Equal(1, app.Count("SELECT count(*) FROM tasks WHERE task_id = 102"));
            // 130 spec lines and their 130 prices come in pages of 100
            Assert.Equal(130, app.Count("SELECT count(DISTINCT spec_id) FROM spec WHERE task_id = 102"));
            // Counts of 130 rather than 100 show that the second page was loaded as well as the
            // first.
            Assert.Equal(130, app.Count("SELECT count(*) FROM prices"));
        }

        [Fact]
        public void J19_LoadErrorShowsMessageAndUndoesTaskOnServer()
        {
            using var app = new App();
            app.Start(store: 1);
            // Removing store "1" from the price seed makes the price load fail while the task is
            // being taken.
            app.Server.State.Seed.prices.Remove("1");
            var screen = app.Run("tap Пересчёт молочного отдела", "tap Взять в работу");
            Assert.Contains("Магазин 1 не найден", screen);
            // After OK the app is back on the task list with 101 listed.
            Assert.Contains("Пересчёт молочного отдела | 101", app.Send("tap ОК"));
            // The failed take is undone on the server: status back to 0, logged as a post naming
            // the transition.
            Assert.Equal(0, app.Server.State.TaskStatus(101));
            Assert.Contains(app.Server.State.Posts, p => p.Line.Contains("задание 101: в работе → не начато"));
            // No task is left in the local database.
            Assert.Equal(0, app.Count("SELECT count(*) FROM tasks"));
        }

        [Fact]
        public void J20_ClassifierFirstThenChosenBranchLoadedCancelUndoes()
        {
            using var app = new App();
            app.Start(store: 1);
            var screen = app.Run("tap Инвентаризация бакалеи", "tap Взять в работу");
            // Task 104 first asks for classifier branches; "back" here cancels the take, so the
            // server status stays 0.
            Assert.Contains("Выберите разделы классификатора для загрузки товаров", screen);
            Assert.Contains("Продукты питания [tap]", screen);
            app.Send("back");
            Assert.Equal(0, app.Server.State.TaskStatus(104));

            // ExpanderImage opens the tree so the "Бакалея" branch can be chosen.
            app.Run("tap Инвентаризация бакалеи", "tap Взять в работу", "tap ExpanderImage", "tap Бакалея");
            Assert.Contains("== Proc ==", app.Send("tap Загрузить"));
            Assert.Equal(1, app.Server.State.TaskStatus(104));
            // groceries is the number of seed cards in class 3; the local cards and goods tables
            // must hold exactly that many, all of class 3, so only the chosen branch was loaded.
            long groceries = app.Server.State.Seed.cards.Count(c => c.cardclass_id == 3);
            Assert.Equal(groceries, app.Count("SELECT count(*) FROM cards"));
            Assert.Equal(groceries, app.Count("SELECT count(*) FROM cards WHERE cardclass_id = 3"));
            Assert.Equal(groceries, app.Count("SELECT count(*) FROM goods"));
        }
    }
}
