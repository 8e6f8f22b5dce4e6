/*
 * Runs a piece of work on a background thread and delivers progress and one completion callback on
 * the main thread. Run creates the worker and adds it to a Container, so disposing the container
 * aborts it; Run then wraps the argument in event args and starts the thread. The _finished flag
 * settles the race between the work ending and Abort: whichever sets it first posts the only
 * Complete. Work can check CancellationPending or call Sleep on its args to stop early. A work
 * exception reaches the completed handler and is then reported through ErrorHandler.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Xamarin.Forms;

namespace BraroZo.Core
{
    /// <summary>
    /// Фоновая задача: работа идёт в отдельном потоке, прогресс и завершение приходят в главный
    /// поток. Каждый запуск заканчивается ровно одним вызовом завершения: с результатом, с
    /// ошибкой (она же показывается и пишется в журнал) или прерванным (Abort, Dispose).
    /// </summary>
    public abstract class TaskWorkerBase : Component
    {
        /// <summary>
        /// Abort signals this. Its wait handle wakes Sleep early, and its flag drops progress
        /// reports still queued for the main thread.
        /// </summary>
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        /// <summary>
        /// 0 until a completion has been claimed, then 1; it changes only through
        /// Interlocked.Exchange, so the worker thread and Abort cannot both post Complete.
        /// </summary>
        private int _finished;

        public bool CancellationPending => _cancel.IsCancellationRequested;

        internal WaitHandle CancelHandle => _cancel.Token.WaitHandle;

        /// <summary>
        /// Останавливает работу: Sleep в ней бросает исключение, а её результат отбрасывается.
        /// Завершение приходит сразу, с признаком Cancelled.
        /// </summary>
        public void Abort()
        {
            // A second Abort, or an Abort after the work has already finished, does nothing.
            if (Interlocked.Exchange(ref _finished, 1) != 0)
                return;
            _cancel.Cancel();
            // The cancelled completion is posted at once without waiting for the thread, which
            // keeps running until it checks cancellation or reaches Sleep.
            Device.BeginInvokeOnMainThread(() => Complete(null, null, true));
        }

        protected void Start(Func<object> work)
        {
            var thread = new Thread(() =>
            {
                object result = null;
                Exception error = null;
                try
                {
                    // Any exception, including the OperationCanceledException thrown by Sleep, is
                    // caught here instead of ending the thread.
                    result = work();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                // после Abort результат уже никому не нужен
                if (Interlocked.Exchange(ref _finished, 1) == 0)
                    Device.BeginInvokeOnMainThread(() => Complete(result, error, false));
            });
            // As a background thread, it does not keep the process alive if the app exits while
            // the work is running.
            thread.IsBackground = true;
            thread.Start();
        }

        // прогресс идёт в главный поток раньше завершения; после прерывания не показывается
        internal void PostProgress(Action report)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // This is checked when the queued report runs on the main thread, not when it was
                // posted, so reports queued before Abort are dropped too.
                if (!CancellationPending)
                    report();
            });
        }

        private void Complete(object result, Exception error, bool cancelled)
        {
            try
            {
                // An exception from the caller's completed handler is reported here instead of
                // escaping into the main-thread dispatcher, and the work error is still reported
                // afterwards.
                OnCompleted(result, error, cancelled);
            }
            catch (Exception ex)
            {
                ErrorHandler.Report(ex);
            }
            // ошибку работы видит пользователь, после закрытия окна ожидания
            if (error != null)
                ErrorHandler.Report(error);
        }

        protected abstract void OnCompleted(object result, Exception error, bool cancelled);

        /// <summary>
        /// Окно ожидания закрывается вместе со своим Container, а с ним и задача.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposing through the owning Container aborts a task that is still running, so its
            // completion arrives as cancelled.
            if (disposing)
                Abort();
            base.Dispose(disposing);
        }
    }

    public class TaskWorker<TArgument> : TaskWorkerBase
    {
        private EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs> _completed;

        public static TaskWorker<TArgument> Run(Container container, TArgument argument,
            EventHandler<TaskWorkEventArgs<TArgument>> doWork,
            EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs> completed)
        {
            var worker = new TaskWorker<TArgument>() { _completed = completed };
            // Without a container the worker has no owner and runs until its work ends or Abort is
            // called.
            container?.Add(worker);
            var e = new TaskWorkEventArgs<TArgument>(worker, argument);
            // This variant has no result: the work's value is always null, so the completed args
            // carry a null Result.
            worker.Start(() => { doWork(worker, e); return null; });
            return worker;
        }

        protected override void OnCompleted(object result, Exception error, bool cancelled)
        {
            _completed?.Invoke(this, new System.ComponentModel.RunWorkerCompletedEventArgs(null, error, cancelled));
        }
    }

    public class TaskWorker<TArgument, TResult> : TaskWorkerBase
    {
        private EventHandler<RunWorkerCompletedEventArgs<TResult>> _completed;

        public static TaskWorker<TArgument, TResult> Run(Container container, TArgument argument,
            EventHandler<TaskWorkEventArgs<TArgument, TResult>> doWork,
            EventHandler<RunWorkerCompletedEventArgs<TResult>> completed)
        {
            var worker = new TaskWorker<TArgument, TResult>() { _completed = completed };
            container?.Add(worker);
            var e = new TaskWorkEventArgs<TArgument, TResult>(worker, argument);
            // e.Result is read only after doWork returns, so the work hands back its result by
            // assigning e.Result.
            worker.Start(() => { doWork(worker, e); return e.Result; });
            return worker;
        }

        protected override void OnCompleted(object result, Exception error, bool cancelled)
        {
            _completed?.Invoke(this, new RunWorkerCompletedEventArgs<TResult>(result, error, cancelled));
        }
    }

    public class TaskWorker<TArgument, TResult, TProgress> : TaskWorkerBase
    {
        private EventHandler<RunWorkerCompletedEventArgs<TResult>> _completed;
        private EventHandler<ProgressChangedEventArgs<TProgress>> _progress;

        public static TaskWorker<TArgument, TResult, TProgress> Run(Container container, TArgument argument,
            EventHandler<TaskWorkEventArgs<TArgument, TResult, TProgress>> doWork,
            EventHandler<RunWorkerCompletedEventArgs<TResult>> completed,
            EventHandler<ProgressChangedEventArgs<TProgress>> progress)
        {
            var worker = new TaskWorker<TArgument, TResult, TProgress>() { _completed = completed, _progress = progress };
            container?.Add(worker);
            var e = new TaskWorkEventArgs<TArgument, TResult, TProgress>(worker, argument,
                state => worker.PostProgress(() => worker._progress?.Invoke(worker, new ProgressChangedEventArgs<TProgress>(state))));
            worker.Start(() => { doWork(worker, e); return e.Result; });
            return worker;
        }

        protected override void OnCompleted(object result, Exception error, bool cancelled)
        {
            _completed?.Invoke(this, new RunWorkerCompletedEventArgs<TResult>(result, error, cancelled));
        }
    }

    /// <summary>
    /// Параметры работы, передаются в фоновый поток.
    /// </summary>
    public class TaskWorkEventArgs<TArgument> : EventArgs
    {
        private readonly TaskWorkerBase _worker;

        public TaskWorkEventArgs(TaskWorkerBase worker, TArgument argument)
        {
            _worker = worker;
            Argument = argument;
        }

        public TArgument Argument { get; }

        /// <summary>
        /// Пауза; при прерывании задачи бросает OperationCanceledException, так что работа
        /// останавливается на ближайшей паузе.
        /// </summary>
        public void Sleep(int milliseconds)
        {
            // WaitOne returns true only when cancellation is signalled within the timeout, so an
            // aborted task stops at its next Sleep; work that never sleeps has to check
            // CancellationPending itself.
            if (_worker.CancelHandle.WaitOne(milliseconds))
                throw new OperationCanceledException();
        }
    }

    public class TaskWorkEventArgs<TArgument, TResult> : TaskWorkEventArgs<TArgument>
    {
        public TaskWorkEventArgs(TaskWorkerBase worker, TArgument argument) : base(worker, argument) { }

        public TResult Result { get; set; }
    }

    public class TaskWorkEventArgs<TArgument, TResult, TProgress> : TaskWorkEventArgs<TArgument, TResult>
    {
        private readonly Action<TProgress> _report;

        public TaskWorkEventArgs(TaskWorkerBase worker, TArgument argument, Action<TProgress> report) : base(worker, argument)
        {
            _report = report;
        }

        /// <summary>
        /// Состояние передаётся ссылкой: главный поток видит его таким, каким оно будет к моменту
        /// показа.
        /// </summary>
        public void ReportProgress(TProgress state)
        {
            _report(state);
        }
    }

    /// <summary>
    /// Итог задачи. Result после ошибки или прерывания равен default.
    /// </summary>
    public class RunWorkerCompletedEventArgs<TResult> : EventArgs
    {
        public RunWorkerCompletedEventArgs(object result, Exception error, bool cancelled)
        {
            Error = error;
            Cancelled = cancelled;
            // The type test also fails for a null result, so Result then stays default; after an
            // error or a cancel it stays default whatever the work produced.
            if (error == null && !cancelled && result is TResult res)
                Result = res;
        }

        public TResult Result { get; }
        public Exception Error { get; }
        public bool Cancelled { get; }
    }

    public class ProgressChangedEventArgs<TProgress> : EventArgs
    {
        public ProgressChangedEventArgs(TProgress userState)
        {
            UserState = userState;
        }

        public TProgress UserState { get; }
    }
}
