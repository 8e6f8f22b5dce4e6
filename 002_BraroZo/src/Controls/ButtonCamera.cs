/*
 * A round image button that starts a camera barcode scan through the shared MainActivity. It hands
 * each non-empty result to a handler registered with SetScanEvent. Its size, colors and image come
 * from the shared BaseControl.
 */
using System;
using BraroZo.Core;
using Xamarin.Forms;
using BraroZo.Controls;
using BraroZo.Dialogs;

namespace BraroZo.Controls
{
    public class ButtonCamera : ButtonIcon
    {
        #region base control
        /// <summary>
        /// Reads MainActivity.BaseControl on every access, so that object must exist before a
        /// ButtonCamera is constructed.
        /// </summary>
        BaseControl BaseControl { get { return MainActivity.BaseControl; } }
        #endregion

        EventHandler<string> _eventHandler;

        public ButtonCamera()
        {
            // BorderWidth is 1 only on phone-sized screens, so the image is chosen by device
            // class.
            ImageSource = (BaseControl.BorderWidth == 1) ? "CameraScan2.png" : "CameraScan1.png";
            // Visibility is fixed when the button is built from the activity's IsScanCamera
            // setting.
            IsVisible = MainActivity.Instance.IsScanCamera;
            WidthRequest = 1.5 * BaseControl.MinSizeButton;
            HeightRequest = 1.5 * BaseControl.MinSizeButton;
            BackgroundColor = BaseControl.ButtonScan;
            CornerRadius = Convert.ToInt32(BaseControl.MinSizeButton / 2.0);
            BorderColor = BaseControl.ButtonScanBorder;
            BorderWidth = 1;
            Clicked += OnClicked;
        }
        private void OnClicked(object sender, EventArgs e)
        {
            OnClick();
        }

        /// <summary>
        /// Собитие на считывание данных с камеры
        /// </summary>
        /// <param name="eventHandler"></param>
        public void SetScanEvent(EventHandler<string> eventHandler)
        {
            _eventHandler = eventHandler;
        }

        public void OnClick()
        {
            try
            {
                GalvorioHMSBC();
            }
            catch (Exception)
            {
                MessageBox.Show("Ошибка чтения штрихкода", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        public void GalvorioHMSBC()
        {
            MainActivity.Instance.GalvorioHMSBC((sndr, val) =>
            {
                // A scan that returns null or empty text, or a scan made before a handler is set,
                // is ignored. The handler gets this button as sender.
                if (!string.IsNullOrEmpty(val) && _eventHandler != null)
                    _eventHandler(this, val);
            });
        }
    }
}
