/*
 * Either registers or unregisters this device after an administrator login, or unregisters a given
 * old device id without a new login. Each path queues its requests in order and sends them in one
 * modal run.
 */
using System;

namespace BraroZo.Https
{
    /// <summary>
    /// Регистрация и отмена регистрации ТСД
    /// </summary>
    public class HTTPReq_RegUnregTSD : HTTPReqBase
    {
        public HTTPReq_RegUnregTSD(HttpsConnection connection, bool isLogin)
        : base(connection, null, isLogin)
        { }

        void TryRegUnregTSD(string key, string login, string password, bool isRegistered, EventHandler<Tuple<bool, string>> isConnecEvent)
        {
            // Вход администратора, затем регистрация или отмена регистрации ТСД
            AddObj(new Http_PostLogin_Obj(new DataInLogin() { key = key, login = login, password = password }));
            // regObj stays null when unregistering, so the success result carries an empty id.
            // When registering, it holds the reply with the new tsd_id.
            var regObj = isRegistered ? null : new Http_PostTsdReg_Obj();
            // Login comes first in the queue; if it throws, the registration change is never sent.
            AddObj(isRegistered ? new Http_DelRegTsd_Obj(_connection.TsdID) : regObj);

            Request("Соединение с сервером", () =>
            {
                SendObjects(new Http_Builder(_connection, null, null));
                // Новый id при регистрации, пусто при отмене
                return new Tuple<bool, string>(true, regObj?.OutData?.tsd_id ?? string.Empty);
            }, err => new Tuple<bool, string>(false, err), isConnecEvent);
        }

        /// <summary>
        /// Unregisters tsdID on the current session without clearing it. The handler gets true on
        /// success and false on an error or a cancellation.
        /// </summary>
        void TryUnregOldTsd(string tsdID, EventHandler<bool> resComplHdr)
        {
            AddObj(new Http_DelRegTsd_Obj(tsdID));
            Request("Отмена регистрации ТСД", () =>
            {
                SendObjects(new Http_Builder(_connection, null, null));
                return true;
            }, err => false, resComplHdr);
        }

        public static void TryRegUnregTSD(HttpsConnection conn, string key, string login, string password, bool isRegistered, EventHandler<Tuple<bool, string>> isConnecEvent)
        {
            // true makes the login path start from a cleared session.
            var httpReq = new HTTPReq_RegUnregTSD(conn, true);
            httpReq.TryRegUnregTSD(key, login, password, isRegistered, isConnecEvent);
        }

        public static void TryUnregOldTsd(HttpsConnection conn, string tsdID, EventHandler<bool> resComplHdr)
        {
            // false keeps the connection's current tokens.
            var httpReq = new HTTPReq_RegUnregTSD(conn, false);
            httpReq.TryUnregOldTsd(tsdID, resComplHdr);
        }
    }
}
