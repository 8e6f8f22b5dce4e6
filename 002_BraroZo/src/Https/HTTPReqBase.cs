/*
 * Runs a queue of request objects against the server inside a modal progress window and turns the
 * outcome into one typed result for a callback. A subclass adds Http_Obj items with AddObj, then
 * calls Request with a work delegate that sends them through SendObjects, SendPages or Send. Those
 * helpers rely on _progress and _report, which exist only once the work delegate has started. The
 * completion delegate maps cancellation, a caught exception or the work's return value into the
 * result for the caller's handler, and ShowError keeps a user cancellation silent.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using BraroZo.Dialogs;

namespace BraroZo.Https
{
    /// <summary>
    /// Основа запросов к серверу: очередь объектов запроса и выполнение в модальном окне
    /// </summary>
    public class HTTPReqBase
    {
        /// <summary>
        /// Результат при прерывании пользователем
        /// </summary>
        public const string CANCEL = "ОТМЕНА";

        protected HttpsConnection _connection;
        protected MainModel _model;
        /// <summary>
        /// Sent in insertion order by SendObjects. Its count when Request starts becomes the
        /// progress maximum, so objects added later need the maximum raised by hand.
        /// </summary>
        protected List<Http_Obj> _objects = new List<Http_Obj>();

        /// <summary>
        /// Created fresh at the start of each Request run and changed in place. Send dereferences
        /// it, so the send helpers may only run inside the work delegate.
        /// </summary>
        protected ModalWorkerProgress _progress;
        /// <summary>
        /// Pushes the current _progress to the window. It stays null until Request starts, so
        /// Report does nothing before that.
        /// </summary>
        private Action _report;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="isLogin">Запрос входа: прежняя сессия подключения сбрасывается</param>
        public HTTPReqBase(HttpsConnection connection, MainModel model, bool isLogin)
        {
            _connection = connection;
            _model = model;
            // A login request must not carry the previous session, so its tokens and login data
            // are cleared before anything is sent.
            if (isLogin)
            {
                _connection.Token = null;
                _connection.Refresh_token = null;
                _connection.LoginFullData = null;
            }
        }

        public void AddObj(Http_Obj obj)
        {
            _objects.Add(obj);
        }

        public static HttpClient CreateHttpClient()
        {
            return new HttpClient();
        }

        /// <summary>
        /// Выполнение работы в окне с индикацией; ошибка и прерывание передаются через onError
        /// (в основном потоке)
        /// </summary>
        protected void Request<TResult>(string operation, Func<TResult> work, Func<string, TResult> onError, EventHandler<TResult> isRequestEvent)
        {
            // Captured by both delegates: the work handler stores a failure here instead of
            // letting it escape, and the completion handler reads it.
            string error = null;
            ModalWorker.RunProgress<string, TResult>
            (
                operation,
                null,
                (sndr, ev) =>
                {
                    _progress = new ModalWorkerProgress(operation);
                    _progress.CurValue = 0;
                    _progress.MaxValue = _objects.Count;
                    _report = () => ev.ReportProgress(_progress);
                    _report();
                    try
                    {
                        // Exceptions from the requests become text here, so ev.Error normally
                        // reflects only failures in the steps above the try.
                        ev.Result = work();
                    }
                    catch (Exception ex)
                    {
                        error = GetErrorText(ex);
                    }
                },
                (sndr, ev) =>
                {
                    TResult result;
                    // Cancellation is checked before a captured error, so an interrupted run
                    // always reports CANCEL. Only a clean finish passes the work's own result
                    // through.
                    if (ev.Cancelled)
                        result = onError(CANCEL);
                    else if (error != null)
                        result = onError(error);
                    else if (ev.Error != null)
                        result = onError(GetErrorText(ev.Error));
                    else
                        result = ev.Result;
                    isRequestEvent?.Invoke(this, result);
                });
        }

        protected void Report()
        {
            _report?.Invoke();
        }

        /// <summary>
        /// Один запрос
        /// </summary>
        protected void Send(Http_Builder builder, Http_Obj obj)
        {
            // While this request is in flight, the window shows its description.
            _progress.Operation = obj.Description;
            Report();
            builder.GetResponseEx(obj);
        }

        /// <summary>
        /// Все запросы очереди по порядку (до требования прерывания)
        /// </summary>
        protected void SendObjects(Http_Builder builder)
        {
            foreach (var obj in _objects)
            {
                Send(builder, obj);
                // The counter is raised and reported before IsBreak is checked, so an object that
                // stops the queue still counts as done. For example, 3 objects with a break on the
                // second end at 2 of 3.
                _progress.CurValue++;
                Report();
                if (obj.IsBreak)
                    break;
            }
        }

        /// <summary>
        /// Постраничное чтение до последней страницы
        /// </summary>
        protected void SendPages(Http_Builder builder, Http_ObjPart obj, Action reFillData)
        {
            int read;
            // Stops when the last reply did not raise AlreadyRead, which prevents endless looping
            // on an empty page, or when CountCards is reached. For example, 250 cards in pages of
            // 100 take three requests, ending at 100, 200 and 250.
            do
            {
                read = obj.AlreadyRead;
                Send(builder, obj);
                // For paged reads the maximum comes from the server's total on each page, not from
                // the queue size.
                _progress.MaxValue = obj.CountCards;
                _progress.CurValue = obj.AlreadyRead;
                Report();
                // Called after every page, the last one included.
                reFillData();
            }
            while (obj.AlreadyRead > read && obj.AlreadyRead < obj.CountCards);
        }

        /// <summary>
        /// Текст ошибки: запрос и причина
        /// </summary>
        protected static string GetErrorText(Exception ex)
        {
            // GetBaseException returns the innermost exception. Without an inner one only the
            // single message is used; otherwise the outer message and the root cause go on two
            // lines.
            var inner = ex.GetBaseException();
            return inner == ex ? ex.Message : ex.Message + "\n" + inner.Message;
        }

        internal static void ShowError(string text)
        {
            // Empty text and a user cancellation produce no message box.
            if (!string.IsNullOrEmpty(text) && text != CANCEL)
                MessageBox.Show(text, "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }
}
