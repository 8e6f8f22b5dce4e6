using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using BraroZo.Droid;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Console = System.Console;
using Color = Xamarin.Forms.Color;
using Button = Xamarin.Forms.Button;
using Application = Android.App.Application;
using Xamarin.Forms.Xaml;
using static Java.Util.Jar.Attributes;
using Font = Xamarin.Forms.Font;

namespace BraroZo.Controls
{
    /// <summary>
    /// Button with the app's default look taken from BaseControl. Background and text colours
    /// switch between the enabled and disabled sets whenever IsEnabled changes.
    /// </summary>
    public class ButtonEx : Button
    {
        /// <summary>
        /// Анимация применяется к кнопке или нет
        /// </summary>
        private bool _isAnimation = false;

        /// <summary>
        /// Анимация применяется к кнопке или нет
        /// </summary>
        public bool IsAnimation
        {
            get
            {
                return _isAnimation;
            }
            set
            {
                _isAnimation = value;
                OnPropertyChanged(nameof(IsAnimation));
            }
        }

        /// <summary>
        /// Базовый элемент
        /// </summary>
        private BaseControl BaseControl
        {
            get { return MainActivity.BaseControl; }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public ButtonEx()
        {
            this.BackgroundColor = BaseControl.ColorMustard;
            this.TextColor = BaseControl.BtTextColor;
            this.HeightRequest = BaseControl.MinSizeButton;
            // Half the height gives fully rounded ends. For example, a height of 40 gives a radius
            // of 20.
            this.CornerRadius = Convert.ToInt32(BaseControl.MinSizeButton / 2);
            this.FontSize = BaseControl.TextHeight;

            // Only the constructor subscribes this handler, so disabled colours follow IsEnabled
            // for the life of the button.
            PropertyChanged += ExtendedButton_PropertyChanged;
        }

        /// <summary>
        /// Обработчик изменений свойств кнопки
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExtendedButton_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsEnabled))
            {
                this.BackgroundColor = this.IsEnabled ? BaseControl.ColorMustard : BaseControl.BtDisableColor;
                this.TextColor = this.IsEnabled ? BaseControl.BtTextColor : BaseControl.TextBtDisableColor;
            }
        }

        /// <summary>
        /// Рассчитать оптимальную ширину кнопки
        /// </summary>
        /// <param name="text">Текст</param>
        /// <returns></returns>
        public double CalculateButtonWidth(string text)
        {
            if (text == null)
                text = string.Empty;

            // Text is measured in upper case with two extra wide letters added as room for
            // padding. Null or empty text therefore still measures as two letters.
            text = text.ToUpper() + "ШШ";

            Android.Graphics.Rect textBounds = new Android.Graphics.Rect();
            // This native button is only used to get a Paint at the same text size.
            // MainActivity.Instance must already exist.
            Android.Widget.Button measureButton = new Android.Widget.Button(MainActivity.Instance);
            measureButton.SetTextSize(ComplexUnitType.Sp, (float)BaseControl.TextHeight);
            measureButton.Paint.GetTextBounds(text, 0, text.Length, textBounds);

            int textWidth = textBounds.Width();

            // Converts the pixel width using the density. For example, 300 px at a Density of 2.0
            // gives 150.
            return textWidth / Android.Content.Res.Resources.System.DisplayMetrics.Density;
        }

        /// <summary>
        /// Подобрать оптимальную ширину кнопке
        /// </summary>
        public void SetButtonWidth()
        {
            // Установите ширину кнопки равной ширине текста плюс отступы
            WidthRequest = CalculateButtonWidth(this.Text);
        }

        /// <summary>
        /// Запускает анимацию на кнопке
        /// </summary>
        public void StartPushAnimation()
        {
            StartPushAnimBt(this);
        }

        /// <summary>
        /// Запускает анимацию на заданной кнопке
        /// </summary>
        /// <param name="bt">Кнопка</param>
        public static async void StartPushAnimBt(Button bt)
        {
            Color oldClr = bt.BackgroundColor;
            Color oldTextClr = bt.TextColor;

            // Анимация: изменение цвета фона и затухание
            bt.BackgroundColor = BaseControl.BtDisableColor;
            bt.TextColor = Color.LightGray;
            await bt.FadeTo(0.5, 250);

            // Пауза
            await Task.Delay(300);

            // Возвращаем первоначальный цвет фона
            bt.BackgroundColor = oldClr;
            bt.TextColor = oldTextClr;
            await bt.FadeTo(1, 250);
        }
    }
}
