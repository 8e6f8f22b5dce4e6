/*
 * Shows a date and an optional time in a rounded frame whose icon and colours depend on an alarm
 * state. TextDate and TextTime only update the two labels. Alarm re-runs SetData with the labels'
 * current text, so it restyles the clock without changing what it shows. SetData first puts every
 * colour back to its default and then applies the state's changes, so moving from OverDue back to
 * another state clears the alert look.
 */
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Clock : ContentView
    {
        /// <summary>
        /// Colours are read from the shared instance held by MainActivity each time they are used.
        /// </summary>
        private BaseControl BaseControl => MainActivity.BaseControl;

        public static readonly BindableProperty TextDateProperty = BindableProperty.Create(
            propertyName: "TextDate",
            returnType: typeof(string),
            declaringType: typeof(Clock),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                   var control = (Clock)bindable;
                    // Only the text changes here; the colours keep whatever the last SetData call
                    // set.
                    control.lInfo.Text = (string)newVal;
               
            });

       public static readonly BindableProperty TextTimeProperty = BindableProperty.Create(
           propertyName: "TextTime",
           returnType: typeof(string),
           declaringType: typeof(Clock),
           defaultValue: default(string),
           defaultBindingMode: BindingMode.OneWay,
           propertyChanged: (bindable, oldVal, newVal) =>
           {
               var control = (Clock)bindable;
               
               // A null, empty or whitespace-only time hides the second label; its text is still
               // assigned below.
               if (string.IsNullOrWhiteSpace((string)newVal))
               {
                    control.lInfo1.IsVisible = false;
               }
               else {
                    control.lInfo1.IsVisible = true;
               }
               control.lInfo1.Text = (string)newVal;        

           });

        public static readonly BindableProperty AlarmProperty = BindableProperty.Create(
           propertyName: "Alarm",
           returnType: typeof(AlarmTask),
           declaringType: typeof(Clock),
           defaultValue: AlarmTask.Uknown,
           defaultBindingMode: BindingMode.OneWay,
           propertyChanged: (bindable, oldVal, newVal) =>
           {
               var control = (Clock)bindable;
               var state = (AlarmTask)newVal;
               // Passing the labels' own text back in means only the icon, colours and time
               // visibility change; SetData runs only when Alarm changes value.
               control.SetData(state,control.lInfo.Text, control.lInfo1.Text);
           });

        public Clock()
        {
            InitializeComponent();
            // Sizes follow the date font: a FontSize of 16 gives a corner radius of 8 and a
            // padding of 2.
            fBorder.CornerRadius = (float)this.lInfo.FontSize / 2;
            fBorder.Padding = this.lInfo.FontSize / 8;
        }

        public string TextDate
        {
            get { return this.GetValue<string>(TextDateProperty); }
            set { SetValue(TextDateProperty, value); }
        }

        public string TextTime {
            get { return this.GetValue<string>(TextTimeProperty); }
            set { SetValue(TextTimeProperty, value); }
        }

        public AlarmTask Alarm
        {
            get { return this.GetValue<AlarmTask>(AlarmProperty); }
            set { SetValue(AlarmProperty, value); }
        }
        public void SetData(AlarmTask alarm,string textDate, string textTime)
        {
            // Unlike the TextTime handler, whitespace-only textTime keeps the second line visible
            // here.
            this.lInfo1.IsVisible = !string.IsNullOrEmpty(textTime);

            // Defaults for all states come first, so each branch below only overrides what
            // differs.
            this.iImage.Source = "Clock1.png";

            this.lInfo.TextColor = BaseControl.ColorDarkGray;
            this.lInfo1.TextColor = BaseControl.ColorDarkGray;
            this.fBorder.BackgroundColor = BaseControl.EditColor;
            this.fBorder.BorderColor = BaseControl.BorderClock;
            this.lInfo.Text = textDate;
            this.lInfo1.Text = textTime;

            // Today keeps the normal icon and background but turns both texts and the border to
            // the alert colour.
            if (alarm == AlarmTask.Today)
            {
                this.lInfo.TextColor = BaseControl.AlertColor;
                this.lInfo1.TextColor = BaseControl.AlertColor;
                this.fBorder.BorderColor = BaseControl.AlertColor;
            }
            else if(alarm == AlarmTask.OverDue)
            {
                // OverDue fills the frame with the alert colour and swaps the icon. The date
                // switches to the edit colour so it stays readable, while the time label keeps the
                // dark grey.
                this.iImage.Source = "Clock2.png";

                this.lInfo.TextColor = BaseControl.EditColor;

                this.fBorder.BackgroundColor = BaseControl.AlertColor;
                this.fBorder.BorderColor = BaseControl.AlertColor;
            }
            else if (alarm == AlarmTask.NotSet)
            {
                // NotSet only greys the background; Uknown and any other value keep the defaults.
                this.fBorder.BackgroundColor = BaseControl.BtDisableColor;
                this.fBorder.BorderColor = BaseControl.BorderClock;
            }

            
        }
    }


}
