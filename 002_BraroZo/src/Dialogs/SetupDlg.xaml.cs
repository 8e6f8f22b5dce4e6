/*
 * A settings page that keeps device and application options in sync between its controls, the
 * shared state on MainActivity.Instance and the persisted UserSettings. The constructor copies the
 * stored values into the check boxes and summary buttons. Each toggle handler writes the new value
 * to both places. Child dialogs (server, registration, mode, device info, log) are pushed modally;
 * each dialog's callback pops it and re-runs the matching Set*Value refresh, so the summary texts
 * always reflect what the child dialog saved. Closing the page is left to the caller through the
 * supplied handler.
 */
using System;
using Android.Media;
using BraroZo.Core;
using BraroZo.Dialogs;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace BraroZo.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetupDlg
    {
        /// <summary>
        /// Called with null sender and args to tell the owner the page should be closed; both back
        /// paths use it, so it must be non-null.
        /// </summary>
        private readonly EventHandler _onSetupHandler;
        /// <summary>
        /// Holds the open child dialog so a repeated tap cannot push a second copy; cleared in the
        /// dialog's callback.
        /// </summary>
        private SelectServerDlg _dlgSelectServer;
        private RegTsdDlg _regTsdDlg;
        /// <summary>
        /// Passed to the server selection dialog only; this page does not restrict its own controls
        /// with it.
        /// </summary>
        private bool _isReadOnly;

        public SetupDlg(EventHandler onSetupHandler) : this(false, onSetupHandler)
        {
        }

        /// <summary>
        /// Assigned before the constructor body runs, so the back-button image choice can already
        /// read its BorderWidth.
        /// </summary>
        private readonly Controls.BaseControl _baseControl = MainActivity.BaseControl;

        public SetupDlg(bool isReadOnly, EventHandler onSetupHandler)
        {
            _isReadOnly = isReadOnly;
            _onSetupHandler = onSetupHandler;
            InitializeComponent();
            IsHardwareKeys.IsChecked = MainActivity.Instance.IsHardwareKeys;
            IsVirtualKeyboard.IsChecked = MainActivity.Instance.IsVirtKeyboard;
            BodyStack1.BackgroundColor = Controls.BaseControl.BorderNoActive;
            IsScanCamera.IsChecked = MainActivity.Instance.IsScanCamera;
            TopStack.BackgroundColor = Controls.BaseControl.HeadBkgColor1;
            btBack.BackgroundColor = Controls.BaseControl.HeadBkgColor1;
            // On this one device model camera scanning is hidden and forced off, overriding the
            // stored value loaded just above.
            if (MainActivity.Device.Manufacturer == "Urovo" && MainActivity.Device.DeviceName == "DT40")
            {
                IsScanCamera.IsVisible = false;
                IsScanCamera.IsChecked = false;
            }

            bool isTestWIFI = UserSettings.UserSettings.GetTestWIFI();
            IsWIFITest.IsChecked = isTestWIFI;
            // SetModeValue already ends by calling SetServerValue, so the server text is refreshed
            // before the next explicit call.
            SetModeValue();
            SetServerValue();
            SetRegTSDValue();
            // A BorderWidth of exactly 1 picks the small back image; any other width uses the
            // regular one.
            btBack.ImageSource = _baseControl.BorderWidth == 1 ? "BackS.png" : "Back.png";
        }

        /// <summary>
        /// Builds a multi-line text from MainActivity.Device; the MAC line is added only when
        /// MainActivity.Mac is non-empty, so the text has five or six lines.
        /// </summary>
        public static string GetDeviceInfo()
        {
            string text = "Модель: ";
            text += $" {MainActivity.Device.DeviceName}";
            text += "\nПроизводитель: ";
            text += $" {MainActivity.Device.Manufacturer}";
            text += "\nИд. №: ";
            text += $" {MainActivity.Device.ID}";
            if (!string.IsNullOrEmpty(MainActivity.Mac))
            {
                text += "\nMAC адрес: ";
                text += $" {MainActivity.Mac}";
            }

            text += "\nВерсия Андроид: ";
            text += $" {MainActivity.Device.AndroidVersStr}";
            text += "\nПоддержка внутреннего сканера: ";
            text += $"{(MainModel.IsScanner() ? " да" : " нет")}";
            return text;
        }

        /// <summary>
        /// In promo mode the server button text is cleared and no organisation check is made.
        /// Otherwise, if either the server or the organisation info is empty, a not-selected text
        /// is shown, and if both are present the organisation info is shown.
        /// </summary>
        private void SetServerValue()
        {
            string server = UserSettings.UserSettings.GetHTTPServer();
            if (UserSettings.UserSettings.GetModeWork() == SelectModeWorkModel.MODE_PROMO)
            {
                server = UserSettings.UserSettings.GetHTTPServerPromo();
                btServer.ValueText = string.Empty;
                return;
            }

            string infOrg = UserSettings.UserSettings.GetInfoOrg();
            if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(infOrg))
            {
                btServer.ValueText = "Не выбраны";
                return;
            }

            btServer.ValueText = infOrg;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press; the owner decides how to leave via
            // the handler.
            _onSetupHandler.Invoke(null, null);
            return true;
        }
        
        void OnBack(object sender, System.EventArgs e)
        {
            _onSetupHandler.Invoke(null, null);
        }

        void OnIsHardwareKeys(object sender, System.EventArgs e)
        {
            MainActivity.Instance.IsHardwareKeys = IsHardwareKeys.IsChecked;
            UserSettings.UserSettings.SetIsHardwareKeys(IsHardwareKeys.IsChecked);
        }

        void OnVirtualKeyboard(object sender, System.EventArgs e)
        {
            MainActivity.Instance.IsVirtKeyboard = IsVirtualKeyboard.IsChecked;
            UserSettings.UserSettings.SetVirtKeyboard(IsVirtualKeyboard.IsChecked);
        }

        void OnShowInfo(object sender, System.EventArgs e)
        {
            DeviceinfoDlg dlg = null;
            // The lambda captures the local so it can be cleared once the dialog reports back and
            // is popped.
            dlg = new DeviceinfoDlg(this, (sndr, res) =>
            {
                Navigation.PopModalAsync();
                dlg = null;
            });
            Navigation.PushModalAsync(dlg);
        }

        void OnIsScanCamera(object sender, System.EventArgs e)
        {
            MainActivity.Instance.IsScanCamera = IsScanCamera.IsChecked;
            UserSettings.UserSettings.SetIsScanCamera(IsScanCamera.IsChecked);
        }
        
        void OnShowLog(object sender, System.EventArgs e)
        {
            ShowLogDlg logDlg = null;
            logDlg = new ShowLogDlg(this, (sndr, res) =>
            {
                Navigation.PopModalAsync();
                logDlg = null;
            });
            Navigation.PushModalAsync(logDlg);
        }
        
        void OnServer(object sender, System.EventArgs e)
        {
            // A tap while the dialog is still open does nothing, because the field is cleared only
            // in the callback.
            if (_dlgSelectServer == null)
            {
                _dlgSelectServer = new SelectServerDlg(_isReadOnly, true, (sndr, isLogin) =>
                {
                    Navigation.PopModalAsync();
                    _dlgSelectServer = null;
                    SetServerValue();
                    SetRegTSDValue();
                    string devID = UserSettings.UserSettings.GetDevID();
                    // Registration opens on its own only when all three hold: main mode, no stored
                    // device ID, and the dialog reported a login.
                    if (UserSettings.UserSettings.GetModeWork() == SelectModeWorkModel.MODE_MAIN && string.IsNullOrEmpty(devID) && isLogin)
                    {
                        ShowRegTsdDlg();
                    }
                });
                Navigation.PushModalAsync(_dlgSelectServer);
            }
        }

        void OnWIFISIMTest(object sender, System.EventArgs e)
        {
            UserSettings.UserSettings.SetTestWIFI(IsWIFITest.IsChecked);
        }

        void OnRegTsd(object sender, System.EventArgs e)
        {
            ShowRegTsdDlg();
        }

        /// <summary>
        /// Registration needs organisation info from a server connection; without it a message is
        /// shown and no dialog opens. The null check on the field stops duplicate pushes, as in
        /// OnServer.
        /// </summary>
        void ShowRegTsdDlg()
        {
            string infOrg = UserSettings.UserSettings.GetInfoOrg();
            if (string.IsNullOrEmpty(infOrg))
            {
                MessageBox.Show("Отсутствуют данные организации. Выполните соединение с сервером организации.", "Внимание!",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            if (_regTsdDlg == null)
            {
                _regTsdDlg = new RegTsdDlg(infOrg, (sndr, regData) =>
                {
                    // After registration both summaries are refreshed, since a new device ID
                    // changes the registration text.
                    Navigation.PopModalAsync();
                    _regTsdDlg = null;
                    SetServerValue();
                    SetRegTSDValue();
                });
                Navigation.PushModalAsync(_regTsdDlg);
            }
        }

        private void SetRegTSDValue()
        {
            // Registration state is judged only by whether a device ID is stored.
            if (string.IsNullOrEmpty(UserSettings.UserSettings.GetDevID()))
            {
                btRegTsd.ValueText = "Не зарегистрирован";
                return;
            }

            btRegTsd.ValueText = "Зарегистрирован";
        }

        void OnCopyBD(object sender, System.EventArgs e)
        {
            CopyDataBase();
        }

        const string _dbFile = "sm3.db3";
        private void CopyDataBase()
        {
            // The database is read from the app's personal folder and written under the same name
            // into the folder from License.GetTempPath().
            string sourceFilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), _dbFile);
            string destFilePath = System.IO.Path.Combine(License.GetTempPath(), _dbFile);
            
            // If the source file is missing, the method returns without any message.
            if (System.IO.File.Exists(sourceFilePath))
            {
                using (System.IO.BinaryReader source = new System.IO.BinaryReader(new System.IO.FileStream(sourceFilePath, System.IO.FileMode.Open)))
                {
                    // FileMode.Create replaces an earlier copy, and FileShare.None blocks other
                    // access while writing.
                    using (System.IO.FileStream destination = new System.IO.FileStream(destFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
                    {
                        using (System.IO.BinaryWriter dest = new System.IO.BinaryWriter(destination))
                        {
                            // Copies in 2048-byte chunks until Read returns 0, writing only the
                            // nLen bytes actually read in each pass.
                            byte[] bufer = new byte[2048];
                            int nLen = 0;
                            while ((nLen = source.Read(bufer, 0, bufer.Length)) > 0)
                            {
                                dest.Write(bufer, 0, nLen);
                            }
                            dest.Flush();
                            dest.Close();
                        }
                    }
                }
                MessageBox.Show($"База данных \"{_dbFile}\" успешно скопирована в \" Download\\BraroZo\\\"", "Внимание!", MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                // Asks the Android media scanner to index the new file so that other apps can see
                // it without a rescan.
                MediaScannerConnection.ScanFile(Android.App.Application.Context, new[] {destFilePath}, null, null);
            }
        }

        void OnMode(object sender, System.EventArgs e)
        {
            // Unlike the server and registration dialogs, a new mode dialog is created on each tap
            // with no guard against duplicates.
            SelectModeWorkDlg dlg = new SelectModeWorkDlg((sndr, modeWork) =>
            {
                Navigation.PopModalAsync();
                SetModeValue();
            });
            Navigation.PushModalAsync(dlg);
        }

        void SetModeValue()
        {
            int modeWork = UserSettings.UserSettings.GetModeWork();
            // A negative stored mode means none chosen; in that case only the text changes and the
            // registration button keeps its current enabled state.
            if (modeWork < 0)
            {
                btMode.ValueText = "Не выбран";
            }
            else
            {
                btMode.ValueText = SelectModeWorkModel.GetTextByIdx(modeWork);
                // Registration is only available in main mode, so the button is disabled for every
                // other mode.
                if (modeWork != SelectModeWorkModel.MODE_MAIN)
                {
                    btRegTsd.IsEnabled = false;
                }
                else
                {
                    btRegTsd.IsEnabled = true;
                }
            }
            // The server text depends on the mode (promo clears it), so it is refreshed whenever
            // the mode changes.
            SetServerValue();
        }
    }
}
