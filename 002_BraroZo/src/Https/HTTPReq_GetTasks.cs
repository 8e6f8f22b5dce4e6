/*
 * Fetches the task list from the server inside a modal progress dialog. The static GetTasks
 * creates a request instance and queues an optional task-type query, then a tasks query. Request
 * runs each queued object on the worker, advances progress once per object, and hands the tasks
 * result to the caller's handler when the worker finishes.
 */
using System;
using BraroZo.Core;
using BraroZo.Dialogs;


namespace BraroZo.Https
{
    public class HTTPReq_GetTasks : HTTPReqBase
    {
        public HTTPReq_GetTasks(HttpsConnection connection, MainModel model)
        : base(connection, model, false)
        { }

        void Request(EventHandler<DataTaskEx> isRequestEvent)
        {
            ModalWorker.RunProgress<string, DataTaskEx>
            (
                "Соединение с сервером",
                null,
                (sndr, ev) =>
                {
                    var progress = new ModalWorkerProgress("Соединение с сервером");
                    progress.CurValue = 0;
                    // One progress step per queued object, so with both queries queued the bar
                    // goes 0, 1, 2.
                    progress.MaxValue = _objects.Count;
                    ev.ReportProgress(progress);
                    ev.Sleep(300);

                    var respBuilder = new Http_Builder(_connection, _model, null);
                    // Stays null unless a Http_GetTasks_Obj is processed.
                    DataTaskEx dataTaskEx = null;
                    foreach (var obj in _objects)
                    {
                        progress.Operation = obj.Description;
                        respBuilder.GetResponseEx(obj);

                        var objTasksTypes = obj as Http_GetTaskTypes_Obj;
                        // Throwing here ends the worker loop, so the later tasks query is not
                        // requested.
                        if (objTasksTypes != null && objTasksTypes.IsEmptyTypes)
                            throw new Exception("Отсутствуют типы заданий");

                        var objTasks = obj as Http_GetTasks_Obj;
                        if (objTasks != null)
                            dataTaskEx = objTasks.OutData;

                        progress.CurValue++;
                        ev.ReportProgress(progress);
                        ev.Sleep(300);
                    }

                    ev.Result = dataTaskEx;
                },
                (sndr, ev) =>
                {
                    // Receives the DataTaskEx that the worker stored in ev.Result.
                    isRequestEvent(this, ev.Result);
                });
        }

        void GetTasks(EventHandler<DataTaskEx> getTasksEvent)
        {
            // The type query is added only while the model reports the types as not yet reread.
            if (!_model.IsTaskTypeRereaded)
                AddObj(new Http_GetTaskTypes_Obj());

            UserSettings.UserSettings.GetTaskFilter();
            // -1 is sent when no task type is selected.
            var taskTypeId = _model.TaskType != null ? _model.TaskType.tasktype_id : -1;
            var req = new TasksReq(_model.Store.store_id, _model.LoginData.staff_id, taskTypeId);
            AddObj(new Http_GetTasks_Obj(req));

            Request(getTasksEvent);
        }

        public static void GetTasks(HttpsConnection conn, MainModel model, EventHandler<DataTaskEx> getTasksEvent)
        {
            var httpReq = new HTTPReq_GetTasks(conn, model);
            httpReq.GetTasks(getTasksEvent);
        }
    }
}
