/*
 * Wraps a non-cancelable Android progress dialog built from the ModalProgress layout. The
 * constructor creates and shows it at once. The Task setter wires the abort button to a
 * confirmation box, and SetOperation and SetValue update the operation label and the bar while
 * work runs. CloseDialog dismisses the window and disposes the component container. It is guarded
 * by a lock and nulls both fields, so repeated calls do nothing more.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using System;
using System.ComponentModel;
using BraroZo.Controls;
using Xamarin.Forms.Platform.Android;
using BraroZo.Dialogs;
using BraroZo.Core;

namespace BraroZo.Dialogs
{
    // модальное диалоговое окно с кнопкой прервать, которое управляет при помощи класса TaskWorker
    public class ModalRunnerProgressDlg
    {
        AlertDialog _dialog;
        TaskWorkerBase _task;
        Button _btCancel;
        TextView _header;
        TextView _textOp;
        TextView _progressVal;
        ProgressBar _pb;
        /// <summary>
        /// Serializes CloseDialog, which can be reached both from the abort confirmation and from
        /// the task-completion path in ModalWorker.
        /// </summary>
        readonly object _lockObject;

        System.ComponentModel.Container _container;
        public System.ComponentModel.Container Container
        {
            get { return _container; }
        }

        public TaskWorkerBase Task
        {
            get { return _task; }
            set
            {
                _task = value;

                // Each assignment adds a click handler that asks for confirmation with a Question
                // box, which plays no sound. Only Yes aborts the current task, if any, and closes
                // the dialog; No leaves the task running.
                _btCancel.Click += (a, b) =>
                {
                    MessageBox.Show("Вы действительно хотите прервать выполнение задачи?",
                                      "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, (sndr1, ev1) =>
                   {
                       if (ev1 == DialogResult.Yes)
                       {
                           if (_task != null)
                               _task.Abort();

                           CloseDialog();
                       }
                   });
                };
            }
        }
        public ModalRunnerProgressDlg(string caption)
        {
            _container = new System.ComponentModel.Container();
            _lockObject = new object();

            _task = null;

            CreateProgressDlg(caption);
        }

        void CreateProgressDlg(string caption)
        {
            var baseControl = MainActivity.BaseControl;

            var layout = LayoutInflater.From(MainActivity.Instance).Inflate(Resource.Layout.ModalProgress, null);

            layout.SetBackgroundColor(Android.Graphics.Color.White);

            // Кнопки
            _btCancel = layout.FindViewById<Button>(Resource.Id.buttonCancel);
            baseControl.SetAndroidButtonAtributes(_btCancel, true, false);

            var heightBt = baseControl.GetPxSize(baseControl.MinSizeButton);
            _btCancel.LayoutParameters.Height = heightBt;

            // Header
            _header = layout.FindViewById<TextView>(Resource.Id.headerTextView);
            _header.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)(baseControl.MinSizeEdit * 0.6));
            _header.SetTextColor(BaseControl.TextColor.ToAndroid());
            _header.Text = caption;

            // Текст
            _textOp = layout.FindViewById<TextView>(Resource.Id.textOp);
            _textOp.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)baseControl.TextHeight);
            _textOp.SetTextColor(BaseControl.TextColor.ToAndroid());
            // The header, operation text and progress label all start out showing the caption
            // until SetOperation or SetValue replaces them.
            _textOp.Text = caption;

            // Progress bar
            _pb = layout.FindViewById<ProgressBar>(Resource.Id.progressBar);
            
            AndroidWidgetDlg.SetProgressBarColor(_pb);

            // Applied after the shared colour helper, so the bar's progress tint ends up as the
            // mustard accent.
            _pb.ProgressTintList = Android.Content.Res.ColorStateList.ValueOf(BaseControl.ColorMustard.ToAndroid());

            _progressVal = layout.FindViewById<TextView>(Resource.Id.progressVal);
            _progressVal.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)baseControl.TextHeight);
            _progressVal.SetTextColor(BaseControl.TextColor.ToAndroid());
            _progressVal.Text = caption;

            // create dialog
            var builder = new AlertDialog.Builder(MainActivity.Instance);
            _dialog = builder.Create();
            _dialog.SetCancelable(false);
            _dialog.SetCanceledOnTouchOutside(false);
            _dialog.Show();
            _dialog.SetContentView(layout);
            // Keeps the screen from timing out while this dialog's window is showing.
            _dialog.Window.SetFlags(Android.Views.WindowManagerFlags.KeepScreenOn, Android.Views.WindowManagerFlags.KeepScreenOn);
        }

        public void SetOperation(string caption)
        {
            _textOp.Text = caption;
        }

        public void CloseDialog()
        {
            lock (_lockObject)
            {
                if (_dialog != null)
                {
                    _dialog.Dismiss();
                    _dialog = null;
                }

                if (_container != null)
                {
                    _container.Dispose();
                    _container = null;
                }
            }
        }

        public void SetValue(int minVal, int maxVal, int curval)
        {
            // An empty range has no measurable progress. The count label is cleared and the bar is
            // left as it was.
            if (minVal == maxVal)
            {
                _progressVal.Text = string.Empty;
                return;
            }

            // Only zero-based ranges move the bar; a non-zero minimum with a different maximum
            // changes nothing. Example: SetValue(0, 50, 10) sets Max to 50, Progress to 10 and the
            // label to "10 из 50".
            if (minVal == 0)
            {
                // значения задачи собрали
                if (_pb.Max != maxVal)
                {
                    // Max is only reassigned when the range changes, so repeated calls with the
                    // same range only move Progress.
                    _pb.Max = maxVal;
                }
                _pb.Progress = curval;

                _progressVal.Text = curval.ToString() + " из " + maxVal.ToString();
            }

        }
    }
}
