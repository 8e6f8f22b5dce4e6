/*
 * Reads the task type components with one request and passes the array to the handler. On error
 * the text is shown and null is passed.
 */
using System;

namespace BraroZo.Https
{
    /// <summary>
    /// Чтение компонентов типов заданий (ошибка показывается, результат null)
    /// </summary>
    public class HTTPReq_GetTaskPart : HTTPReqBase
    {
        public HTTPReq_GetTaskPart(HttpsConnection connection, MainModel model)
        : base(connection, model, false)
        { }

        void GetTaskPart(EventHandler<DataTaskPart[]> resComplHdr)
        {
            var partObj = new Http_GetTaskPart_Obj();
            AddObj(partObj);
            Request("Соединение с сервером", () =>
            {
                // The builder gets the model here, as it does in the login sequence that queues
                // the same request.
                SendObjects(new Http_Builder(_connection, _model, null));
                return partObj.OutData;
            }, err =>
            {
                ShowError(err);
                return null;
            }, resComplHdr);
        }

        public static void GetTaskPart(HttpsConnection conn, MainModel model, EventHandler<DataTaskPart[]> resComplHdr)
        {
            var httpReq = new HTTPReq_GetTaskPart(conn, model);
            httpReq.GetTaskPart(resComplHdr);
        }
    }
}
