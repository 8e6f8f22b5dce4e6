using System.IO;
using System.Linq;
using StandIn;
using Xunit;

namespace BraroZo.Tests
{
    /// <summary>Issue 6: start, login, exit, settings, server connection, terminal registration,
    /// background requests — one test per job, through the text screen.</summary>
    public class Issue6Tests
    {
        /// <summary>
        /// Because this folder is built under the App's data folder, each test has its own log and
        /// database-copy folder.
        /// </summary>
        static string Export(App app) => Path.Combine(app.Data, "sdcard", "Download", "BraroZo");

        /// <summary>Task 101 (for ivanov in store 1).</summary>
        const string Recount = "Пересчёт молочного отдела";

        [Fact]
        public void J01_StartOpensLoginDialog_BackClosesApp()
        {
            using var app = new App();
            Assert.Contains("Вход в систему", app.Screen);
            app.Send("back");
            // Back on the login dialog closes the app without the confirmation that J03 gets after
            // login.
            Assert.True(Terminal.Closed);
        }

        [Fact]
        public void J02_WrongPasswordShowsServerError_RightOneShowsTaskListAndLogin()
        {
            using var app = new App();
            app.ConnectServer();
            var screen = app.Run("type Пользователь ivanov", "type Пароль 1234");
            Assert.Contains("Неверный логин или пароль", screen);
            // The absence of WiFi on the screen shows the error came from the server, not from the
            // mobile-internet prompt.
            Assert.DoesNotContain("WiFi", screen);
            Assert.Contains("Вход в систему", app.Send("tap ОК"));

            // Login retypes the user and password on the same dialog and closes any update notice
            // or store menu.
            Assert.Contains("Задания", app.Login("ivanov", "1111"));
            // Split on newlines, index 1 is the menu's second line, where the logged-in user name
            // is shown.
            Assert.Equal("ivanov", app.Send("menu").Split('\n')[1].Trim());
        }

        [Fact]
        public void J03_BackClearsCardThenClosesAppWithLogout()
        {
            using var app = new App();
            app.Start(store: 1);
            app.Take(Recount);
            // Scanning the barcode shows the product card on the processing page.
            Assert.Contains("Молоко 3,2% 1 л", app.Send("scan 4607001000013"));
            // The first back only clears the card and stays on the processing page.
            var screen = app.Send("back");
            Assert.Contains("Начинайте сканировать", screen);
            Assert.DoesNotContain("Молоко", screen);
            app.Send("wait"); // presses closer than 300 ms count as one
            Assert.Contains("Закрыть приложение?", app.Send("back"));
            app.Send("tap Да");
            Assert.True(Terminal.Closed);
            Assert.Contains("выход ivanov", app.Posts("logout"));
        }

        [Fact]
        public void J04_OpenTaskInDatabaseShowsProcessingPageAfterLogin()
        {
            string data;
            // Disposing the first App stops its terminal and server. The task taken to work stays
            // open in the database that the second App reuses.
            using (var first = new App())
            {
                first.Start(store: 1);
                Assert.Contains("Начинайте сканировать", first.Take(Recount));
                data = first.Data;
            }
            using var app = new App(data: data);
            app.Run("tap Сервер организации", $"type URL сервера {app.Server.Url}", $"type Ключ организации {App.Key}",
                "type Логин администратора admin", "type Пароль администратора admin");
            Assert.Contains("Присутствуют незавершённые или отложенные задания", app.Screen);
            // After "Да" and back, login goes straight to the open task's processing page instead
            // of the task list.
            app.Run("tap Да", "back");
            var screen = app.Login();
            Assert.Contains("Пересчёт товара", screen);
            Assert.Contains("Начинайте сканировать", screen);
        }

