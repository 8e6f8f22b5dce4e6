/*
 * Runs a background task behind a modal window and removes the window when the task ends. Each
 * public overload creates a one-shot engine. The engine opens the dialog and starts the work
 * through Core.TaskWorker, passing the dialog's Container and its own completion callback, plus a
 * progress callback for RunProgress. The returned task is stored on the dialog so the abort button
 * can reach it. On completion the engine closes the dialog first and then forwards the event to
 * the caller's handler, if there is one. Run returns once the task is started, so results arrive
 * only through that handler.
 */
using Android.App;
using Android.Content;
using System;
using System.ComponentModel;

namespace BraroZo.Dialogs
{
    public static class ModalWorker
    {
        // запуск задачи: окно с прогрессом
        public static void Run<TArgument>(
            string operation,
            TArgument argument,
            EventHandler<Core.TaskWorkEventArgs<TArgument>> doWorkHandler)
        {
            // This form takes no completion handler, so the caller is not told when the work ends
            // or whether it failed. The engine only closes the window.
            var modalRunner = new ModalWorkerEngine<TArgument>(doWorkHandler);
            modalRunner.RunModal(operation, argument);
        }

        // запуск задачи с результатом
        public static void Run<TArgument, TResult>(
            string operation,
            bool isShowButton,
            TArgument argument,
            EventHandler<Core.TaskWorkEventArgs<TArgument, TResult>> doWorkHandler,
            EventHandler<Core.RunWorkerCompletedEventArgs<TResult>> runWorkerCompletedHandler)
        {
            // isShowButton is passed unchanged to the ModalRunnerDlg constructor.
            var modalRunner = new ModalWorkerEngine<TArgument, TResult>(doWorkHandler, runWorkerCompletedHandler);
            modalRunner.RunModal(operation, isShowButton, argument);
        }

        // запуск задачи с результатом и кнопкой ОК
        public static void Run<TArgument, TResult>(
            string operation,
            TArgument argument,
            EventHandler<Core.TaskWorkEventArgs<TArgument, TResult>> doWorkHandler,
            EventHandler<Core.RunWorkerCompletedEventArgs<TResult>> runWorkerCompletedHandler)
        {
            // Shortcut that passes true for isShowButton.
            Run<TArgument, TResult>(operation, true, argument, doWorkHandler, runWorkerCompletedHandler);
        }

        // запуск задачи с результатом и индикацией прогресса
        public static void RunProgress<TArgument, TResult>(
            string operation,
            TArgument argument,
            EventHandler<Core.TaskWorkEventArgs<TArgument, TResult, ModalWorkerProgress>> doWorkHandler,
            EventHandler<Core.RunWorkerCompletedEventArgs<TResult>> runWorkerCompletedHandler)
        {
            // Uses the progress dialog, so the work handler can send ModalWorkerProgress values
            // that update the bar and the operation label.
            var modalRunner = new ModalWorkerEngineProgress<TArgument, TResult>(doWorkHandler, runWorkerCompletedHandler);
            modalRunner.RunModal(operation, argument);
        }

        private class ModalWorkerEngine<TArgument> : IDisposable
        {
            public void Dispose()
            {
                CloseDialog();
            }

            /// <summary>
            /// The null check makes closing idempotent. After the first call _dialog is null and
            /// later calls do nothing.
            /// </summary>
            private void CloseDialog()
            {
                if (_dialog != null)
                {
                    _dialog.CloseDialog();

                    _dialog = null;
                }
            }

            #region Fields

            private EventHandler<Core.TaskWorkEventArgs<TArgument>> _doWorkHandler;
            /// <summary>
            /// This is set to null in the constructor and never assigned afterwards, so
            /// RunModal_Completed never forwards the event for this engine.
            /// </summary>
            private EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs> _runWorkerCompletedHandler;
            private ModalRunnerDlg _dialog;

            #endregion Fields

            /// <summary>
            /// Records how the run ended. It is true when the run was cancelled, or, when there is
            /// no completion handler, when it ended with an error.
            /// </summary>
            private bool _cancelled;

            #region Constructors

