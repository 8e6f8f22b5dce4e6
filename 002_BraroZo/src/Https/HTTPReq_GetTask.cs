/*
 * Takes a task into work and loads it into the local database in one modal run. The queue sends,
 * in order, the state change to InWork, the task header and the task types. The header is then
 * matched to its type and saved, the specification is read page by page, and the task's prices
 * follow. The handler gets the header with an empty string, or null with the error text.
 */
using System;
using System.Linq;
using BraroZo.DataBase;

namespace BraroZo.Https
{
    /// <summary>
    /// Взятие задания в работу и загрузка его в локальную базу: заголовок, спецификация, цены
    /// </summary>
    public class HTTPReq_GetTask : HTTPReqBase
    {
        public HTTPReq_GetTask(HttpsConnection connection, MainModel model)
        : base(connection, model, false)
        { }

        void GetTask(int taskId, EventHandler<Tuple<DataTaskHeader, string>> resComplHdr)
        {
            var taskObj = new Http_GetTask_Obj(taskId);
            var typesObj = new Http_GetTaskTypesEx_Obj();
            // Queued first, so the server marks the task in work before its data is read. A
            // failure in a later step does not undo that state here.
            AddObj(new Http_PutTaskState_Obj(taskId, StateTask.InWork, null, _connection.TsdID));
            AddObj(taskObj);
            AddObj(typesObj);

            Request("Загрузка задания", () =>
            {
                using (SQLiteConn sqlConn = new SQLiteConn(_model.DB.DBPath))
                {
                    var respBuilder = new Http_Builder(_connection, _model, sqlConn);
                    SendObjects(respBuilder);

                    var task = taskObj.OutData;
                    // A missing type list, or no type with the task's tasktype_id, aborts the load
                    // with an exception that Request reports as the error text.
                    var taskType = typesObj.OutData?.FirstOrDefault(t => t.tasktype_id == task.tasktype_id);
                    if (taskType == null)
                        throw new Exception("Тип задания не найден");
                    var header = new DataTaskHeader() { task = task, tasktype = taskType };
                    // The header is saved before any specification page is read.
                    _model.BD_SaveTask(sqlConn, header);

                    // Спецификация постранично
                    var specObj = new Http_GetTaskSpec_ObjPart(taskId);
                    int read;
                    // Same loop as SendPages, but on the spec object's own counters, with one more
                    // stop: when LastSpecId is not positive. For example, 120 lines arriving as
                    // 50, 100, 120 end after the third request.
                    do
                    {
                        read = specObj.AlreadyReaded;
                        Send(respBuilder, specObj);
                        _progress.MaxValue = specObj.CountSpec;
                        _progress.CurValue = specObj.AlreadyReaded;
                        Report();
                        specObj.ReFillData();
                    }
                    while (specObj.AlreadyReaded > read && specObj.AlreadyReaded < specObj.CountSpec && specObj.LastSpecId > 0);

                    // Prices are requested by task id and the task's store, with no path or
                    // sections.
                    var pricesObj = new Http_GetPrices_ObjPart(taskId, task.store_id, null, null);
                    SendPages(respBuilder, pricesObj, pricesObj.ReFillData);

                    return new Tuple<DataTaskHeader, string>(header, string.Empty);
                }
            }, err => new Tuple<DataTaskHeader, string>(null, err), resComplHdr);
        }

        public static void GetTask(HttpsConnection conn, MainModel model, int taskId, EventHandler<Tuple<DataTaskHeader, string>> resComplHdr)
        {
            var httpReq = new HTTPReq_GetTask(conn, model);
            httpReq.GetTask(taskId, resComplHdr);
        }
    }
}
