/*
 * Shows a blocking progress dialog while a background task runs. The constructor builds and shows
 * the dialog right away, with an optional caption and cancel button. Assigning Task wires the
 * cancel button to confirm, abort that task and close. CloseDialog dismisses the dialog and
 * disposes the Container, after which the Container property returns null.
 */
using System;
using System.ComponentModel;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using Xamarin.Forms.Platform.Android;

using BraroZo.Controls;
using BraroZo.Core;

namespace BraroZo.Dialogs
{
    public class ModalRunnerDlg
    {
        private AlertDialog _dialog;
        private TaskWorkerBase _task;
        private Button _btCancel;
        private TextView _textOp;
        /// <summary>
        /// Guards CloseDialog so the dismiss and dispose steps are not run twice when it is called
        /// from more than one place.
        /// </summary>
        private object _lockObject;
        private Container _container;

        /// <summary>
        /// With no button and an empty caption, the compact layout is used and neither the button
        /// nor the caption text view is created.
        /// </summary>
        public ModalRunnerDlg(string caption, bool isShowButton)
        {
            this._container = new Container();
            this._lockObject = new object();
            this._task = null;
            this.CreateProgressDlg(caption, isShowButton);
        }

        public ModalRunnerDlg(string caption) : this(caption, true)
        {
            
        }
        public Container Container => this._container;

        public TaskWorkerBase Task
        { 
            get => _task;
            // The click handler reads _task when it runs, not when it is attached, so it aborts
            // whichever task is assigned at that moment. If the user answers No, the task keeps
            // running and the dialog stays open.
            set
            {
                _task = value;
                if (_btCancel != null)
                {
                    _btCancel.Click += (a, b) =>
                    {
                        MessageBox.Show($"Вы действительно хотите прервать выполнение задачи?", "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, 
                            (sndr1, ev1) => 
                            {
                                if (ev1 == DialogResult.Yes)
                                {
                                    if (_task != null)
                                    {
                                        _task.Abort();
                                    }
                                    this.CloseDialog();
                                }
                            });
                    };
                }
            }
        }

        private void CreateProgressDlg(string caption, bool isShowButton)
        {
            // Only the combination of no button and an empty or null caption selects the compact
            // transparent layout. A caption alone still gets the full layout.
            bool isOnly = !isShowButton && String.IsNullOrEmpty(caption);
            var controls = MainActivity.BaseControl;

            View view = LayoutInflater.From(MainActivity.Instance).Inflate(isOnly ? Resource.Layout.ProgressDlgOnlyLayout : Resource.Layout.ProgressDlgLayout, null);
            if (isOnly)
            {
                view.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
            else
            {
                view.SetBackgroundColor(Android.Graphics.Color.White);
            }

            if (!isOnly)
            {
                _btCancel = view.FindViewById<Button>(Resource.Id.btCancelOperation);
                if (isShowButton)
                {
                    controls.SetAndroidButtonAtributes(_btCancel, true, false);
                    var height = controls.GetPxSize(controls.MinSizeButton);
                    _btCancel.LayoutParameters.Height = height;
                }
                else
                {
                    // Invisible keeps the button's space in the layout, so the full layout keeps
                    // the same shape as when the button is shown.
                    _btCancel.Visibility = ViewStates.Invisible;
                }

                _textOp = view.FindViewById<TextView>(Resource.Id.textViewOperation);
                _textOp.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)(controls.MinSizeEdit * 0.6));
                _textOp.SetTextColor(BaseControl.TextColor.ToAndroid());
                _textOp.Text = caption;
            }

            // Устанавливаем цвет для ProgressBar
           ProgressBar progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBarOperation);
           AndroidWidgetDlg.SetProgressBarColor(progressBar);
            // Sizes the spinner as a square from the smaller quarter of the screen. For a 400 by
            // 800 screen, the quarters are 100 and 200, so 100 is converted by GetPxSize and used
            // for both sides.
            int minWidth = controls.GetPxSize(controls.ScreenWidth / 4);
            int minHeight = controls.GetPxSize(controls.ScreenHeight / 4);
            var size = Math.Min(minWidth, minHeight);
            progressBar.LayoutParameters.Width = size;
            progressBar.LayoutParameters.Height = size;

            AlertDialog.Builder builder1 = new AlertDialog.Builder(MainActivity.Instance);
            _dialog = builder1.Create();
            // Back presses and outside touches cannot close the dialog, so only CloseDialog or the
            // cancel confirmation dismisses it.
            _dialog.SetCancelable(false);
            _dialog.SetCanceledOnTouchOutside(false);

            _dialog.Show();
            // The custom view replaces the builder's default content after the dialog has been
            // shown.
            _dialog.SetContentView(view);
            var win = _dialog.Window;
            win.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
        }

        /// <summary>
        /// Needs the full layout, meaning a caption or a button, because _textOp is only assigned
        /// there.
        /// </summary>
        public void SetOperation(string caption)
        {
            _textOp.Text = caption;
        }

        public void CloseDialog()
        {
            lock (_lockObject)
            {
                if (this._dialog != null)
                {
                    this._dialog.Dismiss();
                    // Clearing the fields makes repeated calls do nothing.
                    this._dialog = null;
                }
                if (this._container != null)
                {
                    this._container.Dispose();
                    this._container = null;
                }
            }
        }

    }
}
