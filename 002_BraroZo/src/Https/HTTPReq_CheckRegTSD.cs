/*
 * Asks the server for the registration record of a device id and hands it to the handler. Any
 * failure or cancellation yields null, and nothing is shown.
 */
using System;

namespace BraroZo.Https
{
    /// <summary>
    /// Проверка регистрации ТСД (null - не зарегистрирован или ошибка)
    /// </summary>
    public class HTTPReq_CheckRegTSD : HTTPReqBase
    {
        public HTTPReq_CheckRegTSD(HttpsConnection connection)
        : base(connection, null, false)
        { }

        void CheckRegistryTsd(string tsdID, EventHandler<DataRegTsd> resComplHdr)
        {
            var regObj = new Http_GetRegTsd_Obj(tsdID);
            AddObj(regObj);
            Request("Соединение с сервером", () =>
            {
                SendObjects(new Http_Builder(_connection, null, null));
                // The object's data is returned as it stands after the send, null included, so
                // null alone does not tell a failure from an empty reply.
                return regObj.OutData;
            }, err => null, resComplHdr);
        }

        public static void CheckRegistryTsd(HttpsConnection conn, string tsdID, EventHandler<DataRegTsd> resComplHdr)
        {
            var httpReq = new HTTPReq_CheckRegTSD(conn);
            httpReq.CheckRegistryTsd(tsdID, resComplHdr);
        }
    }
}
