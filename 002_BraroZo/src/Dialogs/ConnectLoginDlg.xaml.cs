/*
 * Login page: it collects a login and password, connects to the server that matches the work mode,
 * and reports the outcome through the handler passed in; it never closes itself. The server and
 * settings pages are pushed modally from here. Their close callbacks pop them and refresh the
 * server line, because either page may change the organization or the address.
 */
using System;
using BraroZo.Controls;
using BraroZo.Core;
using BraroZo.Https;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Dialogs
{
    /// <summary>
    /// Вход пользователя на сервер организации; отсюда же открываются настройки и подключение
    /// к серверу. Результат: (true, логин) или (false, "") - отказ от входа.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectLoginDlg : ContentPage
    {
        readonly MainPage _mainPage;
        readonly EventHandler<Tuple<bool, string>> _onLoginHandler;
        readonly BaseControl _baseControl = MainActivity.BaseControl;
        /// <summary>
        /// Each field holds the modal page that is open, or null; while it is set, a second tap
        /// does not open another copy.
        /// </summary>
        SetupDlg _setupDlg;
        SelectServerDlg _serverDlg;

        public ConnectLoginDlg(MainPage mainPage, EventHandler<Tuple<bool, string>> onLoginHandler)
        {
            _mainPage = mainPage;
            _onLoginHandler = onLoginHandler;
            InitializeComponent();

            TopStack.BackgroundColor = BaseControl.HeadBkgColor1;
            btBack.BackgroundColor = BaseControl.HeadBkgColor1;
            // A border width of 1 selects the S variant of the back icon.
            btBack.ImageSource = _baseControl.BorderWidth == 1 ? "BackS.png" : "Back.png";
            SetupStack.BackgroundColor = BaseControl.BorderNoActive;
            lbOrg.TextColor = BaseControl.ColorMustard;
            ePassword.EntryCtrl.IsPassword = true;
            SetServerValue();
        }

        /// <summary>
        /// Сервер: в промо режиме - адрес сервера, иначе организация
        /// </summary>
        void SetServerValue()
        {
            string org = UserSettings.UserSettings.GetInfoOrg();
            // In promo mode the organization line is cleared and the promo server address is shown
            // instead.
            if (UserSettings.UserSettings.GetModeWork() == SelectModeWorkModel.MODE_PROMO)
            {
                lbOrg.Text = string.Empty;
                btServer.ValueText = UserSettings.UserSettings.GetHTTPServerPromo();
                return;
            }
            lbOrg.Text = org;
            // The organization name is shown only when both it and the server address are set;
            // otherwise the button reads "Не выбраны".
            btServer.ValueText = string.IsNullOrEmpty(org) || string.IsNullOrEmpty(UserSettings.UserSettings.GetHTTPServer()) ? "Не выбраны" : org;
        }

        void OnOK(object sender, EventArgs e)
        {
            OnOK();
        }

        void OnOK()
        {
            // Null text becomes empty, and the login and password are trimmed.
            var login = eLogin.Text.AvoidNull().Trim();
            // The server is chosen by the same mode test as in SetServerValue, so the login goes
            // to the server shown on the page.
            string server = UserSettings.UserSettings.GetModeWork() == SelectModeWorkModel.MODE_PROMO ? UserSettings.UserSettings.GetHTTPServerPromo() : UserSettings.UserSettings.GetHTTPServer();
            var model = _mainPage.CreateMainModel();
            // When ConnectServer calls back, the login is added to the saved users and the owner
            // receives (true, login).
            new HttpsConnection(server).ConnectServer(model, UserSettings.UserSettings.GetKeyOrg(), login, ePassword.Text.AvoidNull().Trim(), (sndr, ev) =>
            {
                UserSettings.UserSettings.AddUser(login);
                _onLoginHandler(this, new Tuple<bool, string>(true, login));
            });
        }

        void OnSelectUser(object sender, EventArgs e)
        {
            new PickerLoginDlg((sndr, val) =>
            {
                // A null value means the picker closed without a choice; otherwise the login is
                // filled in and focus moves to the password.
                if (val != null)
                {
                    eLogin.Text = val;
                    ePassword.Focus();
                }
            });
        }

        void OnServer(object sender, EventArgs e)
        {
            // пока окно открыто, повторное нажатие ничего не делает
            if (_serverDlg == null)
            {
                _serverDlg = new SelectServerDlg((sndr, isConnected) =>
                {
                    // The page is popped, the guard cleared and the server line refreshed whether
                    // or not a connection was made.
                    Navigation.PopModalAsync();
                    _serverDlg = null;
                    SetServerValue();
                });
                Navigation.PushModalAsync(_serverDlg);
            }
        }

        void OnSetup(object sender, EventArgs e)
        {
            if (_setupDlg == null)
            {
                _setupDlg = new SetupDlg((sndr, ev) =>
                {
                    Navigation.PopModalAsync();
                    _setupDlg = null;
                    SetServerValue();
                });
                Navigation.PushModalAsync(_setupDlg);
            }
        }

        void OnBack(object sender, EventArgs e)
        {
            // (false, empty login) tells the owner that the login was abandoned.
            _onLoginHandler(this, new Tuple<bool, string>(false, string.Empty));
        }

        /// <summary>
        /// Назад - отказ от входа; окно закрывает владелец
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            OnBack(this, EventArgs.Empty);
            // Returning true stops the system back button from popping this page, so the owner
            // decides what to close.
            return true;
        }

        void OnLoginComplet(object sender, EventArgs e)
        {
            // Enter in the login field moves focus to the password; Enter in the password field
            // submits, as OK does.
            ePassword.Focus();
        }

        void OnPasswordComplet(object sender, EventArgs e)
        {
            OnOK();
        }
    }
}