        [Fact]
        public void J05_SettingsFromMenuShowOrganisationReadOnly()
        {
            using var app = new App();
            // Start with the default store 0 chooses no store, so the menu still reaches the
            // settings page.
            app.Start();
            var screen = app.Run("menu", "tap Настройки");
            Assert.Contains("ООО «Северный ветер»", screen);
            Assert.Contains("Не зарегистрирован", screen);
            screen = app.Send("tap Сервер организации");
            // Once connected, the server page is read-only and shows the URL in quotes.
            Assert.Contains("Информация только для просмотра", screen);
            Assert.Contains($"\"{app.Server.Url}\"", screen);
        }

        [Fact]
        public void J06_PromoModeLogsInAtPromoServer()
        {
            using var app = new App();
            app.ConnectServer();
            var promo = app.Server.Url.Replace("127.0.0.1", "localhost");
            var screen = app.Run("tap Настройки", "tap Режим работы", "tap Промо контур", "tap Выбрать");
            Assert.Contains("Промо контур", screen);
            // Reopened, the dialog starts at the stored mode: Выбрать keeps it, Back closes without asking
            screen = app.Run("tap Режим работы", "tap Выбрать", "tap Режим работы", "back");
            Assert.Contains("Промо контур", screen);
            Assert.Contains("Регистрация ТСД", screen);
            // The new URL is saved with Изменить, and two backs return to the login dialog. Show
            // prints the whole screen.
            app.Run("tap Сервер организации", $"type URL сервера {promo}", "tap Изменить", "back", "back");
            Assert.Contains(promo, app.Send("show"));
            screen = app.Run("type Пользователь ivanov", "type Пароль 1111");
            // The offered installer link is built on the promo URL, which shows that login went to
            // the promo server.
            Assert.Contains(promo + "/files/apk/DraneRex_3_3.1.0.apk", screen);
        }

        [Fact]
        public void J07_ServerUrlAndKeyScanned_AdminConnects()
        {
            using var app = new App();
            app.Send("tap Сервер организации");
            // Each scan fills the matching field. The screen lists every value in quotes with its
            // field name in parentheses.
            app.Send($"scan {app.Server.Url}");
            var screen = app.Send($"scan {App.Key}");
            Assert.Contains($"\"{app.Server.Url}\" (URL сервера)", screen);
            Assert.Contains($"\"{App.Key}\" (Ключ организации)", screen);
            screen = app.Run("type Логин администратора admin", "type Пароль администратора admin");
            Assert.Contains("Подключение выполнено", screen);
            Assert.Contains("ООО «Северный ветер»", app.Send("back"));
            Assert.Contains("вход admin (роли 1)", app.Posts("login"));
        }

        [Fact]
        public void J08_TerminalRegisteredAfterConnectThenUnregistered()
        {
            using var app = new App();
            // Main mode is chosen before connecting, so registration is offered once the server is
            // connected.
            app.Run("tap Настройки", "tap Режим работы", "tap Рабочий контур", "tap Выбрать", "tap Сервер организации",
                $"type URL сервера {app.Server.Url}", $"type Ключ организации {App.Key}",
                "type Логин администратора admin", "type Пароль администратора admin");
            // Back from the server page leads to the unregistered registration page, and typing
            // the administrator credentials there registers the terminal.
            Assert.Contains("ТСД не зарегистрирован", app.Send("back"));
            var screen = app.Run("type Логин администратора admin", "type Пароль администратора admin");
            Assert.Contains("ТСД зарегистрирован!", screen);
            var id = BraroZo.UserSettings.UserSettings.GetDevID();
            Assert.Contains($"регистрация ТСД {id}: HT380K (a1b2c3d4e5f60718), admin", app.Posts("tsd"));
            // ОК closes the success notice, and the registration page then offers to cancel the
            // registration.
            Assert.Contains("Отмена регистрации", app.Send("tap ОК"));
            Assert.Contains("Зарегистрирован", app.Send("back"));

            // Connecting again ends the old registration and the administrator's session; the
            // terminal is then registered anew.
            app.Run("tap Сервер организации", $"type Ключ организации {App.Key}", "type Логин администратора admin", "type Пароль администратора admin");
            Assert.Contains($"отмена регистрации ТСД {id}: HT380K, admin", app.Posts("tsd"));
            // Every administrator login is matched by a logout, so no session is left open after
            // reconnecting.
            Assert.Equal(app.Posts("login").Length, app.Posts("logout").Length);
            Assert.Contains("ТСД не зарегистрирован", app.Send("back"));
            Assert.Contains("ТСД зарегистрирован!", app.Run("type Логин администратора admin", "type Пароль администратора admin"));
            // The new registration has a new id, which is read again for the cancel check below.
            id = BraroZo.UserSettings.UserSettings.GetDevID();
            app.Run("tap ОК", "back");

            // On the registration page of a registered terminal, the administrator credentials
            // cancel the registration.
            app.Run("tap Регистрация ТСД", "type Логин администратора admin", "type Пароль администратора admin");
            Assert.Contains("ТСД не зарегистрирован!", app.Screen);
            Assert.Contains($"отмена регистрации ТСД {id}: HT380K, admin", app.Posts("tsd"));
            // A cancelled registration leaves an empty stored id.
            Assert.Equal("", BraroZo.UserSettings.UserSettings.GetDevID());
        }

