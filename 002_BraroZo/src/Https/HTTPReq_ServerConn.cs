/*
 * Logs the user in and loads reference data in one modal run, then checks that this device is
 * still registered. On success it stores the connection and login data in the model and, when an
 * update is offered, shows it before calling the handler. A second entry point reloads only
 * locations and price label data on the existing session. Both rely on queue order, with login
 * first when it is sent.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using BraroZo.Dialogs;

namespace BraroZo.Https
{
    /// <summary>
    /// Вход пользователя и чтение справочных данных
    /// </summary>
    public class HTTPReq_ServerConn : HTTPReqBase
    {
        public HTTPReq_ServerConn(HttpsConnection connection, MainModel model, bool isLogin)
        : base(connection, model, isLogin)
        { }

        /// <summary>
        /// Kept in fields because the completion delegate reads the update result after the work
        /// has finished.
        /// </summary>
        Http_PostLogin_Obj _loginObj;
        Http_PostCheckUpdate_Obj _updateObj;

        void ConnectServer(string key, string login, string password, bool isTestWiFi, EventHandler<Tuple<bool, string>> isConnecEvent)
        {
            // Проверка WiFi (при false - работа через мобильный интернет разрешена)
            if (isTestWiFi && UserSettings.UserSettings.GetTestWIFI() && !IsWiFiConnected())
            {
                // Both the caller's flag and the user setting must ask for the test. The handler
                // then gets false before any request is sent.
                isConnecEvent?.Invoke(this, new Tuple<bool, string>(false, "Отсутствует WiFi соединение"));
                return;
            }

            _loginObj = new Http_PostLogin_Obj(new DataInLogin() { key = key, login = login, password = password });
            _updateObj = new Http_PostCheckUpdate_Obj();
            // Login is first in the queue; the four data requests and the update check follow in
            // this order.
            AddObj(_loginObj);
            AddObj(new Http_GetTaskPart_Obj());
            AddObj(new Http_GetWeightBCPrefs_Obj());
            AddObj(new Http_GetLocations_Obj());
            AddObj(new Http_GetPricesLabelsURL_Obj());
            AddObj(_updateObj);

            Request("Соединение с сервером", () =>
            {
                var respBuilder = new Http_Builder(_connection, _model, null);
                SendObjects(respBuilder);
                // Runs only after every queued request finished without an exception, on the same
                // builder.
                CheckRegTsd(respBuilder);
                return new Tuple<bool, string>(true, string.Empty);
            }, err => new Tuple<bool, string>(false, err), (sndr, res) =>
            {
                // false вызывающему - только отсутствие WiFi; ошибку входа видит пользователь
                if (!res.Item1)
                {
                    // Cancellation shows nothing, and the caller is not called back at all in this
                    // branch.
                    ShowError(res.Item2);
                    return;
                }
                // The model takes the connection and login data only after a successful run.
                _model.Connection = _connection;
                _model.LoginData = _connection.LoginFullData;
                if (string.IsNullOrEmpty(_updateObj.InstFilePath))
                {
                    isConnecEvent?.Invoke(this, res);
                    return;
                }
                // The handler waits until the message box is closed, so the caller continues only
                // after the user has seen the update path.
                MessageBox.Show("Доступна новая версия программы:\n" + _updateObj.InstFilePath, "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                    (sndr2, ev2) => { isConnecEvent?.Invoke(this, res); });
            });
        }

        /// <summary>
        /// ТСД, неизвестный серверу или отключенный, теряет регистрацию
        /// </summary>
        void CheckRegTsd(Http_Builder respBuilder)
        {
            // Without a stored device id there is nothing to check.
            if (string.IsNullOrEmpty(_connection.TsdID))
                return;

            var regObj = new Http_GetRegTsd_Obj(_connection.TsdID);
            // A failure of this check is caught so the login still succeeds. The reply then stays
            // empty, and the device loses its id below.
            try
            {
                Send(respBuilder, regObj);
            }
            catch (Exception)
            {
            }
            // Both a missing record and an inactive one clear the id in the settings and on the
            // connection.
            if (regObj.OutData == null || !regObj.OutData.is_active)
            {
                UserSettings.UserSettings.SetDevID(string.Empty);
                _connection.TsdID = string.Empty;
            }
        }

        static bool IsWiFiConnected()
        {
            var wifi = (WifiManager)Application.Context.GetSystemService(Context.WifiService);
            // NetworkId is -1 when the device is not associated with a network, so WiFi that is
            // only switched on does not count.
            return wifi != null && wifi.IsWifiEnabled && wifi.ConnectionInfo != null && wifi.ConnectionInfo.NetworkId != -1;
        }

        /// <summary>
        /// Runs on the current session: the static entry point passes isLogin false, so the tokens
        /// are kept.
        /// </summary>
        void GetLocsAndPricesURL(EventHandler<Tuple<bool, string>> isConnectEvent)
        {
            AddObj(new Http_GetLocations_Obj());
            AddObj(new Http_GetPricesLabelsURL_Obj());
            Request("Соединение с сервером", () =>
            {
                SendObjects(new Http_Builder(_connection, _model, null));
                return new Tuple<bool, string>(true, string.Empty);
            }, err => new Tuple<bool, string>(false, err), isConnectEvent);
        }

        public static void ConnectServer(HttpsConnection conn, MainModel model, string key, string login, string password, bool isTestWiFi, EventHandler<Tuple<bool, string>> isConnecEvent)
        {
            var httpReq = new HTTPReq_ServerConn(conn, model, true);
            httpReq.ConnectServer(key, login, password, isTestWiFi, isConnecEvent);
        }

        public static void GetLocsAndPricesURL(HttpsConnection conn, MainModel model, EventHandler<Tuple<bool, string>> isConnectEvent)
        {
            var httpReq = new HTTPReq_ServerConn(conn, model, false);
            httpReq.GetLocsAndPricesURL(isConnectEvent);
        }
    }
}
