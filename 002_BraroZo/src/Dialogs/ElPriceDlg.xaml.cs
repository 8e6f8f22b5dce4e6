/*
 * Runs a page for working with price tags of two kinds, ESL and TFT, and shows the layout for the
 * type saved in user settings. On creation it stops the process page's background scanner and
 * opens its own scanner wired to OnScan. A scan fills the EAN or serial field for ESL, or the
 * Bluetooth name for TFT, which is read from JSON. For TFT, a BLE device found by picker or by
 * name opens TFTPriceDlg modally, and _dlg keeps at most one such dialog open. Closing hands
 * scanning back to the process page, closes this page's scanner and reports false through the
 * handler given to the constructor.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Android.OS;
using BraroZo.Controls;
using System.Threading;
using Newtonsoft.Json;
using BraroZo.Objects;
using BraroZo.Core;
using Plugin.BLE.Abstractions.Contracts;
using BraroZo.UserSettings;
using BraroZo.Scanner;
namespace BraroZo.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElPriceDlg : ContentPage
    {
        /* Контейнер данных */
        private MainModel _model;
        /* Закрытие окна */
        private EventHandler<bool> _onEquipmentHandler;
        /// <summary>
        /// The scanner obtained in FillData raises this event. OnScan is subscribed before the
        /// scanner is requested and unsubscribed in CloseScanner.
        /// </summary>
        public event EventHandler<string> Scan;
        private Scanner.IScanner _scanner;

        /// <summary>
        /// Null when no TFT dialog is shown. ShowTFTDlg checks it, so repeated connects do not push
        /// a second modal page.
        /// </summary>
        private TFTPriceDlg _dlg;

        /// <summary>
        /// Built from text size index 3 and MinSizeEdit. For example, text size 30 and MinSizeEdit
        /// 90 give left 15, top 10, right 30 and bottom 10.
        /// </summary>
        public Thickness LeftMargin2 { get { return new Thickness(BaseControl.GetTextSizeByIndex(3) / 2d, BaseControl.MinSizeEdit / 9d, BaseControl.MinSizeEdit / 3d, BaseControl.MinSizeEdit / 9d); } }
        private BaseControl BaseControl { get { return (MainActivity.BaseControl); } }
        public MainModel MainModel { get { return _model; } }
        /* Создание диалога */
        public ElPriceDlg(MainModel model, EventHandler<bool> onEquipmentHandler)
        {
            _model = model;
            /* Закрытие окна */
            _onEquipmentHandler = onEquipmentHandler;
            // InitializeComponent creates the named controls, so it must run before TopStack,
            // btBack or anything in FillData is touched.
            InitializeComponent();
            TopStack.BackgroundColor = Controls.BaseControl.HeadProcColor;
            /* Кнопка закрыть*/
            btBack.BackgroundColor = Color.Transparent;
            
            FillData();
            SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // Layout can fire SizeChanged before the page is measured. Widths are only set once a
            // positive height is known.
            if (Height > 0)
            {
                /* Установка размера кнопок */
                btSetupESL.WidthRequest = eEANBC.Width;
                btSendESL.WidthRequest = eEANBC.Width / 2;

                // This overrides the btSetupESL width set above, so the eEANBC-based value never
                // takes effect. Both buttons end up at two thirds of the page width.
                btSetupESL.WidthRequest = Width * 2 / 3;
                btConnectTFT.WidthRequest = Width * 2 / 3;
            }
        }

        private void FillData()
        {
            // All margins scale from len. For example, TextHeight 30 gives len 20: sides 10, top
            // about 13.3, and bottom 20 or 10.
            double len = BaseControl.TextHeight * 2 / 3;
            ePrice.Margin = new Thickness(len / 2, (len * 2) / 3, len / 2, len );
            ePrice.IsReadOnly = true;
            eSerialBC.Margin = new Thickness(len / 2, (len * 2) / 3, len / 2, len / 2);
            eEANBC.Margin = new Thickness(len / 2, (len * 2) / 3, len / 2, len / 2);

            eBlueTooth.Margin = new Thickness(len / 2, (len * 2) / 3, len / 2, len);
            eBlueTooth.IsReadOnly = true;

            btScan.BackgroundColor = Color.Transparent;
            /* Закрытие фонового сканера */
            if (MainModel.MainPage.ProcessPage != null)
            {
                MainModel.MainPage.ProcessPage.CloseScaner();
            }

            Scan += OnScan;
            // GetScanner may yield null, so every later use of _scanner is guarded.
            _scanner = MainModel.GetScanner(Scan);
            if (_scanner != null)
            {
                _scanner.Open();
            }
            // The on-screen scan button feeds the same handler as the hardware scanner.
            btScan.SetScanEvent(OnScan);
            btScan.Margin = new Thickness(0, len / 4, len / 2, len / 2);

            string priceType = UserSettings.UserSettings.GetPriceType();
            if (String.IsNullOrEmpty(priceType))
            {
                // Falls back to ESL when nothing is stored. The fallback is not saved until the
                // user picks a type in OnPrice.
                priceType = "ESL";
            }
            ePrice.Text = priceType;
            FillDataByPriceType(priceType);
        }
        public void OnScan(object sender, string e)
        {
            // Scanning is switched off while a code is handled and switched back on at the end.
            // The sleep blocks the calling thread for half a second before the code is read.
            if (_scanner != null)
            {
                _scanner.Activate(false);
            }
            Thread.Sleep(500);
            e = e.Trim();
            // ePrice.Text doubles as the current price type. A value other than ESL or TFT makes
            // the scan do nothing.
            if (ePrice.Text == "ESL")
            {
                /* Ценник ESL */
                if (BarcodeRecognizer.IsEAN13(e) || BarcodeRecognizer.IsEAN8(e))
                {
                    eEANBC.Text = e;
                }
                else
                {
                    eSerialBC.Text = e;
                }
            }
            else if (ePrice.Text == "TFT")
            {
                /* Ценник TFT */
                try
                {
                    // A TFT tag barcode is expected to hold JSON whose name field is the Bluetooth
                    // device name.
                    TFTPriceJsonBT data = (TFTPriceJsonBT)JsonConvert.DeserializeObject(e, typeof(TFTPriceJsonBT));
                    // JSON that is valid but lacks a name, for example {} or null, ends here
                    // rather than in the catch.
                    if (data == null || String.IsNullOrEmpty(data.name))
                    {
                        MessageBox.Show(String.Format("Штрихкод \"{0}\" не содержит BlueTooth адрес!", e), "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        /* Устройство задано (address) */
                        eBlueTooth.Text = data.name;

                    }
                }
                catch (JsonException)
                {
                    // Text that is not JSON of this shape, such as plain digits, throws a
                    // JsonException and gets the same message as a missing name.
                    MessageBox.Show(String.Format("Штрихкод \"{0}\" не содержит BlueTooth адрес!", e), "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            if (_scanner != null)
            {
                _scanner.Activate(true);
            }
        }
        private void CloseScanner()
        {
            if (_scanner != null)
            {
                _scanner.Close();
                // Clearing _scanner makes a second CloseScanner call do nothing.
                Scan -= OnScan;
                _scanner = null;
            }
        }
        private void FillDataByPriceType(string priceType)
        {
            // Exactly one layout is visible for ESL or TFT, and neither is visible for any other
            // value.
            ESLLayout.IsVisible = (priceType == "ESL");
            TFTLayout.IsVisible = (priceType == "TFT");
        }
        #region EnProgEvent
        private void OnPrice(object sender, EventArgs e)
        {
            /* Выбор типа ценников */
            new Dialogs.PickerPriiceTypesDlg((object sndr, string val) =>
            {
                // A null value means the picker was left without a choice, so the field, the saved
                // setting and the layout stay unchanged.
                if (val != null)
                {
                    ePrice.Text = val;
                    UserSettings.UserSettings.SetPriceType(val);
                    FillDataByPriceType(val);
                }
            });
        }

        #endregion

        #region HeadButton Event
        /* Обработка нажатия аппаратной кнопки "Назад" */
        protected override bool OnBackButtonPressed()
        {
            OnClose();
            // Returning true suppresses the default back navigation. Closing is left to the owner
            // through the handler.
            return true;
        }
        /* Обработка нажатия кнопки <- Назад */
        void OnBack(object sender, EventArgs e)
        {
            OnClose();
        }
        #endregion
        #region Method
        /* Закрытие окна диалога */
        private void OnClose()
        {
            if (MainModel.MainPage.ProcessPage != null)
            {
                // The process page's scanner is reinitialised before this page's scanner is
                // closed.
                MainModel.MainPage.ProcessPage.InitScanner();
            }
            CloseScanner();
            // The owner receives false and decides how to remove this page.
            _onEquipmentHandler(null, false);
        }
        #endregion
        #region ESL Area
        private void OnSerialChange(object sender, EventArgs e)
        {

        }

        private void OnSerialPressed(object sender, EventArgs e)
        {
        }

        private void OnSerial(object sender, EventArgs e)
        {
        }

        private void OnEANChange(object sender, EventArgs e)
        {
        }

        private void OnEANPressed(object sender, EventArgs e)
        {
        }

        private void OnEAN(object sender, EventArgs e)
        {
        }
        /* Отправка данных ценника */
        void OnSendESL(object sender, EventArgs e)
        {
        }

        /* Настройка ценника ESL */
        void OnSetupESL(object sender, EventArgs e)
        {
        }
        #endregion

        #region TFT Area
        /* Выбор BlueTooth устройства ценника */
        private void OnSelectBlueTooth(object sender, EventArgs e)
        {
            // The picker calls back with the chosen device, or null when none was chosen.
            new Dialogs.PickerBLEDeviceDlg((object sndr, IDevice val) =>
            {
                if (val != null)
                {
                    eBlueTooth.Text = val.Name;
                    /* Соединение */
                    ShowTFTDlg(val);
                }
            });
        }
        /* Просмотр ценника TFT */
        private void ShowTFTDlg(IDevice device)
        {
            if (_dlg == null)
            {
                // The close callback pops the modal page and clears _dlg so a later connect can
                // open a fresh dialog.
                _dlg = new TFTPriceDlg(MainModel, device, (object sndr, bool res) =>
                {
                    Navigation.PopModalAsync();
                    _dlg = null;
                });
                /* Отображение окна */
                Navigation.PushModalAsync(_dlg);
            }
        }
        /* Изменение данных */
        void OnDataChange(object sender, EventArgs e)
        {
            
        }
        /* Соединение с ценником TFT */
        void OnConnectTFT(object sender, EventArgs e)
        {
            // The null-conditional call plus the check treat null, empty and whitespace-only names
            // alike and stop with a message.
            string deviceName = eBlueTooth.Text?.Trim();
            if (string.IsNullOrEmpty(deviceName))
            {
                MessageBox.Show("Не задано Bluetooth устройство ценника", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            BLE ble = new BLE(null);
            // The callback gets null when no device matches the name, which is reported to the
            // user. A match opens the TFT dialog.
            ble.IdentifyDevice(deviceName, (object sndr, IDevice device) =>
            {
                if (device == null)
                {
                    MessageBox.Show(String.Format("Устройство {0} не найдено!", deviceName), "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    /* Окно с ценником */
                    ShowTFTDlg(device);
                }

            });
        }
        #endregion
    }
}