        [Fact]
        public void J09_FourOptionsKeptAcrossRestart()
        {
            string data;
            using (var first = new App())
            {
                // Each tap flips one option. The checks below expect WiFi, keyboard and camera
                // scanning on and auto focus off after the flips.
                first.Run("tap Настройки", "tap WiFi", "tap Автоматическая фокусировка", "tap Виртуальная клавиатура", "tap Сканирование камерой");
                data = first.Data;
            }
            using var app = new App(data: data);
            var lines = app.Send("tap Настройки").Split('\n').Select(l => l.Trim()).ToList();
            // Box finds the row "name [tap]" and takes the line two below it as its check box. For
            // example, "WiFi [tap]" at index 10 gives the box at index 12.
            string Box(string row) => lines[lines.IndexOf(row + " [tap]") + 2];
            Assert.Equal("[x]", Box("WiFi"));
            Assert.Equal("[ ]", Box("Автоматическая фокусировка"));
            Assert.Equal("[x]", Box("Виртуальная клавиатура"));
            Assert.Equal("[x]", Box("Сканирование камерой"));
        }

        [Fact]
        public void J10_LogShowsReportedErrors()
        {
            using var app = new App();
            Directory.CreateDirectory(Export(app));
            // The log is written before the app opens it, one "date time text" entry per line.
            File.WriteAllLines(Path.Combine(Export(app), "SmErrorLog.log"), new[] { "01.12.2026 10:00:00 Ошибка один", "01.12.2026 10:05:00 Ошибка два" });
            var screen = app.Run("tap Настройки", "tap Журнал");
            Assert.Contains("Ошибка один", screen);
            Assert.Contains("Ошибка два", screen);
        }

        [Fact]
        public void J11_DatabaseCopiedToExportFolder()
        {
            using var app = new App();
            app.Start();
            var screen = app.Run("menu", "tap Настройки", "tap Скопировать базу данных");
            Assert.Contains("успешно скопирована", screen);
            // The copy must match the live database byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(app.Data, "files", "sm3.db3")), File.ReadAllBytes(Path.Combine(Export(app), "sm3.db3")));
        }

        [Fact]
        public void J12_DeviceInfoFromTheTerminal()
        {
            using var app = new App();
            var screen = app.Run("tap Настройки", "tap Информация об устройстве");
            Assert.Contains("Модель:  HT380K", screen);
            Assert.Contains("Ид. №:  a1b2c3d4e5f60718", screen);
            Assert.Contains("MAC адрес:  02:00:00:3a:5c:7e", screen);
            Assert.Contains("Версия Андроид:  11", screen);
        }

