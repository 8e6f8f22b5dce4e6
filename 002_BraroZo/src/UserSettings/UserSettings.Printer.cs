using BraroZo.Objects;

namespace BraroZo.UserSettings
{
    /// <summary>
    /// Настройки принтера ценников (SelectPrinterDlg)
    /// </summary>
    public static partial class UserSettings
    {
        /// <summary>
        /// Подключение: PickerPrinterConnDlg.CONN_WIFI, CONN_BT; пусто - не выбрано
        /// </summary>
        public static string GetPrinterConn() => Read("PrinterConn", string.Empty);
        public static void SetPrinterConn(string value) => Write("PrinterConn", value);

        /// <summary>
        /// Имя сопряжённого BlueTooth принтера
        /// </summary>
        public static string GetPrinterBT() => Read("PrinterBT", string.Empty);
        public static void SetPrinterBT(string value) => Write("PrinterBT", value);

        /// <summary>
        /// Адрес и порт Wi-Fi принтера
        /// </summary>
        public static string GetPrinterAddress() => Read("PrinterAddress", string.Empty);
        public static void SetPrinterAddress(string value) => Write("PrinterAddress", value);

        public static int GetPrinterPort() => Read("PrinterPort", 9100);
        public static void SetPrinterPort(int value) => Write("PrinterPort", value);

        public static CodingIndex GetPrinterCoding() => Read("PrinterCoding", CodingIndex.Win);
        public static void SetPrinterCoding(CodingIndex value) => Write("PrinterCoding", value);

        /// <summary>
        /// Тип ценника (pricecard_type); -1 - не выбран
        /// </summary>
        public static int GetPriceCardType() => Read("PriceCardType", -1);
        public static void SetPriceCardType(int value) => Write("PriceCardType", value);

        /// <summary>
        /// Печать ценника при добавлении товара в журнал
        /// </summary>
        public static bool GetPrintAuto() => Read("PrintAuto", false);
        public static void SetPrintAuto(bool value) => Write("PrintAuto", value);
    }
}
