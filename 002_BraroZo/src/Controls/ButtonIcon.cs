using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using BraroZo.Droid;
using System;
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
    /// Кнопка с иконкой
    /// </summary>
    public class ButtonIcon : Button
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
        public ButtonIcon()
        {
            // Square icon button with MinSizeButton on both sides. The corner radius is a tenth of
            // the side, so 50 gives 5.
            WidthRequest = BaseControl.MinSizeButton;
            HeightRequest = BaseControl.MinSizeButton;
            CornerRadius = Convert.ToInt32(BaseControl.MinSizeButton / 10);
        }

        /// <summary>
        /// Запускает анимацию на кнопке
        /// </summary>
        public void StartPushAnimation()
        {
            // Reuses the same colour and fade sequence as ButtonEx.
            ButtonEx.StartPushAnimBt(this);
        }
    }

    /// <summary>
    /// Кнопка с иконкой круглая
    /// </summary>
    public class ButtonIconRound : ButtonIcon
    {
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
        public ButtonIconRound() : base()
        {
            // Runs after the base constructor and replaces its one-tenth radius. Half the side
            // makes a circle, so a side of 50 gives a radius of 25.
            CornerRadius = Convert.ToInt32(BaseControl.MinSizeButton / 2);
        }
    }
}
