/*
 * Builds a log row card whose colors and sizes come from a shared BaseControl reached through
 * MainActivity, with its height tied to the shell page's log row height. A size-change handler
 * narrows the control grid to leave room for the check frame only while that frame is visible, and
 * taps are re-raised as Clicked.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogCardViewLight : ContentView
    {
        /// <summary>
        /// Each access reads MainActivity.BaseControl again.
        /// </summary>
        private BaseControl BaseControl => MainActivity.BaseControl;
        public LogCardViewLight()
        {
            InitializeComponent();
            LeftFrame.BackgroundColor = BaseControl.EditColor;

            RightFrame.BackgroundColor = BaseControl.TaskCardColor;

            lBC.TextColor = BaseControl.ColorMustard;
            lDate.TextColor = BaseControl.HeadProcColor;
            // Example: a row height of 100 gives the control frame 99 and each top layout 25.
            var h = Dialogs.ShellPageProc.LogRowHeight;
            ControlFrame.HeightRequest = h - 1;
            ControlFrame.BackgroundColor = BaseControl.EditColor;
            layBC.HeightRequest = h / 4;
            layArticle.HeightRequest = h / 4;
            lDate.Margin = new Thickness(BaseControl.MinSizeEdit, 0, 0, 0);

            LeftFrame.Padding = new Thickness(BaseControl.MinSizeEdit / 5, 0, 0, 0);

            lScanQVal.Margin = new Thickness(BaseControl.MinSizeEdit / 6, 0, 0, 0);

            lScanQVal.BackgroundColor = BaseControl.BgrdProcParamColor;
            lScanQVal.WidthRequest = 1.7 * BaseControl.MinSizeEdit;
            lScanQVal.MinimumWidthRequest = 1.7 * BaseControl.MinSizeEdit;
            SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, System.EventArgs e)
        {
            // Width stays unset before the first layout, so sizing waits for a positive width.
            if (ControlFrame.Width > 0 && IsCheckBox)
            {
                ControlGrid.WidthRequest = ControlFrame.Width - BaseControl.MinSizeEdit;
                CheckFrame.WidthRequest = BaseControl.MinSizeEdit;
            }
        }

        public event System.EventHandler Clicked; 
        private void OnClicked(System.EventArgs e)
        {
            // если есть подписчик - пусть обработает событие
            Clicked?.Invoke(this, e);
        }

        void OnClick(object sender, System.EventArgs e)
        {
            OnClicked(e);
        }

        /// <summary>
        /// The check frame's visibility doubles as the check-box mode flag; changing it takes
        /// effect on the next size change.
        /// </summary>
        protected bool IsCheckBox
        {
            get => CheckFrame.IsVisible;
            set => CheckFrame.IsVisible = value;
        }

    }
}
