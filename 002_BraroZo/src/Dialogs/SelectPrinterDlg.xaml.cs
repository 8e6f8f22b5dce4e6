/*
 * Edits the price-label printer settings: connection type, Bluetooth device or Wi-Fi address and
 * port, coding, price card type and automatic printing. The constructor loads every stored value
 * into read-only fields, and each field's picker dialog writes its choice to UserSettings as soon
 * as it returns a non-null value. The address and port are free text and are written only by
 * SaveAddress, which runs before a test print and when the page is left. Leaving always reports
 * true to the owner's handler, and the page never closes itself.
 */
using System;
using BraroZo.Controls;
using BraroZo.Core;
using BraroZo.Objects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Settings = BraroZo.UserSettings.UserSettings;

namespace BraroZo.Dialogs
{
    /// <summary>
    /// Настройка принтера ценников: подключение (BlueTooth или Wi-Fi), кодировка, тип ценника,
    /// тестовая печать. Выбранное сохраняется сразу, адрес и порт - при выходе и перед печатью.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPrinterDlg : ContentPage
    {
        /// <summary>
        /// Called with true on every exit; the owner uses it to close the page.
        /// </summary>
        readonly EventHandler<bool> _onSelectHandler;

        BaseControl BaseControl { get { return MainActivity.BaseControl; } }

        public MainModel MainModel { get; private set; }

        public SelectPrinterDlg(MainModel model, EventHandler<bool> onSelectHandler)
        {
            MainModel = model;
            _onSelectHandler = onSelectHandler;
            InitializeComponent();

            TopStack.BackgroundColor = BaseControl.HeadProcColor;
            btBack.BackgroundColor = Color.Transparent;
            btBack.ImageSource = BaseControl.BorderWidth == 1 ? "BackWS.png" : "BackW.png";
            // значения выбираются из списков
            eConn.IsReadOnly = true;
            eBlueTooth.IsReadOnly = true;
            eCoding.IsReadOnly = true;
            ePriceCard.IsReadOnly = true;

            // SetConn also decides which of the Bluetooth field and the Wi-Fi layout is visible.
            SetConn(Settings.GetPrinterConn());
            eBlueTooth.Text = Settings.GetPrinterBT();
            eAddress.Text = Settings.GetPrinterAddress();
            // The stored port is an int and is shown as text; it is parsed back in SaveAddress.
            ePort.Text = Settings.GetPrinterPort().ToString();
            eCoding.Text = ServiceFunc.CodingToString(Settings.GetPrinterCoding());
            SetPriceCard(Settings.GetPriceCardType());
            IsPrintAuto.IsChecked = Settings.GetPrintAuto();
        }

        void SetConn(string conn)
        {
            // Null or empty shows the "not selected" text. Only the Bluetooth constant shows the
            // device field and only the Wi-Fi constant shows the address and port; any other value
            // hides both.
            eConn.Text = string.IsNullOrEmpty(conn) ? "Не выбрано" : conn;
            eBlueTooth.IsVisible = conn == PickerPrinterConnDlg.CONN_BT;
            WiFiLayout.IsVisible = conn == PickerPrinterConnDlg.CONN_WIFI;
        }

        void SetPriceCard(int type)
        {
            // A negative type means none is chosen; type 2, for example, is shown as "Ценник 2".
            ePriceCard.Text = type < 0 ? "Не выбран" : "Ценник " + type.ToString();
        }

        void OnConn(object sender, EventArgs e)
        {
            // A null value from the picker means nothing was chosen, so the stored connection and
            // the field stay unchanged. The same rule holds in the other pickers.
            new PickerPrinterConnDlg((sndr, val) =>
            {
                if (val != null)
                {
                    Settings.SetPrinterConn(val);
                    SetConn(val);
                }
            });
        }

        void OnBlueTooth(object sender, EventArgs e)
        {
            new PickerBTDeviceDlg((sndr, val) =>
            {
                if (val != null)
                {
                    Settings.SetPrinterBT(val);
                    eBlueTooth.Text = val;
                }
            });
        }

        void OnCoding(object sender, EventArgs e)
        {
            new PickerCodingDlg((sndr, val) =>
            {
                if (val != null)
                {
                    // The picker's Value is cast to CodingIndex for storage, while its Description
                    // is what the field shows.
                    Settings.SetPrinterCoding((CodingIndex)val.Value);
                    eCoding.Text = val.Description;
                }
            });
        }

        void OnPriceCard(object sender, EventArgs e)
        {
            // With no price cards loaded, the picker receives an empty array rather than null.
            new PickerPriceCardDlg(MainModel.PiceCards ?? new Https.DataPiceCard[0], (sndr, val) =>
            {
                if (val != null)
                {
                    Settings.SetPriceCardType(val.pricecard_type);
                    SetPriceCard(val.pricecard_type);
                }
            });
        }

        void OnPrintAuto(object sender, EventArgs e)
        {
            // Saved on every change of the checkbox; there is no separate confirm step.
            Settings.SetPrintAuto(IsPrintAuto.IsChecked);
        }

        void OnAddressComplet(object sender, EventArgs e)
        {
            // Finishing the address entry moves focus to the port field.
            ePort.Focus();
        }

        void OnTestPrint(object sender, EventArgs e)
        {
            // Writes the address and port first, so the stored settings match what is on screen
            // when the test print runs.
            SaveAddress();
            MainModel.TestPrint();
        }

        /// <summary>
        /// Адрес и порт Wi-Fi принтера (порт - если это число)
        /// </summary>
        void SaveAddress()
        {
            // The address is saved trimmed, even when it is empty.
            Settings.SetPrinterAddress(eAddress.Text.AvoidNull().Trim());
            // The port is saved only when it parses: " 9100 " stores 9100, while "91a" keeps the
            // previously stored port even though the field still shows the bad text.
            if (int.TryParse(ePort.Text.AvoidNull().Trim(), out int port))
            {
                Settings.SetPrinterPort(port);
            }
        }

        void OnBack(object sender, EventArgs e)
        {
            // Typed address and port are persisted before the owner is told to close the page.
            SaveAddress();
            _onSelectHandler(this, true);
        }

        /// <summary>
        /// Окно закрывает владелец через обработчик
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the default back navigation; closing is done by the owner
            // through the handler.
            OnBack(this, EventArgs.Empty);
            return true;
        }
    }
}
