/*
 * Shows a start page whose greeting, background colour and image follow the local time of day. The
 * constructor sets the title and calls SetTimeOfDay, which gets a greeting prefix and a colour
 * from GetTimeOfDayData, paints both stacks and picks an image by matching the greeting text.
 * SetLogin later adds the login to that stored prefix.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShellPageStart : ContentPage
    {
        public const string PageTitle = "Start";
        private string _timeOfDay = "Добрый день ";

        public ShellPageStart()
        {
            InitializeComponent();
            
            Title = PageTitle;
            SetTimeOfDay();
        }

        public void SetLogin(string login)
        {
            // The prefix ends with a space, so the login appears as a separate word.
            lbInfo.Text = $"{_timeOfDay}{login}";
        }

        public static Color GetTimeOfDayData(out string timeOfDay)
        {
            // Добрый день
            timeOfDay = "Добрый день ";
            var baseColorTitle = Color.FromRgb(153, 217, 234);
            var time = DateTime.Now;
            var midnight = time.Date;
            // Minutes since local midnight; for example, 7:30 gives 450, which falls in the
            // morning branch.
            TimeSpan ts = time - midnight;
            // Lower bounds are exclusive, so exactly 5:00 (300) counts as night and exactly 11:00
            // (660) counts as morning.
            if (ts.TotalMinutes is > 5 * 60 and <= 11 * 60) //5:00-11:00
            {
                timeOfDay = "Доброе утро ";
                baseColorTitle = Color.FromRgb(0, 255, 255);
            }
            else if (ts.TotalMinutes > 23 * 60 || ts.TotalMinutes <= 5 * 60) //23:00->5:00
            {
                timeOfDay = "Доброй ночи ";
                baseColorTitle = Color.FromRgb(63, 72, 204);
            }
            else if (ts.TotalMinutes > 11 * 60 && ts.TotalMinutes <= 16 * 60) //11:00->16:00
            {
                timeOfDay = "Добрый день ";
                baseColorTitle = Color.FromRgb(153, 217, 234);
            }
            else //16:++
            {
                timeOfDay = "Добрый вечер ";
                baseColorTitle = Color.FromRgb(0, 162, 232);
            }
            return baseColorTitle;
        }
        private void SetTimeOfDay()
        {
            var baseColorTitle = GetTimeOfDayData(out _timeOfDay);
            TitleStack.BackgroundColor = baseColorTitle;
            MainStack.BackgroundColor = baseColorTitle;

            // These must match GetTimeOfDayData's strings exactly, trailing space included, or no
            // image is set.
            if (_timeOfDay == "Доброй ночи ")
            {
                ImageDay.Source = "Night.png";
            }
            else if (_timeOfDay == "Добрый день ")
            {
                ImageDay.Source = "Day.png";
            }
            else if (_timeOfDay == "Доброе утро ")
            {
                ImageDay.Source = "Morning.png";
            }
            else if (_timeOfDay == "Добрый вечер ")
            {
                ImageDay.Source = "Evning.png";
            }
        }

    }
}
