using System;
using System.IO;
using System.Linq;
using BraroZo.Server;
using Microsoft.Data.Sqlite;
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

        /// <summary>From the login page: the organisation server connected by the administrator
        /// (typing the password connects).</summary>
        public string ConnectServer()
        {
            return Run("tap Сервер организации",
                $"type URL сервера {Server.Url}",
                $"type Ключ организации {Key}",
                "type Логин администратора admin",
                "type Пароль администратора admin",
                "back");
        }

        /// <summary>From the login page: the user logged in (the update notice closed; with no store
        /// kept, store N chosen in the menu that opens, or the menu closed).</summary>
        public string Login(string user = "ivanov", string password = "1111", int store = 0)
        {
            Run($"type Пользователь {user}", $"type Пароль {password}");
            if (Screen.Contains("Доступна новая версия"))
                Send("tap ОК");
            if (Screen.Contains("Место хранения не задано!"))
                Run(store > 0 ? new[] { "tap Место хранения не задано!", $"item {store}", "back" } : new[] { "back" });
            return Screen;
        }

        /// <summary>Connected and logged in, store N chosen (none with 0): the task list.</summary>
        public string Start(string user = "ivanov", string password = "1111", int store = 0)
        {
            ConnectServer();
            return Login(user, password, store);
        }

        /// <summary>The task opened from the list and taken to work: the processing page.</summary>
        public string Take(string comment) => Run($"tap {comment}", "tap Взять в работу");

        /// <summary>The app closed and started again on the same data and server: the login page.</summary>
        public string Restart()
        {
            Terminal.Start(typeof(BraroZo.MainActivity).Assembly);
            return Screen = Terminal.Screen;
        }

        /// <summary>What the server stand-in printed of the posts of one kind.</summary>
        public string[] Posts(string kind) => Server.State.Posts.Where(p => p.Kind == kind).Select(p => p.Line).ToArray();

        /// <summary>A number read from the app's database.</summary>
        public long Count(string sql)
        {
            using var conn = new SqliteConnection($"Data Source={Path.Combine(Data, "files", "sm3.db3")};Pooling=False");
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            return (long)cmd.ExecuteScalar();
        }

        public void Dispose()
        {
            Terminal.Stop();
            Server.Stop();
        }
    }
}