            public ModalWorkerEngine(EventHandler<Core.TaskWorkEventArgs<TArgument>> doWorkHandler)
            {
                _runWorkerCompletedHandler = null;

                if (doWorkHandler == null)
                    throw new ArgumentNullException("doWorkHandler");

                _doWorkHandler = doWorkHandler;
                _cancelled = false;

                _dialog = null;
            }
            #endregion

            #region Methods

            public void RunModal(string operation, TArgument argument)
            {
                _cancelled = false;

                _dialog = new ModalRunnerDlg(operation);
                // The dialog has to exist before the work starts because its Container goes into
                // TaskWorker.Run. The returned task is then assigned so the abort button can call
                // Abort on it.
                _dialog.Task = Core.TaskWorker<TArgument>.Run(_dialog.Container, argument, _doWorkHandler, RunModal_Completed);
            }

            private void RunModal_Completed(object sender, RunWorkerCompletedEventArgs e)
            {
                try
                {
                    // The window is closed before any handler is called, so the handler runs with
                    // the progress window already gone.
                    Dispose();

                    var handler = _runWorkerCompletedHandler;
                    if (handler != null)
                        handler(this, e);
                }
                finally
                {
                    // This is in finally, so the outcome is recorded even if the handler throws.
                    _cancelled = e.Cancelled;

                    if (_runWorkerCompletedHandler == null && !_cancelled)
                        _cancelled = (e.Error != null);
                }
            }

            #endregion
        }

        // один объект выполняет операцию с полосой прокрутки и кнопкой прерывания
        private class ModalWorkerEngine<TArgument, TResult> : IDisposable
        {
            /// <summary>
            /// Holds the task's result only when no completion handler was given and the run was
            /// not cancelled; otherwise it is default(TResult).
            /// </summary>
            public TResult Result
            {
                get { return _result; }
            }

            public void Dispose()
            {
                CloseDialog();
            }

            /// <summary>
            /// Lets code change the operation label while the window is open. It is ignored once
            /// the window has closed.
            /// </summary>
            public void SetOperation(string operation)
            {
                if (_dialog != null)
                    _dialog.SetOperation(operation);
            }

            private void CloseDialog()
            {
                if (_dialog != null)
                {
                    _dialog.CloseDialog();

                    _dialog = null;
                }
            }

            #region Fields

            private EventHandler<Core.TaskWorkEventArgs<TArgument, TResult>> _doWorkHandler;
            private EventHandler<Core.RunWorkerCompletedEventArgs<TResult>> _runWorkerCompletedHandler;
            bool _cancelled;

            private ModalRunnerDlg _dialog;
            private TResult _result;

            #endregion Fields

            #region Constructors

            public ModalWorkerEngine(
                EventHandler<Core.TaskWorkEventArgs<TArgument, TResult>> doWorkHandler,
                EventHandler<Core.RunWorkerCompletedEventArgs<TResult>> runWorkerCompletedHandler)
            {
                if (doWorkHandler == null)
                    throw new ArgumentNullException("doWorkHandler");

                _doWorkHandler = doWorkHandler;
                _runWorkerCompletedHandler = runWorkerCompletedHandler;
                _cancelled = false;

                _dialog = null;
                _result = default(TResult);
            }
            #endregion

            #region Methods

            public void RunModal(string operation, bool isShowButton, TArgument argument)
            {
                _cancelled = false;

                _dialog = new ModalRunnerDlg(operation, isShowButton);
                _dialog.Task = Core.TaskWorker<TArgument, TResult>.Run(_dialog.Container, argument, 
                   _doWorkHandler, RunModal_Completed);
            }

            private void RunModal_Completed(object sender, Core.RunWorkerCompletedEventArgs<TResult> e)
            {
                try
                {
                    Dispose();

                    var handler = _runWorkerCompletedHandler;
                    if (handler != null)
                        handler(this, e);
                }
                finally
                {
                    // Closing again in finally covers a throwing handler. When the first Dispose
                    // already ran, the null check in CloseDialog makes this call do nothing.
                    Dispose();

                    _cancelled = e.Cancelled;

                    // Example: with no handler, Cancelled false and Error null, _cancelled stays
                    // false and _result takes e.Result. With a handler, or after cancellation,
                    // _result is reset to default.
                    if (_runWorkerCompletedHandler == null && !_cancelled)
                    {
                        _cancelled = (e.Error != null);
                        _result = e.Result;
                    }
                    else
                        _result = default(TResult);
                }
            }

