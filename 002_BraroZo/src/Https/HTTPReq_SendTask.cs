/*
 * Sends a finished task in one modal run: its log, one request per attached document, then the
 * Done state with the current time. The handler gets true with an empty string, or false with the
 * error text.
 */
using System;
using BraroZo.Core;

namespace BraroZo.Https
{
    /// <summary>
    /// Передача выполненного задания: журнал, вложения, состояние "выполнено"
    /// </summary>
    public class HTTPReq_SendTask : HTTPReqBase
    {
        public HTTPReq_SendTask(HttpsConnection connection, MainModel model)
        : base(connection, model, false)
        { }

        void SendTask(int taskId, EventHandler<Tuple<bool, string>> resComplHdr)
        {
            // Objects are queued inside the work delegate, after Request has already set the
            // progress maximum from the empty queue.
            Request("Передача задания", () =>
            {
                // Без регистрации ТСД журнал не создается (ошибка)
                AddObj(new Http_PostTaskLog_Obj(_model, taskId, _connection.TsdID));
                // doc.Value is passed through an as cast, so a value that is not a string arrives
                // as null.
                foreach (var doc in _model.GetInsDocs(taskId))
                {
                    AddObj(new Http_PostTaskInsDoc_ObjPart(taskId, doc.Value as string));
                }
                // Queued last, so Done is set only after every log and document request was sent
                // without an exception.
                AddObj(new Http_PutTaskState_Obj(taskId, StateTask.Done, ServiceFunc.ToHTTPString(DateTime.Now), _connection.TsdID));
                // Without this the maximum would stay 0. For example, a log, two documents and the
                // state give 4.
                _progress.MaxValue = _objects.Count;

                SendObjects(new Http_Builder(_connection, _model, null));
                return new Tuple<bool, string>(true, string.Empty);
            }, err => new Tuple<bool, string>(false, err), resComplHdr);
        }

        public static void SendTask(HttpsConnection conn, MainModel model, int taskId, EventHandler<Tuple<bool, string>> resComplHdr)
        {
            var httpReq = new HTTPReq_SendTask(conn, model);
            httpReq.SendTask(taskId, resComplHdr);
        }
    }
}
