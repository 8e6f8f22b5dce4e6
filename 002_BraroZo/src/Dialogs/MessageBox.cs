/*
 * Builds and shows a non-cancelable Android dialog from the DialogMessage layout that acts as a
 * desktop-style message box. It styles the caption and text, maps the button set onto two fixed
 * buttons, sets an icon and plays a sound for two icon kinds. The pressed button is reported
 * through selectEvent. Show returns as soon as the dialog is on screen, so the choice is only
 * known when the callback fires after dismissal. The shorter overloads funnel into the full one.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Xamarin.Essentials;
using BraroZo.Controls;
using Xamarin.Forms.Platform.Android;
using BraroZo.Core;

namespace BraroZo.Dialogs
{
    public static class MessageBox
    {
        public static void Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, int defaultButtonIdx, EventHandler<DialogResult> selectEvent)
        {
            var bc = MainActivity.BaseControl;
            // Both click handlers capture this. It stays None when buttons is neither OK nor
            // YesNo, and in that case None is what the callback receives.
            var result = DialogResult.None;

            // inflate layout
            var layout = LayoutInflater.From(MainActivity.Instance).Inflate(Resource.Layout.DialogMessage, null);

            layout.SetBackgroundColor(Android.Graphics.Color.White);

            // layout content
            layout.FindViewById<LinearLayout>(Resource.Id.bounds).SetBackgroundColor(BaseControl.ColorMustard.ToAndroid());
            layout.FindViewById<LinearLayout>(Resource.Id.inner).SetBackgroundColor(Android.Graphics.Color.White);

            // Текст
            var tText = layout.FindViewById<TextView>(Resource.Id.messageTextView);
            tText.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)bc.TextHeight);
            tText.SetTextColor(BaseControl.TextColor.ToAndroid());
            tText.Text = text;

            // Caption
            var tHeader = layout.FindViewById<TextView>(Resource.Id.headerTextView);
            tHeader.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)(bc.MinSizeEdit * 0.6));
            tHeader.SetTextColor(BaseControl.TextColor.ToAndroid());
            tHeader.Text = caption;

            // Кнопки
            if (defaultButtonIdx < 0)
            {
                // A negative index means the default is picked from the button set. YesNo marks
                // Yes (index 0). OK marks the second button (index 1) because that button carries
                // the OK label. Other button sets keep the negative value, so no button is marked.
                if (buttons == MessageBoxButtons.YesNo)
                    defaultButtonIdx = 0;
                else if (buttons == MessageBoxButtons.OK)
                    defaultButtonIdx = 1;
            }

            var btnyes = layout.FindViewById<Button>(Resource.Id.buttonYes);
            bc.SetAndroidButtonAtributes(btnyes, defaultButtonIdx == 0, false, true);

            var btnno = layout.FindViewById<Button>(Resource.Id.buttonNo);
            bc.SetAndroidButtonAtributes(btnno, defaultButtonIdx == 1, false, true);

            var height = bc.GetPxSize(bc.MinSizeButton);
            btnyes.LayoutParameters.Height = height;
            btnno.LayoutParameters.Height = height;

            if (buttons == MessageBoxButtons.OK)
            {
                // In OK mode the first button is Invisible rather than Gone, so it keeps its slot
                // in the layout, and the second button carries the OK label and result.
                btnyes.Visibility = ViewStates.Invisible;
                btnno.Text = "ОК";
            }
            else if (buttons == MessageBoxButtons.YesNo)
            {
                btnyes.Text = "Да";
                btnno.Text = "Нет";
            }

            // Иконка
            var icView = layout.FindViewById<ImageView>(Resource.Id.icView);
            // Only Hand and Exclamation play a sound. Question and Asterisk just set an image, and
            // any other value leaves the image view as the layout defines it.
            if (icon == MessageBoxIcon.Hand)
            {
                icView.SetImageResource(Resource.Drawable.Error32);

                ServiceFunc.PlayError();
            }
            else if (icon == MessageBoxIcon.Exclamation)
            {
                icView.SetImageResource(Resource.Drawable.Warning32);

                ServiceFunc.PlayWarning();
            }
            else if (icon == MessageBoxIcon.Question)
                icView.SetImageResource(Resource.Drawable.Question32);
            else if (icon == MessageBoxIcon.Asterisk)
                icView.SetImageResource(Resource.Drawable.Information32);

            // create dialog
            var dialog = new AlertDialog.Builder(MainActivity.Instance).Create();
            // Neither the back button nor an outside tap closes the dialog, so it ends only
            // through a button press.
            dialog.SetCancelable(false);
            dialog.SetCanceledOnTouchOutside(false);
            dialog.Show();
            dialog.SetContentView(layout);

            // нажатие на кнопку да
            btnyes.Click += delegate
            {
                if (buttons == MessageBoxButtons.YesNo)
                    result = DialogResult.Yes;

                // The dialog is dismissed before the callback runs, so the handler runs with this
                // dialog already gone. The sender is always null.
                dialog.Dismiss();

                if (selectEvent != null)
                    selectEvent(null, result);
            };

            // Нажатие на кнопку нет
            btnno.Click += delegate
            {
                // The same button means OK in OK mode and No in YesNo mode.
                if (buttons == MessageBoxButtons.OK)
                    result = DialogResult.OK;
                else if (buttons == MessageBoxButtons.YesNo)
                    result = DialogResult.No;

                dialog.Dismiss();

                if (selectEvent != null)
                    selectEvent(null, result);
            };
        }

        public static void Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, EventHandler<DialogResult> selectEvent)
        {
            // -1 lets the full overload choose the default button.
            Show(text, caption, buttons, icon, -1, selectEvent);
        }

        public static void Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // With no callback, the result is discarded.
            Show(text, caption, buttons, icon, null);
        }
    }
}
