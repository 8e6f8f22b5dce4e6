/*
 * Page for registering or unregistering the device with a server using an administrator login and
 * password. The constructor fills the labels and sets the button text from the current
 * registration state. OK, or finishing the password entry, checks the inputs and the server and
 * organization key from user settings, then calls HttpsConnection.TryRegUnregTSD. Its callback
 * stores or clears the device ID and refreshes the labels. Registration state exists only as the
 * stored device ID. Leaving the page reports to the caller whether an ID is stored.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BraroZo.Https;
using BraroZo.Controls;
using BraroZo.Core;
using BraroZo.UserSettings;
using BraroZo.Dialogs;

namespace BraroZo.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegTsdDlg : ContentPage
    {
        readonly BaseControl _baseControl = MainActivity.BaseControl;
        /// <summary>
        /// True when a non-empty device ID is stored; it is re-read on every access, so it reflects
        /// SetDevID calls made in the registration callback.
        /// </summary>
        bool IsTSDRegistred
        { 
            get
            {
                return !string.IsNullOrEmpty(UserSettings.UserSettings.GetDevID());
            }
        }

        /// <summary>
        /// Called when leaving the page, with a null sender and true when a device ID is stored.
        /// </summary>
        readonly EventHandler<bool> _onSelectHandler;
        public RegTsdDlg(string companyInfo, EventHandler<bool> onSelectHandler)
        {
            _onSelectHandler = onSelectHandler;

            InitializeComponent();
            SizeChanged += OnSizeChanged;
            lbPlace.Text = companyInfo;
            lTsdInfo.Text = SetupDlg.GetDeviceInfo();

            TopStack.BackgroundColor = BaseControl.HeadBkgColor1;
            btBack.BackgroundColor = BaseControl.HeadBkgColor1;
            // Must follow InitializeComponent, since it writes to btOK and lRegInfo.
            SetRegResult();

            lbPlace.TextColor = BaseControl.ColorMustard;
            btBack.ImageSource = _baseControl.BorderWidth == 1 ? "BackS.png" : "Back.png";
        }

        /// <summary>
        /// Runs on every size change; for example, a MainStack 400 wide gives login and OK 300 and
        /// password 200, and the margins scale with the login entry's height.
        /// </summary>
        void OnSizeChanged(object? sender, System.EventArgs e)
        {
            double entrWidth = MainStack.Width * 3 / 4;
            eLogin.WidthRequest = entrWidth;
            eLogin.Margin = new Thickness(0, 0, 0, eLogin.Height / 3);
            ePassword.WidthRequest = MainStack.Width / 2;
            ePassword.HeightRequest = eLogin.Height;
            ePassword.Margin = new Thickness(0, 0, 0, eLogin.Height / 6);
            btOK.WidthRequest = entrWidth;
            lbPlace.Margin = new Thickness(0, eLogin.Height / 3, 0, eLogin.Height / 3);
        }

        void OnOK(object? sender, EventArgs e)
        {
            OnOK();
        }

        void OnOK()
        {
            // Input is trimmed, so whitespace-only text counts as missing.
            var login = Safe.AvoidNull(eLogin.Text).Trim();
            if (string.IsNullOrEmpty(login))
            {
                MessageBox.Show("Не задан логин администратора", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            var password = Safe.AvoidNull(ePassword.Text).Trim();
            if (string.IsNullOrEmpty(password))
            {
                MessageBox.Show("Не задан пароль администратора", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            RegUnregTSD(login, password);
        }

        void RegUnregTSD(string login, string password)
        {
            // The default handler ignores the result and only refreshes the button and status
            // labels.
            RegUnregTSD(login, password, (_, _) => SetRegResult());
        }
        void RegUnregTSD(string login, string password, EventHandler<bool> onRegHandler)
        {

            var server = UserSettings.UserSettings.GetHTTPServer();
            var keyOrg = UserSettings.UserSettings.GetKeyOrg();
            // The key is read before the server check, but an empty server is reported first.
            if (string.IsNullOrEmpty(server))
            {
                MessageBox.Show("Не задан сервер", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            if (string.IsNullOrEmpty(keyOrg))
            {
                MessageBox.Show("Не задан ключ организации", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            HttpsConnection conn = new(server);
            // The callback receives a pair: a success flag and a string that holds the new device
            // ID on success or a message on failure.
            conn.TryRegUnregTSD(keyOrg, login, password, IsTSDRegistred, (_, regRes) =>
            {
                conn.LogOut();
                // A success while unregistered with a non-empty ID stores it; any other success,
                // including one while already registered, clears the ID and reports unregistered.
                if (regRes.Item1)
                {
                    if (!IsTSDRegistred && !string.IsNullOrEmpty(regRes.Item2))
                    {
                        MessageBox.Show("ТСД зарегистрирован!", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        UserSettings.UserSettings.SetDevID(regRes.Item2);
                        onRegHandler(this, true);
                    }
                    else
                    {
                        MessageBox.Show("ТСД не зарегистрирован!", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        UserSettings.UserSettings.SetDevID(string.Empty);
                        onRegHandler(this, false);
                    }
                }
                else if (!string.IsNullOrEmpty(regRes.Item2))
                {
                    MessageBox.Show(regRes.Item2, "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    onRegHandler(this, false);
                }
            });
        }

        void SetRegResult()
        {
            btOK.Text = !IsTSDRegistred ? "Регистрация" : "Отмена регистрации";
            lRegInfo.Text = !IsTSDRegistred ? "ТСД не зарегистрирован" : "ТСД зарегистрирован";
        }

        void OnBack(object? sender, EventArgs e)
        {
            ReturnBack();
        }
        /// <summary>
        /// Returning true suppresses the default back navigation; closing is left to
        /// _onSelectHandler.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ReturnBack();
            return true;
        }
        void ReturnBack()
        {
            var devID = UserSettings.UserSettings.GetDevID();
            _onSelectHandler(null, !string.IsNullOrEmpty(devID));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            eLogin.HideKeyboard = true;
            ePassword.HideKeyboard = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        /// <summary>
        /// Finishing the login moves focus to the password; finishing the password submits as OK
        /// does.
        /// </summary>
        void OnLoginComplet(object? sender, EventArgs e)
        {
            ePassword.Focus();
        }
        void OnPasswordComplet(object? sender, EventArgs e)
        {
            OnOK();
        }
    }
}
