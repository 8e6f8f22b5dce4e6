/*
 * Page that shows one image file; its only exit is the back button, which reports the close
 * through a callback.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZoomImageDlg : ContentPage
    {
        private EventHandler<bool> _onCloseHandler;

        public ZoomImageDlg(string imagePath, EventHandler<bool> onCloseHandler)
        {
            _onCloseHandler = onCloseHandler;
            InitializeComponent();
            ImageS.Source = ImageSource.FromFile(imagePath);
        }

        protected override bool OnBackButtonPressed()
        {
            if (_onCloseHandler != null)
            {
                // The handler fires once with true and is then cleared. Returning true stops
                // Xamarin.Forms from running its own back navigation.
                _onCloseHandler(null, true);
                _onCloseHandler = null;
            }

            return true;
        }
    }
}
