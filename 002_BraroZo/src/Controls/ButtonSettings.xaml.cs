/*
 * A rounded settings button: a click notifies Clicked subscribers, runs ClickedCommand, then opens
 * a modal SetupDlg unless one is already open. Closing the dialog pops it, clears the stored
 * reference and asks MainModel, if set, to refresh its settings. The shape is styled once in the
 * constructor and made pill-shaped whenever the height changes.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonSettings : ContentView
    {
        /// <summary>
        /// Registered under the name ClickedCommand with a null default, so OnClicked skips Execute
        /// until a command is bound.
        /// </summary>
        public static readonly BindableProperty ClickedProperty = BindableProperty.Create("ClickedCommand", typeof(ICommand), typeof(ButtonSettings), null);
        public static readonly BindableProperty MainModelProperty = BindableProperty.Create("MainModel", typeof(MainModel), typeof(ButtonSettings), null,
                                                                                            propertyChanged: (bindable, oldVal, newVal) =>
                                                                                            {
                                                                                                ((ButtonSettings)bindable).MainModel = (MainModel)newVal;
                                                                                            });

        /// <summary>
        /// Holds the open dialog; a non-null value means a dialog is showing, which stops
        /// ShowSettings from pushing another.
        /// </summary>
        private Dialogs.SetupDlg _dlgSetup;

        public event EventHandler Clicked;
        public MainModel MainModel
        {
            get { return (MainModel)GetValue(MainModelProperty); }
            set { SetValue(MainModelProperty, value); }
        }
        private BaseControl BaseControl { get { return MainActivity.BaseControl; } }

        /// <summary>
        /// Runs in a fixed order: subscribers are notified first, then the command runs, then the
        /// dialog opens.
        /// </summary>
        private void OnClicked(EventArgs e)
        {
            Clicked?.Invoke(this, e);
            ClickedCommand?.Execute(null);
            ShowSettings();
        }
        private void OnClick(object sender, EventArgs e)
        {
            OnClicked(e);
        }
        public ICommand ClickedCommand
        {
            get { return (ICommand)GetValue(ClickedProperty); }
            set { SetValue(ClickedProperty, value); }
        }
        public ButtonSettings()
        {
            InitializeComponent();
            fBorder.BorderColor = BaseControl.SettingsColor;
            fBorder.BackgroundColor = BaseControl.SettingsColor;
            fBorder.Padding = (lInfo.FontSize / 2);
            lInfo.TextColor = BaseControl.ColorDarkGray;
            // Initial radius before layout, e.g. a MinSizeButton of 40 gives 13; OnSizeChanged
            // replaces it once a height is known.
            fBorder.CornerRadius = Convert.ToInt32(BaseControl.MinSizeButton / 3);

            SizeChanged += OnSizeChanged;
        }
        private void OnSizeChanged(object sender, EventArgs e)
        {
            // Skips heights of zero or less, as seen before layout, so the radius only comes from
            // a real size; a height of 40 gives a radius of 20, fully rounded ends.
            if (Height > 0)
            {
                fBorder.CornerRadius = (float)Height / 2;
            }
        }
        private void ShowSettings()
        {
            if (_dlgSetup is null)
            {
                _dlgSetup = new Dialogs.SetupDlg(true, new EventHandler((sndr, res) =>
                {
                    // Pops the dialog and clears the field so the next click can open a fresh one.
                    Navigation.PopModalAsync();
                    _dlgSetup = null;
                    if (MainModel != null)
                    {
                        MainModel.RefreshSettings();
                    }
                }));

                Navigation.PushModalAsync(_dlgSetup);
            }
        }
    }
}
