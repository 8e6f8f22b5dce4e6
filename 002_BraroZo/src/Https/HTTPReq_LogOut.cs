/*
 * Closes the server session when a token exists, then clears the connection's tokens and login
 * data.
 */
using System;

namespace BraroZo.Https
{
    /// <summary>
    /// Выход: закрытие сессии на сервере
    /// </summary>
    public class HTTPReq_LogOut : HTTPReqBase
    {
        public HTTPReq_LogOut(HttpsConnection connection)
        : base(connection, null, false)
        { }

        void LogOut(EventHandler<bool> isLogOutEvent)
        {
            // Без сессии закрывать нечего
            if (string.IsNullOrEmpty(_connection.Token))
            {
                // With no token, the handler gets true at once and no modal window opens.
                isLogOutEvent?.Invoke(this, true);
                return;
            }

            AddObj(new Http_PostLogout_Obj());
            Request("Выход", () =>
            {
                SendObjects(new Http_Builder(_connection, null, null));
                // Cleared only after the logout request succeeds. On an error or a cancellation
                // the session data stays and the handler gets false.
                _connection.Token = null;
                _connection.Refresh_token = null;
                _connection.LoginFullData = null;
                return true;
            }, err => false, isLogOutEvent);
        }

        public static void LogOut(HttpsConnection conn, EventHandler<bool> isLogOutEvent)
        {
            var httpReq = new HTTPReq_LogOut(conn);
            httpReq.LogOut(isLogOutEvent);
        }
    }
}
