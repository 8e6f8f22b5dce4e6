using System;
using System.IO;
using BraroZo.Server;
using StandIn;
using Xunit;

// The app is one per process (one main loop, one Xamarin.Forms application): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraroZo.Tests
{
    /// <summary>
    /// The server stand-in and the app started in this process with fresh data and output folders;
    /// commands go through the text screen as a user types them.
    /// </summary>
    public sealed class App : IDisposable
    {
        public const string Key = "SV-2024";

        public ServerHost Server { get; }
        public string Data { get; }
        public string Out { get; }
        public string Screen { get; private set; }

        public App(int accessTokenSeconds = 3600, string data = null)
        {
            var root = Path.Combine(Path.GetTempPath(), "brarozo-tests", Guid.NewGuid().ToString("N"));
            Data = data ?? Path.Combine(root, "data");
            Out = Path.Combine(root, "out");
            Environment.SetEnvironmentVariable("BRAROZO_DATA", Data);
            Environment.SetEnvironmentVariable("BRAROZO_OUT", Out);
            Server = ServerHost.Start("http://127.0.0.1:0", null, accessTokenSeconds, 0);
            Terminal.Start(typeof(BraroZo.MainActivity).Assembly);
            Screen = Terminal.Screen;
        }

        /// <summary>Runs one command and returns the screen after it.</summary>
        public string Send(string command)
        {
            Screen = Terminal.Send(command);
            return Screen;
        }

        /// <summary>Runs the commands in turn; returns the last screen.</summary>
        public string Run(params string[] commands)
        {
            foreach (var c in commands)
                Send(c);
            return Screen;
        }

        /// <summary>From the login page: the organisation server connected by the administrator.</summary>
        public string ConnectServer()
        {
            return Run("tap Сервер организации",
                $"type URL сервера {Server.Url}",
                $"type Ключ организации {Key}",
                "type Логин администратора admin",
                "type Пароль администратора admin",
                "tap Подключиться",
                "back");
        }

        /// <summary>From the login page: the user logged in (the update notice closed; with no store
        /// chosen yet, the menu it opens closed too).</summary>
        public string Login(string user = "ivanov", string password = "1111")
        {
            Run($"type Пользователь {user}", $"type Пароль {password}");
            if (Screen.Contains("Доступна новая версия"))
                Send("tap ОК");
            if (Screen.Contains("Место хранения не задано!"))
                Send("back");
            return Screen;
        }

        /// <summary>Connected and logged in, the first store chosen: the task list.</summary>
        public string Start(string user = "ivanov", string password = "1111")
        {
            ConnectServer();
            Login(user, password);
            return Screen;
        }

        public void Dispose()
        {
            Terminal.Stop();
            Server.Stop();
        }
    }
}
