/*
 * Reads one task's state and reports an empty string when its status equals StateTask.InWork,
 * otherwise a message naming the task.
 */
using System;

namespace BraroZo.Https
{
    /// <summary>
    /// Проверка, что задание в работе на сервере
    /// <para>Результат: пусто - в работе, иначе сообщение</para>
    /// </summary>
    public class HTTPReq_CheckTask : HTTPReqBase
    {
        public HTTPReq_CheckTask(HttpsConnection connection)
        : base(connection, null, false)
        { }

        void CheckTask(int taskId, EventHandler<string> resComplHdr)
        {
            var stateObj = new Http_GetTaskState_Obj(taskId);
            AddObj(stateObj);
            Request("Соединение с сервером", () =>
            {
                SendObjects(new Http_Builder(_connection, null, null));
                // A missing reply counts as not in work. Errors and cancellation pass through as
                // text, so CANCEL reaches the handler unchanged and any non-empty string means the
                // task cannot be treated as in work.
                if (stateObj.OutData != null && stateObj.OutData.status == (int)StateTask.InWork)
                    return string.Empty;
                return $"Задание {taskId} не находится в работе";
            }, err => err, resComplHdr);
        }

        public static void CheckTask(HttpsConnection conn, int taskId, EventHandler<string> resComplHdr)
        {
            var httpReq = new HTTPReq_CheckTask(conn);
            httpReq.CheckTask(taskId, resComplHdr);
        }
    }
}
