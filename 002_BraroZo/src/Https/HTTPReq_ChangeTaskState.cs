/*
 * Sends one task state change as a single queued request. On success the handler gets true; on
 * failure the error is shown and it gets false.
 */
using System;

namespace BraroZo.Https
{
    /// <summary>
    /// Смена состояния задания на сервере (ошибка показывается)
    /// </summary>
    public class HTTPReq_ChangeTaskState : HTTPReqBase
    {
        public HTTPReq_ChangeTaskState(HttpsConnection connection, MainModel model)
        : base(connection, model, false)
        { }

        /// <summary>
        /// endtime and tsdId go straight into the request object. ShowError stays silent on
        /// cancellation, but the handler still gets false.
        /// </summary>
        void ChangeTaskState(int taskId, StateTask state, string endtime, string tsdId, EventHandler<bool> resComplHdr)
        {
            AddObj(new Http_PutTaskState_Obj(taskId, state, endtime, tsdId));
            Request("Соединение с сервером", () =>
            {
                SendObjects(new Http_Builder(_connection, _model, null));
                return true;
            }, err =>
            {
                ShowError(err);
                return false;
            }, resComplHdr);
        }

        /// <summary>
        /// Each call builds its own request object, so its queue holds only this change.
        /// </summary>
        public static void ChangeTaskState(HttpsConnection conn, MainModel model, int taskId, StateTask state, string endtime, string tsdId, EventHandler<bool> resComplHdr)
        {
            var httpReq = new HTTPReq_ChangeTaskState(conn, model);
            httpReq.ChangeTaskState(taskId, state, endtime, tsdId, resComplHdr);
        }
    }
}
