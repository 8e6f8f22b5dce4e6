using System;
using System.Collections.Generic;
using System.Linq;
using BraroZo.Dialogs;
using BraroZo.Https;
using BraroZo.Scanner;

namespace BraroZo
{
    /// <summary>
    /// Основная модель: текущее задание, место хранения, переходы между страницами, разбор
    /// штрихкодов. Работа с БД, сервером и печатью - в других частях класса.
    /// </summary>
    public partial class MainModel
    {
        #region События
        /// <summary>Выбрано место хранения</summary>
        public event EventHandler<DataStore> OnSelectStore;
        /// <summary>Возврат из обработки задания (или переход к нему); список заданий читается при
        /// построении страницы, true - прочитать его ещё раз</summary>
        public event EventHandler<bool> OnReturnFromProc;
        /// <summary>Изменены настройки</summary>
        public event EventHandler<bool> OnRefreshSettings;
        /// <summary>Показать меню</summary>
        public event EventHandler<bool> OnViewShell;
        /// <summary>Напечатаны ценники строк журнала</summary>
        public event EventHandler OnPrintUnprinted;
        #endregion

        public MainModel(MainPage mainPage, EventHandler<DataStore> onSelectStore, EventHandler<bool> onReturnFromProc,
            EventHandler<bool> onRefreshSettings, EventHandler<bool> onViewShell, EventHandler onPrintUnprinted)
        {
            MainPage = mainPage;
            OnSelectStore += onSelectStore;
            OnReturnFromProc += onReturnFromProc;
            OnRefreshSettings += onRefreshSettings;
            OnViewShell += onViewShell;
            OnPrintUnprinted += onPrintUnprinted;
        }

        #region Состояние
        public MainPage MainPage { get; private set; }

        /// <summary>
        /// Задание в работе (null - список заданий)
        /// </summary>
        public DataTaskHeader CurTaskData { get; set; }

        public int TaskId
        {
            get { return CurTaskData?.task?.task_id ?? -1; }
        }

        /// <summary>
        /// Место хранения
        /// </summary>
        public DataStore Store { get; set; }

        /// <summary>
        /// Тип заданий списка (null - все типы)
        /// </summary>
        public DataTaskType TaskType { get; set; }

        /// <summary>
        /// Заголовок показанной страницы ("Task" или "Proc")
        /// </summary>
        public string CurrenPageTitle { get; set; }

        /// <summary>
        /// Тип задания допускает перевод в отложенные
        /// </summary>
        public bool IsAllowInterrupt
        {
            get { return CurTaskData?.tasktype?.is_allow_interrupt ?? false; }
        }

        /// <summary>
        /// Марки проверяются в заданиях со счётом товара: без марки строка не полная
        /// </summary>
        public bool IsCheckMark
        {
            get { return CurTaskData?.task?.IsCounting ?? false; }
        }
        #endregion

        #region Переходы
        /// <summary>
        /// Переход к заданию, взятому в работу (продолженному)
        /// </summary>
        public void SwitchToTask()
        {
            BD_GetTask(true);
            OnReturnFromProc?.Invoke(this, false);
        }

        /// <summary>
        /// Задание в отложенные и возврат к списку
        /// </summary>
        public void ToWaitTask()
        {
            BD_StTaskIsWaiting(TaskId, true);
            ReturnToTaskList();
        }

        /// <summary>
        /// Возврат к списку заданий (после отложения, отмены, передачи задания)
        /// </summary>
        public void ReturnToTaskList()
        {
            CurTaskData = null;
            OnReturnFromProc?.Invoke(this, false);
        }

        public void SelectStore(DataStore store)
        {
            Store = store;
            OnSelectStore?.Invoke(this, store);
        }

        public void RefreshSettings()
        {
            OnRefreshSettings?.Invoke(this, true);
        }

        public void CloseApp()
        {
            MessageBox.Show("Закрыть приложение?", "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, (sndr, ev) =>
            {
                if (ev != DialogResult.Yes)
                {
                    return;
                }
                if (Connection != null)
                {
                    Connection.LogOut();
                }
                MainActivity.Instance.CloseApplication();
            });
        }
        #endregion

        #region Сканер
        /// <summary>
        /// Встроенный сканер ТСД; null, если сканера нет
        /// </summary>
        public static IScanner GetScanner(EventHandler<string> scanEvent)
        {
            return IsScanner() ? new HardwareScanner(scanEvent) : null;
        }

