/*
 * Renders one journal row as a Xamarin.Forms card. The constructor styles its frames and labels
 * from colors and sizes held by MainActivity.BaseControl and splits the row height from
 * ShellPageProc.LogRowHeight into bands. OnClick forwards a tap to the public Clicked event. When
 * the card is resized while the check frame is visible, the grid is narrowed to leave room for
 * that frame.
 */
using BraroZo.Dialogs;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Controls
{
    /// <summary>
    /// Контрол отображения строки Журнала
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogCardView : ContentView
    { // создаем событие
        #region Поля
        /// <summary>
        /// Expression-bodied, so MainActivity.BaseControl is read anew on every access rather than
        /// cached.
        /// </summary>
        private BaseControl BaseControl => MainActivity.BaseControl;
        #endregion
        public event EventHandler Clicked;

        // Объявление события

        #region Конструкторы
        public LogCardView()
        {
            InitializeComponent();
            LeftFrame.BackgroundColor = BaseControl.EditColor;
            RightFrame.BackgroundColor = BaseControl.TaskCardColor;

            lBC.TextColor = BaseControl.ColorMustard;
            lArticle.TextColor = BaseControl.HeadProcColor;
            lDate.TextColor = BaseControl.HeadProcColor;


            // Integer division truncates the bands: a height of 90 gives 22, 45 and 22, totalling
            // 89, which matches the frame height of 90 - 1.
            int lRowHeight = Dialogs.ShellPageProc.LogRowHeight;

            ControlFrame.HeightRequest = lRowHeight - 1;
            ControlFrame.BackgroundColor = BaseControl.EditColor;
            layBC.HeightRequest = lRowHeight / 4;
            lTitle.HeightRequest = lRowHeight / 2;
            layArticle.HeightRequest = lRowHeight / 4;

            lDate.Margin = new Thickness(BaseControl.MinSizeEdit, 0, 0, 0);
            LeftFrame.Padding = new Thickness(BaseControl.MinSizeEdit / 5, 0, 0, 0);

            lScanQ.TextColor = BaseControl.HeadProcColor;
            lScanQ.Margin = new Thickness(BaseControl.MinSizeEdit / 6, 0, 0, 0);
            lScanQVal.Margin = new Thickness(BaseControl.MinSizeEdit / 6, 0, 0, 0);
            lScanQVal.BackgroundColor = BaseControl.BgrdProcParamColor;

            lAllQ.TextColor = BaseControl.HeadProcColor;
            lAllQ.Margin = new Thickness(BaseControl.MinSizeEdit / 6, 0, 0, 0);
            lAllQVal.Margin = new Thickness(BaseControl.MinSizeEdit / 6, 0, 0, 0);
            lAllQVal.BackgroundColor = BaseControl.BgrdProcParamColor;


            // Setting the same value as both width and minimum width keeps the two quantity labels
            // equally wide and stops them shrinking below 1.7 × MinSizeEdit.
            lAllQVal.WidthRequest = 1.7 * BaseControl.MinSizeEdit;
            lScanQVal.WidthRequest = 1.7 * BaseControl.MinSizeEdit;

            lAllQVal.MinimumWidthRequest = 1.7 * BaseControl.MinSizeEdit;
            lScanQVal.MinimumWidthRequest = 1.7 * BaseControl.MinSizeEdit;

            
            this.SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {

            // Width stays at -1 until the first layout pass, so the check skips sizing before a
            // real width exists.
            if (ControlFrame.Width > 0 && IsCheckBox)
            {
                // делаем задел по ширине 

                ControlGrid.WidthRequest = ControlFrame.Width - BaseControl.MinSizeEdit;
                CheckFrame.WidthRequest = BaseControl.MinSizeEdit;
            }
        }

        #endregion

        #region Методы

        private void OnClicked(EventArgs e)
        {
            // Проверяем, есть ли подписчики
            Clicked?.Invoke(this, e);
            // Если есть, то они обрабатывают событие
        }
        #endregion

        #region Обработчики событий
        private void OnClick(object sender, EventArgs e)
        {
            // The original sender is dropped; subscribers always receive this card as sender.
            OnClicked(e);
        }
        #endregion

        /// <summary>
        /// The check frame's visibility doubles as the flag, and a change to it only resizes the
        /// grid on the next SizeChanged.
        /// </summary>
        protected bool IsCheckBox
        {
            get => CheckFrame.IsVisible;
            set => CheckFrame.IsVisible = value;
        }
    }
}
