/*
 * Checks rules behind the connect, mode, login and cancel flows through the App harness: a user
 * with role "10" is refused the server connection and logged out, mode switches change the stored
 * store and the registration page, a missing WiFi device prompts before logging in over mobile
 * internet, and a request left unanswered can be aborted from its progress window. Each test
 * builds its own App, which sets process-wide environment variables and starts the single
 * terminal. Two tests also change process state, a devices-file variable and a local listener, and
 * undo it in finally blocks.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using BraroZo.Server;
using StandIn;
using Xunit;

namespace BraroZo.Tests
{
    /// <summary>Issue 6 (and the rule tests of issue 3): the rules the start, login and
    /// settings jobs rest on, through the text screen.</summary>
    public class Issue6RuleTests
    {
        /// <summary>Role "10" holds a "1" but is not the administrator's.</summary>
        [Fact]
        public void OnlyAdministratorConnectsServer_OthersLoggedOut()
        {
            using var app = new App();
            app.Server.State.Seed.users.Add(new User { login = "sidorov", password = "3333", staff_id = "103", roles = new[] { "10" } });
            // There is no closing "back", unlike ConnectServer: typing the administrator password
            // itself connects, so this screen already holds the refusal.
            var screen = app.Run("tap Сервер организации", $"type URL сервера {app.Server.Url}", $"type Ключ организации {App.Key}",
                "type Логин администратора sidorov", "type Пароль администратора 3333");
            Assert.Contains("Подключение может выполнить только администратор!", screen);
            Assert.Contains("выход sidorov", app.Posts("logout"));
            Assert.Contains("Не выбраны", app.Send("back"));
        }

        [Fact]
        public void ModeSwitch_OnlyPromoClearsStore_RegistrationOnlyInMainMode()
        {
            using var app = new App();
            // Store 1 is chosen at login, so the stored store id starts as "1". Promo mode comes
            // last in the loop because after it the id is empty.
            app.Start(store: 1);
            app.Run("menu", "tap Настройки");
            foreach (var (mode, storeId, canRegister) in new[] { ("Тестовый контур", "1", false), ("Рабочий контур", "1", true), ("Промо контур", "", false) })
            {
                Assert.Contains(mode, app.Run("tap Режим работы", $"tap {mode}", "tap Выбрать"));
                // The store id is read straight from the stored settings, not from the screen.
                Assert.Equal(storeId, BraroZo.UserSettings.UserSettings.GetStoreID());
                // Back is sent only when the registration page opened, so the next pass starts
                // again from the settings page.
                Assert.Equal(canRegister, app.Send("tap Регистрация ТСД").Contains("ТСД не зарегистрирован"));
                if (canRegister)
                    app.Send("back");
            }
        }

        [Fact]
        public void NoWiFi_AskedOnce_YesLogsInOverMobileInternet()
        {
            var devices = JsonNode.Parse(File.ReadAllText(Devices.Find()));
            devices.AsObject().Remove("wifi");
            var path = Path.Combine(Path.GetTempPath(), $"devices-{Guid.NewGuid():N}.json");
            File.WriteAllText(path, devices.ToJsonString());
            Environment.SetEnvironmentVariable("BRAROZO_DEVICES", path);
            try
            {
                using var app = new App();
                app.ConnectServer();
                // In J09 the WiFi box is unset until tapped, so this tap turns the WiFi check on
                // and login then asks about mobile internet.
                app.Run("tap Настройки", "tap WiFi", "back");
                var screen = app.Run("type Пользователь ivanov", "type Пароль 1111");
                Assert.Contains("Отсутствует WiFi соединение. Продолжить работу с использованием мобильного интернета?", screen);
                // "Нет" returns to the login dialog without logging in. Войти asks again, and "Да"
                // continues the login.
                Assert.Contains("Вход в систему", app.Send("tap Нет"));
                app.Send("tap Войти");
                Assert.Contains("Место хранения не задано!", app.Run("tap Да", "tap ОК"));
            }
            finally
            {
                // The variable is process-wide, so it is cleared even when an assertion fails,
                // before a later test builds its App.
                Environment.SetEnvironmentVariable("BRAROZO_DEVICES", null);
                File.Delete(path);
            }
        }

        [Fact]
        public void AbortInProgressWindow_StopsRequestAndReportsCancel()
        {
            // Port 0 lets the system pick a free port, which is then read back from LocalEndpoint
            // for the URL.
            var silent = new TcpListener(IPAddress.Loopback, 0); // accepts connections, never answers
            silent.Start();
            try
            {
                using var app = new App();
                app.Run("tap Сервер организации", $"type URL сервера http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}",
                    $"type Ключ организации {App.Key}", "type Логин администратора admin");
                // Send blocks until the connect request ends, so it runs on another task while
                // this thread watches Terminal.Screen for the progress window.
                var connecting = Task.Run(() => app.Send("type Пароль администратора admin"));
                var wait = System.Diagnostics.Stopwatch.StartNew();
                // The screen is polled every 20 ms for up to 10 s. If "Прервать" never appears,
                // the tap below fails its assertion.
                while (!Terminal.Screen.Contains("Прервать") && wait.ElapsedMilliseconds < 10000)
                    System.Threading.Thread.Sleep(20);
                Assert.Contains("Вы действительно хотите прервать выполнение задачи?", app.Send("tap Прервать"));
                var screen = app.Send("tap Да");
                // The background Send must return within 10 s of cancelling, which shows the
                // request was stopped rather than left waiting on the silent listener.
                Assert.True(connecting.Wait(10000));
                Assert.Contains("Ошибка подключения.", screen);
                Assert.Contains("ОТМЕНА", screen);
            }
            finally
            {
                // The listener is stopped in finally, so its port is released even when an
                // assertion fails.
                silent.Stop();
            }
        }
    }
}
