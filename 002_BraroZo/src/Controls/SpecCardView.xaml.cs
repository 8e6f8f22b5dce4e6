/*
 * Lays out a card whose colors and sizes all come from the shared BaseControl that MainActivity
 * exposes, so that object must exist before a card is built. The constructor styles the named XAML
 * elements once InitializeComponent has created them. OnClick passes its event args on to the
 * public Clicked event with this card as the sender.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpecCardView : ContentView
    {
        /// <summary>
        /// The getter reads MainActivity each time it is used and keeps no copy.
        /// </summary>
        BaseControl BaseControl { get => MainActivity.BaseControl; }
        public SpecCardView ()
		{
			InitializeComponent ();

            BackgroundColor = BaseControl.EditColor;
            RightFrame.BackgroundColor = BaseControl.TaskCardColor;

            int LogRowHeight = BraroZo.Dialogs.ShellPageProc.LogRowHeight;
            // Integer division splits the row height, so a LogRowHeight of 50 gives 37 for the
            // title and 12 for the article, and 1 unit is lost.
            lTitle.HeightRequest = LogRowHeight * 3 / 4;
            layArticle.HeightRequest = LogRowHeight / 4;
            Padding = new Thickness(BaseControl.MinSizeEdit / 5.0, 0, 0, 0);
            lAllQ.TextColor = BaseControl.HeadProcColor;
            lAllQ.Margin = new Thickness(BaseControl.MinSizeEdit / 6.0, 2, 0, 0);
            lAllQVal.Margin = new Thickness(BaseControl.MinSizeEdit / 6.0, 2, BaseControl.MinSizeEdit / 6.0, 0);
            lAllQVal.WidthRequest = 1.6 * BaseControl.MinSizeEdit;
            lAllQVal.MinimumWidthRequest = 1.6 * BaseControl.MinSizeEdit;
        
            lAllQT.TextColor = BaseControl.HeadProcColor;
            lAllQT.Margin = new Thickness(BaseControl.MinSizeEdit / 6.0, 2, 0, 0);
            lAllQTVal.Margin = new Thickness(BaseControl.MinSizeEdit / 6.0, 2, BaseControl.MinSizeEdit / 6.0, 0);
            lAllQTVal.BackgroundColor = BaseControl.BgrdProcParamColor;
            lAllQTVal.WidthRequest = 1.6 * BaseControl.MinSizeEdit;
            lAllQTVal.MinimumWidthRequest = 1.6 * BaseControl.MinSizeEdit;

        }
        private void OnClicked(EventArgs e)
        {
            // The null-conditional call skips raising the event when nothing has subscribed.
            Clicked?.Invoke(this, e);
        }
        void OnClick (object sender, System.EventArgs e)
        {
            OnClicked(e);
        }
        public event EventHandler Clicked;
    }
}