        [Fact]
        public void J45_ReferenceDataStoredAndUnknownTerminalLosesRegistration()
        {
            using var app = new App();
            app.ConnectServer();
            // An id the server does not know is stored before login. After login, settings shows
            // the terminal as unregistered, so the app dropped the id.
            BraroZo.UserSettings.UserSettings.SetDevID("9999"); // registered at another server
            app.Login(store: 1); // task types come with the first task list
            var seed = app.Server.State.Seed;
            // Each seed list must fill its table row for row, the bar-code definitions going into
            // bcprefs.
            Assert.Equal(seed.tasktypes.Count, app.Count("SELECT COUNT(*) FROM tasktypes"));
            Assert.Equal(seed.taskparts.Count, app.Count("SELECT COUNT(*) FROM taskparts"));
            Assert.Equal(seed.bardef.Count, app.Count("SELECT COUNT(*) FROM bcprefs"));
            Assert.Equal(seed.stores.Count, app.Count("SELECT COUNT(*) FROM stores"));
            // A label with price card design 0 must leave a file named PriceCard_<type>.txt.
            var label = seed.labels.First(l => l.pricecard_design == 0);
            Assert.True(File.Exists(Path.Combine(app.Data, "files", "PriceCards", $"PriceCard_{label.pricecard_type}.txt")));
            Assert.Contains("Не зарегистрирован", app.Run("menu", "tap Настройки"));
        }

        /// <summary>The newest by version numbers (not text, not list order) of the installers
        /// named as the app's; none when none is newer than the app (3.0.0).</summary>
        [Theory]
        [InlineData("DraneRex_3_3.9.0.apk DraneRex_3_3.10.0.apk DraneRex_3_9.9.apkx DraneRex_3_3.2.0.apk", "DraneRex_3_3.10.0.apk")]
        [InlineData("DraneRex_3_2.9.4.apk DraneRex_3_3.0.0.apk", null)]
        public void J46_NewestInstallerNewerThanAppOffered(string files, string offered)
        {
            using var app = new App();
            // The seed's installer list is replaced before connecting. In the first row, 3.10.0
            // wins over 3.9.0 by numbers, although "3.9" sorts after "3.1" as text, and the .apkx
            // name is not an installer. In the second row, 3.0.0 only equals the app, so nothing
            // is offered.
            app.Server.State.Seed.apk = files.Split(' ').ToList();
            app.ConnectServer();
            var screen = app.Run("type Пользователь ivanov", "type Пароль 1111");
            // With nothing offered, login goes straight on to the store prompt.
            if (offered == null)
                Assert.Contains("Место хранения не задано!", screen);
            else
                Assert.Contains($"Доступна новая версия программы:{System.Environment.NewLine}{app.Server.Url}/files/apk/{offered}", screen);
        }

        [Fact]
        public void J47_ExpiredAccessTokenRefreshedAndRequestRepeated()
        {
            // The access token lives 1 s, and the 1100 ms sleep below lets it expire before the
            // next request.
            using var app = new App(accessTokenSeconds: 1);
            app.Start(store: 1);
            System.Threading.Thread.Sleep(1100);
            // Refresh.png reloads the task list, which must come back through a refreshed token
            // without any error.
            var screen = app.Send("tap Refresh.png");
            Assert.Contains("Пересчёт молочного отдела", screen);
            Assert.DoesNotContain("Ошибка", screen);
        }

        [Fact]
        public void J48_ErrorShownAndWrittenToLog()
        {
            using var app = new App();
            app.Start(store: 1);
            // With the server stopped, the refresh fails, and the error is both shown in a dialog
            // and appended to the log in the export folder.
            app.Server.Stop();
            var screen = app.Send("tap Refresh.png");
            Assert.Contains("== dialog ==", screen);
            Assert.Contains("Ошибка обращения к серверу. Запрос \"Чтение списка заданий\"", screen);
            Assert.Contains("Ошибка обращения к серверу. Запрос \"Чтение списка заданий\"", File.ReadAllText(Path.Combine(Export(app), "SmErrorLog.log")));
        }
    }
}
