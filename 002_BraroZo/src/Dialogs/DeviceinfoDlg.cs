/*
 * Displays the device information text in a page coloured from BaseControl. Both the hardware back
 * button and the on-screen back control call the supplied exit callback once, passing true.
 */
using System;
using Android.App;
using BraroZo.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace BraroZo.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceinfoDlg : ContentPage
    {
        private      SetupDlg                          _parent;
        private      EventHandler<Boolean>             _onExit;
        private      BaseControl         _baseControl   = MainActivity.BaseControl;


        public DeviceinfoDlg(SetupDlg parent, EventHandler<Boolean> onExit)
        {
            _parent = parent;
            _onExit = onExit;

            InitializeComponent();

            TopStack.BackgroundColor     = BaseControl.HeadBkgColor1;
            btBack.BackgroundColor       = BaseControl.HeadBkgColor1;
            ControlLayout.BackgroundColor= BaseControl.BtDisableColor;

            ControlLayout.BackgroundColor = BaseControl.EditColor;
            lInfo.Text                    = SetupDlg.GetDeviceInfo();
            // A BorderWidth of exactly 1 selects BackS.png, and any other width selects Back.png.
            btBack.ImageSource            = _baseControl.BorderWidth == 1 ? "BackS.png" : "Back.png";
        }

        protected override Boolean OnBackButtonPressed()
        {
            Exit();
            // Returning true stops the platform from popping the page itself, so closing the page
            // is left to the exit callback.
            return true;
        }

        void OnBack(Object sender, EventArgs e)
        {
            Exit();
        }

        private void Exit()
        {
            _onExit?.Invoke(null, true);
            // Clearing the handler after the first call means later back presses invoke nothing.
            _onExit = null;
        }
    }
}
