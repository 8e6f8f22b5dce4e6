/*
 * Lays out a task card whose child sizes come from shared sizing values, the font size of lPos and
 * the width of the card's frame, and re-raises taps as its own event. The constructor sets fixed
 * heights, paddings, corner radii, margins and colours, then subscribes to SizeChanged. Once the
 * frame has a width, the handler gives cClock, lNum and lWaiting fixed fractions of it. OnClick
 * forwards a tap to the public Clicked event with this card as sender.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Controls
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskCardView : ContentView
    {

        #region public_events
        public event EventHandler Clicked;
        #endregion

        #region public_func
        public TaskCardView()
        {
            InitializeComponent();

            ControlFrame.HeightRequest = BaseControl.MinSizeButton * 3;

            // Padding scales with the text size of lPos, with only half of it on the right side.
            fBorder.Padding = new Thickness(lPos.FontSize, lPos.FontSize, lPos.FontSize / 2, lPos.FontSize);
            fBorder.CornerRadius = (float)(BaseControl.MinSizeButton / 4.0);


            fPos.HeightRequest = BaseControl.MinSizeEdit;
            fPos.WidthRequest = BaseControl.MinSizeEdit;
            fPos.Padding = 0;
            fPos.CornerRadius = (float)lPos.FontSize * 2;

            lType.Margin = new Thickness(lPos.FontSize, 0, lPos.FontSize, lPos.FontSize / 2);
            lComment.Margin = new Thickness(lPos.FontSize, 0, lPos.FontSize, 0);

            lNum.Margin = new Thickness(0, lPos.FontSize, 0, -lPos.FontSize / 2);

            lNum.TextSizeIndex = 5;
            lNum.TextColor = BaseControl.EditColor;
            lNum.BackgroundColor = BaseControl.NumColor;

            SizeChanged += OnSizeChanged;
        }
        #endregion


        #region private_func

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // Before the first layout the width is not yet positive, so the widths are only set
            // once it is.
            if (ControlFrame.Width > 0)
            {
                fBorder.HeightRequest = BaseControl.MinSizeButton * 2 - lPos.FontSize;
                fBorder.MinimumHeightRequest = BaseControl.MinSizeButton * 2 - lPos.FontSize;

                fPos.HeightRequest = BaseControl.MinSizeEdit;
                fPos.MinimumWidthRequest = BaseControl.MinSizeEdit;
                fPos.WidthRequest = BaseControl.MinSizeEdit;

                // With a frame 400 wide, cClock gets 120, lNum 60 and lWaiting 100.
                cClock.MinimumWidthRequest = ControlFrame.Width * 0.30;
                cClock.WidthRequest = ControlFrame.Width * 0.30;

                lNum.WidthRequest = ControlFrame.Width * 0.15;
                lNum.MinimumWidthRequest = ControlFrame.Width * 0.15;

                lWaiting.WidthRequest = ControlFrame.Width * 0.25;
                lWaiting.MinimumWidthRequest = ControlFrame.Width * 0.25;
            }
        }
      

        private void OnClicked(EventArgs e)
        {
            // With no subscribers nothing is raised.
            Clicked?.Invoke(this, e);
        }

        void OnClick(object sender, EventArgs e)
        {
            OnClicked(e);
        }

        #endregion
        #region private_properties
        /// <summary>
        /// The shared sizing and colour object is read from MainActivity on each access.
        /// </summary>
        private BaseControl BaseControl => MainActivity.BaseControl;
        #endregion
    }
}
