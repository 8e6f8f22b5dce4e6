/*
 * Reads the storage locations with one request and hands the array to the handler. On failure the
 * error is shown and the handler gets null.
 */
using System;

namespace BraroZo.Https
{
    /// <summary>
    /// Чтение мест хранения (ошибка показывается, результат null)
    /// </summary>
    public class HTTPReq_GetLocations : HTTPReqBase
    {
        public HTTPReq_GetLocations(HttpsConnection connection)
        : base(connection, null, false)
        { }

        void GetStores(EventHandler<DataStore[]> resComplHdr)
        {
            var storesObj = new Http_GetLocations_Obj();
            AddObj(storesObj);
            Request("Соединение с сервером", () =>
            {
                // No model goes to the builder, unlike the locations request sent during login in
                // HTTPReq_ServerConn.
                SendObjects(new Http_Builder(_connection, null, null));
                return storesObj.OutData;
            }, err =>
            {
                ShowError(err);
                return null;
            }, resComplHdr);
        }

        public static void GetStores(HttpsConnection conn, EventHandler<DataStore[]> resComplHdr)
        {
            var httpReq = new HTTPReq_GetLocations(conn);
            httpReq.GetStores(resComplHdr);
        }
    }
}