        /// <summary>
        /// ТСД со встроенным сканером: Urovo DT40, HT380K, JB-HT380D
        /// </summary>
        public static bool IsScanner()
        {
            var device = MainActivity.Device;
            if (device == null)
            {
                return false;
            }
            return (device.Manufacturer == "Urovo" && device.DeviceName == "DT40")
                || device.DeviceName == "HT380K" || device.DeviceName == "JB-HT380D";
        }
        #endregion

        #region Штрихкоды
        /// <summary>
        /// Код маркировки товара (КИЗ): 01 + GTIN + 21 + серийный номер..., либо пачка табака
        /// (GTIN + серийный номер, 29 символов)
        /// </summary>
        public bool IsMark(string code)
        {
            if (string.IsNullOrEmpty(code) || IsAlco(code))
            {
                return false;
            }
            if (code.Length == BarcodeFormat.TobaccoItemLength && IsDigits(code, 0, 14))
            {
                return true;
            }
            return code.Length >= BarcodeFormat.ShelfLifeLength && IsGtinMark(code);
        }

        static bool IsGtinMark(string code)
        {
            return code.Length > 18 && code.StartsWith("01") && IsDigits(code, 2, 14) && code.Substring(16, 2) == "21";
        }

        /// <summary>
        /// Акцизная марка алкоголя (PDF417 - 68 символов, DataMatrix - 150)
        /// </summary>
        public bool IsAlco(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return false;
            }
            return code.Length == BarcodeFormat.EgaisPdf417Length || code.Length == BarcodeFormat.EgaisMarkLength;
        }

        /// <summary>
        /// Разбор штрихкода: код для поиска товара (штрихкод, артикул весового товара или
        /// штрихкод из кода маркировки), количество (вес) и признак весового штрихкода
        /// </summary>
        public void GetBarcodeData(string code, out string article, out decimal qty, out bool isWeight)
        {
            article = code ?? string.Empty;
            qty = 1;
            isWeight = false;
            if (string.IsNullOrEmpty(code))
            {
                return;
            }

            if (IsMark(code))
            {
                // GTIN без ведущего нуля - штрихкод EAN-13
                string gtin = IsGtinMark(code) ? code.Substring(2, 14) : code.Substring(0, 14);
                article = gtin.StartsWith("0") ? gtin.Substring(1) : gtin;
                return;
            }

            int len = code.Length;
            bool isShort = len == BarcodeFormat.WeightBarcodeLength || len == BarcodeFormat.EAN13Length;
            bool isLong = len == BarcodeFormat.Weight18Length || len == BarcodeFormat.Weight20Length;
            if ((!isShort && !isLong) || !IsDigits(code, 0, len) || WeightBCPrefs == null)
            {
                return;
            }

            foreach (var pref in WeightBCPrefs)
            {
                if (string.IsNullOrEmpty(pref.Prefix) || !code.StartsWith(pref.Prefix))
                {
                    continue;
                }
                string weight;
                if (isShort)
                {
                    // префикс + артикул + вес в граммах (+ контрольная цифра)
                    int weightLen = BarcodeFormat.WeightBarcodeLength - pref.Prefix.Length - pref.Len;
                    if (pref.Len <= 0 || weightLen <= 0)
                    {
                        continue;
                    }
                    article = code.Substring(pref.Prefix.Length, pref.Len);
                    weight = code.Substring(pref.Prefix.Length + pref.Len, weightLen);
                }
                else
                {
                    // ключ (префикс + артикул) + вес в граммах + остальное
                    article = code.Substring(pref.Prefix.Length, BarcodeFormat.Weight20KeyLength - pref.Prefix.Length);
                    weight = code.Substring(BarcodeFormat.Weight20KeyLength, BarcodeFormat.Weight20WeightLength);
                }
                qty = decimal.Parse(weight) / 1000;
                isWeight = true;
                return;
            }
        }

        static bool IsDigits(string code, int start, int len)
        {
            return code.Length >= start + len && code.Skip(start).Take(len).All(char.IsDigit);
        }
        #endregion

        /// <summary>
        /// Сортирует файлы установки по убыванию версии: "…_3.1.0.apk" - версия 3.1.0
        /// </summary>
        public class InstFileComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                return GetVersFile(y).CompareTo(GetVersFile(x));
            }

            public static Version GetVersFile(string path)
            {
                int start = path.LastIndexOf('_') + 1;
                int end = path.LastIndexOf(".apk");
                return end > start && Version.TryParse(path.Substring(start, end - start), out var vers) ? vers : new Version(0, 0);
            }
        }
    }
}
