/*
 * Implements a rounded button that, when tapped, notifies listeners and then opens a modal
 * printer-selection dialog for the bound MainModel. A tap goes from OnClick to OnClicked, which
 * raises the Clicked event, runs ClickedCommand and then calls ShowSettings. The _dlgPrinter field
 * keeps at most one dialog open from this control until the dialog's callback closes it.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Controls 
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ButtonPrinter : ContentView
	{
        /// <summary>
        /// Non-null while a dialog is shown, so ShowSettings ignores further taps until the
        /// dialog's callback resets it to null.
        /// </summary>
        private Dialogs.SelectPrinterDlg _dlgPrinter = null;

        public static readonly BindableProperty ClickedProperty = BindableProperty.Create(propertyName: "ClickedCommand",
                                                                    returnType: typeof(ICommand),
                                                                    declaringType: typeof(ButtonSettings),
                                                                    defaultValue: null, 
                                                                    defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty MainModelProperty = BindableProperty.Create(propertyName: "MainModel",
                                                                    returnType: typeof(MainModel),
                                                                    declaringType: typeof(ButtonSettings),
                                                                    defaultValue: default(MainModel),
                                                                    defaultBindingMode: BindingMode.OneWay,
                                                                    propertyChanged: (bindable, oldVal, newVal) =>
                                                                    {
                                                                        ((ButtonPrinter)bindable).MainModel = (MainModel)newVal;
                                                                    });

        public MainModel MainModel
        {
            get { return (MainModel)GetValue(MainModelProperty); }
            set {
                SetValue(MainModelProperty, value);
            }
        }

        /// <summary>
        /// The constructor reads colours and sizes from this shared object, so
        /// MainActivity.BaseControl must be set before any ButtonPrinter is created.
        /// </summary>
        BaseControl BaseControl
        { get { return MainActivity.BaseControl; } }


        public ButtonPrinter()
        {
            InitializeComponent();

           
            fBorder.BorderColor = BaseControl.SettingsColor;
            fBorder.BackgroundColor = BaseControl.SettingsColor;

            // Padding is half the label's font size; for example, a font size of 14 gives a
            // padding of 7.
            fBorder.Padding = lInfo.FontSize / 2;

            lInfo.TextColor = BaseControl.ColorDarkGray;
            // This is a provisional radius of a third of the minimum button size (45 gives 15).
            // OnSizeChanged replaces it once the height is known.
            fBorder.CornerRadius = Convert.ToInt32(BaseControl.MinSizeButton / 3);

            SizeChanged += OnSizeChanged;
        }


        
        private void OnSizeChanged(object sender, EventArgs e)
        {
            // The guard skips the non-positive height reported before layout. Half the height
            // rounds the ends fully, so a height of 40 gives a radius of 20.
            if (Height > 0)
            {
                fBorder.CornerRadius = (float)Height / 2f;
            }
        }


        /// <summary>
        /// Кнопка нажата
        /// </summary>
        public event EventHandler Clicked;


        private void OnClicked(EventArgs e)
        {
            // Listeners run first, then the command (with a null parameter), and then the dialog
            // opens.
            Clicked?.Invoke(this, e);
            ClickedCommand?.Execute(null);

            ShowSettings();
        }


        private void OnClick(System.Object sender, System.EventArgs e)
        {
            OnClicked(e);
        }


        public ICommand ClickedCommand
        {
            get { return (ICommand)(GetValue(ClickedProperty)); }
            set { SetValue(ClickedProperty, value); }
        }

        void ShowSettings()
        {
            if (_dlgPrinter == null)
            {
                // The callback ignores the bool result, so every result closes the dialog.
                _dlgPrinter = new Dialogs.SelectPrinterDlg(MainModel, new EventHandler<bool>((sndr, res) =>
                {

                    // The pop is not awaited, so the field is cleared at once and the next tap can
                    // open a new dialog.
                    Navigation.PopModalAsync();
                    _dlgPrinter = null;
                }));

                Navigation.PushModalAsync(_dlgPrinter);
            }
        }
    }
}
