/*
 * Logs in with key, login and password on a connection whose previous session is cleared first.
 * The handler gets the login reply with an empty string, or null with the error text.
 */
using System;

namespace BraroZo.Https
{
    /// <summary>
    /// Подключение к серверу организации (вход администратора)
    /// </summary>
    public class HTTPReq_RegOrg : HTTPReqBase
    {
        /// <summary>
        /// true makes the base constructor drop the old token, refresh token and login data.
        /// </summary>
        public HTTPReq_RegOrg(HttpsConnection connection)
        : base(connection, null, true)
        { }

        void ConnectServerReg(string key, string login, string password, EventHandler<Tuple<DataOutLogin, string>> isConnecEvent)
        {
            var loginObj = new Http_PostLogin_Obj(new DataInLogin() { key = key, login = login, password = password });
            AddObj(loginObj);
            Request("Соединение с сервером", () =>
            {
                SendObjects(new Http_Builder(_connection, null, null));
                // OutData may still be null here; success is marked by the empty string, not by a
                // non-null reply.
                return new Tuple<DataOutLogin, string>(loginObj.OutData, string.Empty);
            }, err => new Tuple<DataOutLogin, string>(null, err), isConnecEvent);
        }

        public static void ConnectServerReg(HttpsConnection conn, string key, string login, string password, EventHandler<Tuple<DataOutLogin, string>> isConnecEvent)
        {
            var httpReq = new HTTPReq_RegOrg(conn);
            httpReq.ConnectServerReg(key, login, password, isConnecEvent);
        }
    }
}