            #endregion
        }

        /// <summary>
        /// Same completion flow as the result engine, but it drives ModalRunnerProgressDlg and also
        /// receives progress events.
        /// </summary>
        private class ModalWorkerEngineProgress<TArgument, TResult>
        {
            public TResult Result
            {
                get { return _result; }
            }

            public void Dispose()
            {
                CloseDialog();
            }

            public void SetOperation(string operation)
            {
                if (_dialog != null)
                    _dialog.SetOperation(operation);
            }

            private void CloseDialog()
            {
                if (_dialog != null)
                {
                    _dialog.CloseDialog();

                    _dialog = null;
                }
            }

            #region Fields

            private EventHandler<Core.TaskWorkEventArgs<TArgument, TResult, ModalWorkerProgress>> _doWorkHandler;
            private EventHandler<Core.RunWorkerCompletedEventArgs<TResult>> _runWorkerCompletedHandler;
            bool _cancelled;
            private ModalRunnerProgressDlg _dialog;
            private TResult _result;

            #endregion Fields

            #region Constructors

            public ModalWorkerEngineProgress(
                EventHandler<Core.TaskWorkEventArgs<TArgument, TResult, ModalWorkerProgress>> doWorkHandler,
                EventHandler<Core.RunWorkerCompletedEventArgs<TResult>> runWorkerCompletedHandler)
            {
                if (doWorkHandler == null)
                    throw new ArgumentNullException("doWorkHandler");

                _doWorkHandler = doWorkHandler;
                _runWorkerCompletedHandler = runWorkerCompletedHandler;
                _cancelled = false;

                _dialog = null;
                _result = default(TResult);
            }
            #endregion

            #region Methods

            public void RunModal(string operation, TArgument argument)
            {
                _cancelled = false;
                // Any exception while creating the window or starting the task ends the run as
                // an error: the window is closed and the caller gets it in the completion call.
                try
                {
                    _dialog = new ModalRunnerProgressDlg(operation);
                    _dialog.Task = Core.TaskWorker<TArgument, TResult, ModalWorkerProgress>.Run(
                            _dialog.Container, argument, _doWorkHandler, RunModal_Completed, RunModal_Progress);
                }
                catch (Exception ex)
                {
                    // The built event has a null result and Cancelled set to false, and it goes
                    // through the same completion path as a real task end. If the dialog
                    // constructor threw, _dialog is still null and closing does nothing.
                    RunModal_Completed(this, new Core.RunWorkerCompletedEventArgs<TResult>(null, ex, false));
                }

            }

            void RunModal_Completed(object sender, Core.RunWorkerCompletedEventArgs<TResult> e)
            {
                try
                {
                    Dispose();

                    var handler = _runWorkerCompletedHandler;
                    if (handler != null)
                        handler(this, e);
                }
                finally
                {
                    Dispose();

                    _cancelled = e.Cancelled;

                    if (_runWorkerCompletedHandler == null && !_cancelled)
                    {
                        _cancelled = (e.Error != null);
                        _result = e.Result;
                    }
                    else
                        _result = default(TResult);
                }
            }

            void RunModal_Progress(object sender, Core.ProgressChangedEventArgs<ModalWorkerProgress> e)
            {
                // Events without UserState carry nothing to show. Events that arrive after
                // completion find _dialog null and are dropped.
                if (e.UserState == null)
                    return;

                if (_dialog == null)
                    return;

                _dialog.SetOperation(e.UserState.Operation);
                // SetValue moves the bar only for zero-based ranges, and equal minimum and maximum
                // values clear the count label.
                _dialog.SetValue(e.UserState.MinValue, e.UserState.MaxValue, e.UserState.CurValue);
            }

            #endregion
        }

    }
}
