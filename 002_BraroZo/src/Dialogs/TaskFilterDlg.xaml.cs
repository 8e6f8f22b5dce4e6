/*
 * Lets the user edit the stored task filter on a dialog page. The constructor loads the filter
 * from user settings, gives the same object to the date and type controls, and refreshes the count
 * badge whenever either raises FilterChanged. Either back path saves the filter and calls the
 * supplied handler with a null sender and false.
 */
using BraroZo.Controls;
using BraroZo.Objects;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskFilterDlg : ContentPage
    {
        EventHandler<bool> _onFilterHandler;
        TaskFilter _taskFltr;
        BaseControl BaseControl { get { return MainActivity.BaseControl; } }

        public TaskFilterDlg(EventHandler<bool> onFilterHandler)
        {
            _onFilterHandler = onFilterHandler;
            _taskFltr = UserSettings.UserSettings.GetTaskFilter();
            InitializeComponent();

            btBack.BackgroundColor = Color.Transparent;
            fBorder.BackgroundColor = BaseControl.HeadTaskColor;
            TopStack.BackgroundColor = BaseControl.HeadTaskColor;
            // Padding follows the reset label's font size and the corner radius is twice it,
            // truncated to int; a 14.5 font gives padding 14.5 and radius 29.
            fBorder.Padding = lReset.FontSize;
            fBorder.CornerRadius = Convert.ToInt32(lReset.FontSize * 2);
            
            BodyStack1.BackgroundColor = BaseControl.BorderNoActive;

            SetFilter();

            btDate.FilterChanged += OnFilterChanged;
            btType.FilterChanged += OnFilterChanged;

            btBack.ImageSource = BaseControl.BorderWidth == 1 ? "BackWS.png" : "BackW.png";
        }

        void SetFilter()
        {
            btDate.TaskFilter = _taskFltr;
            btType.TaskFilter = _taskFltr;

             SetFilterCount();
        }

        void OnResetFilter(object sender, EventArgs e)
        {
            // Reset changes the shared filter in place, so SetFilter hands it to both controls
            // again and recounts.
            _taskFltr.Reset();
            SetFilter();
        }

        protected override bool OnBackButtonPressed()
        {
            UserSettings.UserSettings.SetTaskFilter(_taskFltr);
            _onFilterHandler(null, false);
            // Returning true marks the back press as handled, so Xamarin.Forms skips its default
            // navigation.
            return true;
        }

        void OnBack(object sender, EventArgs e)
        {
            UserSettings.UserSettings.SetTaskFilter(_taskFltr);
            _onFilterHandler(null, false);
        }

        void OnFilterChanged(object sender, EventArgs e)
        {
            SetFilterCount();
        }

        public void SetFilterCount()
        {
            ResetFilterFrame.IsVisible = _taskFltr.Count > 0;
            
            lFilterQt.IsVisible = _taskFltr.Count > 0;
            lFilterQt.Text = _taskFltr.Count.ToString();
        }
    }
}
