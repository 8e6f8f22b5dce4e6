/*
 * A settings-coloured rounded button that, when clicked, raises its Clicked event, runs any bound
 * ClickedCommand and then opens an ElPriceDlg modally for the bound MainModel. The _dlg field is
 * the only state shared between ShowSettings and the dialog callback OnDlg. It is set when the
 * dialog is pushed and cleared when it is popped, so repeated clicks open at most one dialog at a
 * time.
 */
using System;
using Xamarin.Forms;
using BraroZo.Dialogs;

namespace BraroZo.Controls
{
    public partial class ButtonElPrice : ContentView
    {
        public static readonly BindableProperty ClickedProperty = BindableProperty.Create("ClickedCommand", typeof(System.Windows.Input.ICommand), typeof(ButtonSettings), null, BindingMode.OneWay);
        public static readonly BindableProperty MainModelProperty = BindableProperty.Create("MainModel", typeof(MainModel), typeof(ButtonSettings), null, BindingMode.OneWay, null,
               (bindable, oldVal, newVal) => { ((ButtonElPrice)bindable).MainModel = (MainModel)newVal; });

        public MainModel MainModel
        {
            get => (MainModel)GetValue(MainModelProperty);
            set => SetValue(MainModelProperty, value);
        }
        private BaseControl BaseControl => MainActivity.BaseControl;

        public event EventHandler Clicked;
        void OnClicked(EventArgs e)
        {
            Clicked?.Invoke(this, e);
            ClickedCommand?.Execute(null);
            // Runs after the event and the command, so listeners see the click before the dialog
            // is pushed.
            ShowSettings();
        }
        void OnClick(object sender, EventArgs e)
        {
            OnClicked(e);
        }
        public System.Windows.Input.ICommand ClickedCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(ClickedProperty);
            set => SetValue(ClickedProperty, value);
        }

        BraroZo.Dialogs.ElPriceDlg _dlg = null;

        public ButtonElPrice()
        {
            InitializeComponent();

            fBorder.BorderColor = BaseControl.SettingsColor;
            fBorder.BackgroundColor = BaseControl.SettingsColor;

            // Padding is half the label font size on every side; for example, 14 gives 7.
            fBorder.Padding = lInfo.FontSize / 2;
            lInfo.TextColor = BaseControl.ColorDarkGray;
            fBorder.CornerRadius = Convert.ToInt32(BaseControl.MinSizeButton / 3);

            SizeChanged += OnSizeChanged;

        }
        private void OnSizeChanged(object sender, EventArgs e)
        {
            // Replaces the constructor's radius with half the height, so a 40-high button gets 20
            // and fully rounded ends; the guard skips sizes from before layout.
            if (Height > 0) fBorder.CornerRadius = (float)Height / 2;
        }


        void ShowSettings()
        {
            if (_dlg is null)
            {
                _dlg = new BraroZo.Dialogs.ElPriceDlg(MainModel, OnDlg);
                Navigation.PushModalAsync(_dlg);
            }
        }
        void OnDlg(object sndr, bool res)
        {
            Navigation.PopModalAsync();
            _dlg = null;
        }
    }
}
