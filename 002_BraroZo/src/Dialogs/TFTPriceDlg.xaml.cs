/*
 * A page that lets the user choose a Wi-Fi network and password and send them to a BLE device. The
 * constructor stores the model and the close callback, builds the layout, and fills the entries
 * from saved user settings. It then creates a BLE wrapper for the given device and starts
 * connecting. Loading settings or picking a network re-checks whether the password entry is shown.
 * Connect writes the pair over BLE and saves it to settings only when the write reports success.
 */
namespace BraroZo.Dialogs
{
    using System;
    using System.CodeDom.Compiler;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Plugin.BLE.Abstractions.Contracts;
    using BraroZo.Controls;
    using BraroZo.Scanner;
    using BraroZo.UserSettings;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TFTPriceDlg : ContentPage
    {
        #region Attributes

        private MainModel _model;
        private EventHandler<bool> _onEquipmentHandler;
        private IScanner _scanner;
        private BraroZo.Core.BLE _bLE;

        #endregion

        #region Properties

        private BaseControl BaseControl
        {
            get { return MainActivity.BaseControl; }
        }

        public Thickness LeftMargin2
        {
            get
            {
                // Left margin is half the text size at index 3, top and bottom are a ninth of
                // MinSizeEdit, and right is a third; with MinSizeEdit 90 that gives top 10, right
                // 30, bottom 10.
                return new Thickness(BaseControl.GetTextSizeByIndex(3) / 2, BaseControl.MinSizeEdit / 9, BaseControl.MinSizeEdit / 3, BaseControl.MinSizeEdit / 9);
            }
        }


        public MainModel MainModel
        {
            get { return _model; }
        }

        #endregion

        #region ScanSignal

        public event System.EventHandler<string> Scan;

        #endregion ScanSignal

        public TFTPriceDlg(MainModel model, IDevice device, EventHandler<bool> onEquipmentHandler)
        {
            _model = model;
            _onEquipmentHandler = onEquipmentHandler;
            InitializeComponent();
           
            this.TopStack.BackgroundColor = BaseControl.HeadProcColor;
            this.btBack.BackgroundColor = Color.Transparent;
            
            // Must follow InitializeComponent, because FillData writes to the named entries it
            // creates.
            FillData();

            SizeChanged += OnSizeChanged;

            _bLE = new BraroZo.Core.BLE(device) ;
            _bLE.ConnectToDevice();

        }

        void OnSizeChanged(object sender, EventArgs e)
        {
            // Skips size events that arrive before the page has a positive height; at width 300
            // the button gets 200.
            if (this.Height > 0)
            {
                this.btConnectTFT.WidthRequest = this.Width * 2/3;


            }
        }
        private void FillData()
        {
            double h = BaseControl.TextHeight * 2 / 3;
            eWiFi.Margin = new Thickness(h / 2, h * 2 / 3, h / 2, h);
            eWiFi.IsReadOnly = true;
            ePassword.Margin = new Thickness(h / 2, h * 2 / 3, h / 2, h);

            
            string Password = string.Empty;
            // Returns the saved network name and passes the saved password back through the out
            // parameter.
            string WIFi = UserSettings.GetBLEWIFI( out Password);
            eWiFi.Text  = WIFi;
            ePassword.Text = Password;

            showHidePassword();
             
        
        }

        private void FillDataByPriceType(string priceType)
        {
            // The layout shows only for the exact string "TFT".
            TFTLayout.IsVisible = priceType == "TFT";

           showHidePassword();


        }

        protected override bool OnBackButtonPressed()
        {
            OnClose();
            // Returning true suppresses default back navigation, so the close handler decides what
            // happens next.
            return true;
        }

        private void OnBack(object sender, EventArgs e)
        {
            OnClose();
        }

        private void OnClose()
        {
            _onEquipmentHandler.Invoke( null, false);

        }


        private void OnSelectWiFi(object sender, EventArgs e)
        {
            // If the picker returns null, the current network is kept, but the password visibility
            // is still re-checked.
            PickerWiFiDeviceDlg pickerWifiDlg = new PickerWiFiDeviceDlg((sndr, val) =>
            {
                if (val != null) eWiFi.Text = val;
                showHidePassword();
            });
            
        }

        private void showHidePassword()
        {
            // With no network chosen, there is nothing to enter a password for, so the entry is
            // hidden.
            ePassword.IsVisible = !string.IsNullOrEmpty(eWiFi.Text);
        }

        private void OnPassword(object sender, EventArgs e)
        {
           ePassword.Focus();
        }
        private void OnPasswordPressed(object sender, EventArgs e)
        {

        }
      
        private void OnDataChange(object sender, EventArgs e)
        {
        }



        private void OnConnect(object sender, EventArgs e)
        {
            ConnectWiFI();
        }


        private void ConnectWiFI()
        {

           

            // Trimming first makes a whitespace-only name count as empty and hit the warning
            // below.
            string wifi = eWiFi.Text.Trim();

            if (string.IsNullOrEmpty(wifi))
            {
                MessageBox.Show("Не выбрана WIFi сеть", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }


            string password = ePassword.Text.Trim();


            if (_bLE != null)
            {
                this._bLE.WriteWIFIData(wifi, password, (sndr, ev) => {
                    // Item1 signals success; a failed write leaves the previously saved network
                    // and password unchanged.
                    if (ev.Item1) UserSettings.SetBLEWIFI(wifi, password);
                });
            }

        }

    }
}
