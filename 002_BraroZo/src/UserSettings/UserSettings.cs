/*
 * Keeps user settings as one JSON object in settings.json under the personal data folder. Every
 * getter and setter, in this part and the others, goes through Read and Write. These share a
 * cached JObject under one lock, and Load fills the cache on first use or when the folder path
 * changes. A missing key or a JSON null gives the caller's default. Each Write rewrites the whole
 * file straight away.
 */
using System;
using System.IO;
using System.Linq;
using BraroZo.Objects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BraroZo.UserSettings
{
    /// <summary>
    /// Настройки пользователя. Хранятся между запусками в файле settings.json в папке данных
    /// приложения; другие части класса (partial) пользуются Read/Write.
    /// </summary>
    public static partial class UserSettings
    {
        private const string FileName = "settings.json";
        /// <summary>
        /// Guards _values and _loadedPath; Load is only called while this lock is held.
        /// </summary>
        private static readonly object _lock = new object();
        private static JObject _values;
        /// <summary>
        /// Path the cache was read from; Write saves back to this same path.
        /// </summary>
        private static string _loadedPath;

        private static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), FileName);

        #region Хранилище
        /// <summary>
        /// Значение по ключу; если его нет, defaultValue.
        /// </summary>
        private static T Read<T>(string key, T defaultValue)
        {
            lock (_lock)
            {
                Load();
                // The JObject indexer gives null for a key that was never written.
                var token = _values[key];
                if (token == null || token.Type == JTokenType.Null)
                    return defaultValue;
                // Converts the stored token back to T: a stored string array becomes string[] for
                // GetUsers, and an enum, stored by JToken.FromObject as its number, becomes
                // CodingIndex again. A value that cannot convert to T throws instead of giving the
                // default.
                return token.ToObject<T>();
            }
        }

        /// <summary>
        /// Запоминает значение и сразу сохраняет файл.
        /// </summary>
        private static void Write<T>(string key, T value)
        {
            lock (_lock)
            {
                Load();
                // Null is stored as an explicit JSON null, which Read then treats like a missing
                // key.
                _values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                // The whole object is saved, indented, on every call. If this write throws, the
                // cache has already changed, so later reads in this run still see the new value.
                File.WriteAllText(_loadedPath, _values.ToString(Formatting.Indented));
            }
        }

        // файл перечитывается, если сменилась папка данных (новый запуск приложения)
        private static void Load()
        {
            string path = FilePath;
            // The cache is reused while the data folder path is the one it was read from.
            if (_values != null && _loadedPath == path)
                return;
            // Invalid JSON makes Parse throw to the caller of Read or Write; _loadedPath stays
            // unchanged, so the next call tries to parse again.
            _values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
            _loadedPath = path;
        }
        #endregion

        #region Сервер организации и устройство
        public static string GetDevID() => Read("DevID", string.Empty);
        public static void SetDevID(string value) => Write("DevID", value);

        public static string GetHTTPServer() => Read("HTTPServer", string.Empty);
        public static void SetHTTPServer(string value) => Write("HTTPServer", value);

        public static string GetHTTPServerPromo() => Read("HTTPServerPromo", string.Empty);
        public static void SetHTTPServerPromo(string value) => Write("HTTPServerPromo", value);

        public static string GetKeyOrg() => Read("KeyOrg", string.Empty);
        public static void SetKeyOrg(string value) => Write("KeyOrg", value);

        public static string GetInfoOrg() => Read("InfoOrg", string.Empty);
        public static void SetInfoOrg(string value) => Write("InfoOrg", value);

        /// <summary>
        /// 0 - рабочий, 1 - промо, 2 - тестовый контур; -1 - не выбран.
        /// </summary>
        public static int GetModeWork() => Read("ModeWork", -1);
        public static void SetModeWork(int value) => Write("ModeWork", value);

        public static string GetStoreID() => Read("StoreID", string.Empty);
        public static void SetStoreID(string value) => Write("StoreID", value);

        /// <summary>
        /// Логины, с которыми входили на этом устройстве.
        /// </summary>
        public static string[] GetUsers() => Read("Users", new string[0]);

        /// <summary>
        /// Добавляет логин в список пользователей (PickerLoginDlg)
        /// </summary>
        public static void AddUser(string login)
        {
            var users = GetUsers();
            // The check is exact and case-sensitive; a login already in the list leaves the file
            // untouched.
            if (!users.Contains(login))
            {
                Write("Users", users.Append(login).ToArray());
            }
        }
        #endregion

        #region Задания
        /// <summary>
        /// With nothing stored, both filter fields are NotSet. Count is marked JsonIgnore, so only
        /// DateType and TaskType are saved and read back.
        /// </summary>
        public static TaskFilter GetTaskFilter() => Read("TaskFilter", new TaskFilter());
        public static void SetTaskFilter(TaskFilter value) => Write("TaskFilter", value);

        public static string GetTaskSort() => Read("TaskSort", string.Empty);
        public static void SetTaskSort(string value) => Write("TaskSort", value);

        /// <summary>
        /// Панель журнала/спецификации: 0 - обычная, 1 - свёрнута, 2 - скрыта.
        /// </summary>
        public static int GetCardShowMode() => Read("CardShowMode", 0);
        public static void SetCardShowMode(int value) => Write("CardShowMode", value);
        #endregion

        #region Оборудование
        public static string GetPriceType() => Read("PriceType", string.Empty);
        public static void SetPriceType(string value) => Write("PriceType", value);

        /// <summary>
        /// Wi-Fi сеть и пароль, переданные ценнику TFT.
        /// </summary>
        public static string GetBLEWIFI(out string password)
        {
            // Network name and password are kept under two separate keys and read separately.
            password = Read("BLEWIFIPassword", string.Empty);
            return Read("BLEWIFI", string.Empty);
        }

        public static void SetBLEWIFI(string wifi, string password)
        {
            // Two separate writes, each of which saves the whole file.
            Write("BLEWIFI", wifi);
            Write("BLEWIFIPassword", password);
        }

        /// <summary>
        /// The caller chooses the value returned when nothing is stored.
        /// </summary>
        public static int GetScannerType(int defaultType) => Read("ScannerType", defaultType);
        #endregion

        #region Параметры устройства
        public static bool GetTestWIFI() => Read("TestWIFI", false);
        public static void SetTestWIFI(bool value) => Write("TestWIFI", value);

        /// <summary>
        /// Unlike the other flags here, this one defaults to true.
        /// </summary>
        public static bool GetIsHardwareKeys() => Read("IsHardwareKeys", true);
        public static void SetIsHardwareKeys(bool value) => Write("IsHardwareKeys", value);

        public static bool GetIsScanCamera() => Read("IsScanCamera", false);
        public static void SetIsScanCamera(bool value) => Write("IsScanCamera", value);

        public static bool GetVirtKeyboard() => Read("VirtKeyboard", false);
        public static void SetVirtKeyboard(bool value) => Write("VirtKeyboard", value);
        #endregion
    }
}
