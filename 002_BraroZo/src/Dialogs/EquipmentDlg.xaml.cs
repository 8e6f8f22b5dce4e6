/*
 * Equipment settings page. The constructor stores the shared model, passes it to the btPrinter and
 * btElPrice controls and colours the header. The hardware back key and the back button both call
 * the caller's handler with false and leave closing the page to that handler.
 */
using BraroZo.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentDlg : ContentPage
    {
        private MainModel _model;
        private EventHandler<bool> _onEquipmentHandler;

        private BaseControl BaseControl { get { return MainActivity.BaseControl; } }

        public Thickness LeftMargin2 { get { return new Thickness(BaseControl.GetTextSizeByIndex(3) / 2, BaseControl.MinSizeEdit / 9, BaseControl.MinSizeEdit / 3, BaseControl.MinSizeEdit / 9); } } // Отступ слева

        public MainModel MainModel { get { return _model; } }

        public EquipmentDlg(MainModel model, EventHandler<bool> onEquipmentHandler)
        {
            _model = model;
            _onEquipmentHandler = onEquipmentHandler;
            InitializeComponent();

            // These assignments use controls created by InitializeComponent, so they must come
            // after it.
            btPrinter.MainModel = model;
            btElPrice.MainModel = model;

            TopStack.BackgroundColor = BaseControl.HeadProcColor;
            btBack.BackgroundColor = Color.Transparent;
        }

        protected override bool OnBackButtonPressed()
        {
            _onEquipmentHandler.Invoke(null,false);
           // Returning true cancels the default back navigation, so the page closes only if the
           // handler closes it.
           return true;
        }

        private void OnBack(object sender, EventArgs e)
        {
            _onEquipmentHandler.Invoke(null, false);
        }
    }


}
