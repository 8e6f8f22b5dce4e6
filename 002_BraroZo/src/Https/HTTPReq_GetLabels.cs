/*
 * Queues one price label request with the model passed to the builder. The handler gets true on
 * success, or false after the error is shown.
 */
using System;

namespace BraroZo.Https
{
    /// <summary>
    /// Чтение типов ценников и загрузка их шаблонов (ошибка показывается)
    /// </summary>
    public class HTTPReq_GetLabels : HTTPReqBase
    {
        public HTTPReq_GetLabels(HttpsConnection connection, MainModel model)
        : base(connection, model, false)
        { }

        void GetLabels(EventHandler<bool> resComplHdr)
        {
            AddObj(new Http_GetPricesLabelsURL_Obj());
            Request("Соединение с сервером", () =>
            {
                // The request's result is not read here; true only means the send finished without
                // an exception.
                SendObjects(new Http_Builder(_connection, _model, null));
                return true;
            }, err =>
            {
                ShowError(err);
                return false;
            }, resComplHdr);
        }

        public static void GetLabels(HttpsConnection conn, MainModel model, EventHandler<bool> resComplHdr)
        {
            var httpReq = new HTTPReq_GetLabels(conn, model);
            httpReq.GetLabels(resComplHdr);
        }
    }
}
