/*
 * Defines the app's shared color palette and a screen-based sizing helper used by the controls.
 * The constructor derives button, edit and text sizes from the shorter screen side.
 * GetTextSizeByIndex and GetPxSize build on those sizes. The SetAndroidButtonAtributes overloads
 * use them to style native Android buttons. The instance overloads pass the object itself to the
 * static method, so every path ends in the same styling code.
 */
using System;
using Xamarin.Forms;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using BraroZo.Core;

namespace BraroZo.Controls
{
    public class BaseControl
    {
        #region Statics properties
        //Основной желтый цвет!
        public static readonly Color HeadProcColor = Color.FromRgb(146, 147, 114);
        public static readonly Color BgrdProcColor = Color.FromRgb(201, 199, 182);
        public static readonly Color GrayLineColor = Color.FromRgb(201, 201, 195);
        public static readonly Color ProcLogColor = Color.FromRgb(229, 227, 209);
        public static readonly Color ActiveTextColor = Color.FromRgb(125, 132, 1);
        public static readonly Color HeadBigTextColor = Color.FromRgb(120, 120, 105);
        public static readonly Color BgrdProcParamColor = Color.FromRgb(229, 229, 192);
        public static readonly Color DelRowProcColor = Color.FromRgb(174, 181, 0);
        public static readonly Color SearchProcColor = Color.FromRgb(120, 121, 90);
        /// <summary>
        /// Reuses the delete-row color, so add and delete buttons share one color. ColorMustard and
        /// ActiveTextColor also share one RGB value, as do BgrdProcParamColor and SettingsColor.
        /// </summary>
        public static readonly Color AddRowProcColor = DelRowProcColor;
        public static readonly Color TaskParamColor = Color.FromRgb(147, 145, 137);
        public static readonly Color TaskFindColor = Color.FromRgb(112, 98, 191);
        public static readonly Color BorderClock = Color.FromRgb(126, 126, 111);
        public static readonly Color NumColor = Color.FromRgb(95, 96, 67);
        public static readonly Color TaskCardColorS = Color.FromRgb(237, 237, 223);
        public static readonly Color BorderTaskCardColorS = Color.FromRgb(178, 178, 178);
        public static readonly Color TaskCardColor = Color.FromRgb(247, 247, 239);
        public static readonly Color BorderTaskCardColor = Color.FromRgb(234, 232, 218);
        public static readonly Color AlertColor = Color.FromRgb(186, 26, 26);
        public static readonly Color SettingsColor = Color.FromRgb(229, 229, 192);
        public static readonly Color HeadTaskColor = Color.FromRgb(87, 72, 178);
        public static readonly Color BorderNoActive = Color.FromRgb(172, 172, 136);
        public static readonly Color ButtonScan = Color.FromRgb(221, 216, 255);
        public static readonly Color ButtonScanBorder = Color.FromRgb(170, 170, 170);
        public static readonly Color ButtonIconScan = Color.FromRgb(12, 0, 88);
        public static readonly Color HeadBkgColor1 = Color.FromRgb(242, 242, 231);
                                                                                   //Основной серый цвет
        public static readonly Color BackGroundColor = Color.FromRgb(255, 255, 255);
        public static readonly Color ColorMustard = Color.FromRgb(125, 132, 1);
        public static readonly Color ColorDarkGray = Color.FromRgb(56, 56, 56);
        public static readonly Color BtDisableColor = Color.LightGray;
        public static readonly Color TextColor = ColorDarkGray;
        public static readonly Color TextBtDisableColor = Color.Gray;
        public static readonly Color EditColor = Color.White;
        public static readonly Color SelectionColor = Color.Khaki;
        public static readonly Color BtTextColor = Color.White;
        public static readonly Color GoodColor = Color.FromRgb(137, 202, 0);
        #endregion

        /// <summary>
        /// These sizes are set once in the constructor and never change, so an instance matches the
        /// screen size it was built with.
        /// </summary>
        public readonly double TextHeight;
        public readonly double ScreenWidth;
        public readonly double ScreenHeight;
        public readonly double MinSizeButton;
        public readonly double MinSizeEdit;
        public readonly double ScaleCheck;
        public readonly double ScaleImage;
        public readonly double BorderWidth;

        public BaseControl(double screenW, double screenH)
        {
            ScreenWidth = screenW;
            ScreenHeight = screenH;
            
            // Sorting the two sides puts the shorter one in x, so portrait and landscape give the
            // same sizes. For example, 800 by 400 becomes x = 400 and y = 800.
            double x = screenW;
            double y = screenH;
            if(x > y)
            {
                y = screenW;
                x = screenH;
            }
            BorderWidth = 1;
            ScaleCheck = 1.2;
            ScaleImage = 0.8;
            //Если планшет
            if (x > 450)
            {
                ScaleCheck = 1.4;
                ScaleImage = 1;
                BorderWidth = 2;
            }
            // Takes whichever limit is tighter. For 400 by 800 this is min(66.67, 55.56) = 55.56,
            // which gives MinSizeEdit 41.67 and TextHeight 20.0.
            MinSizeButton = Math.Min(y / 12, x / 7.2);
            MinSizeEdit = MinSizeButton * 0.75;
            TextHeight = 0.48 * MinSizeEdit;
        }

        /// <summary>
        /// Index -1 is the largest size and 0 to 5 shrink step by step. With MinSizeEdit 41.67,
        /// index 0 gives 29.17 and index 5 gives 12.5.
        /// </summary>
        public double GetTextSizeByIndex(int index)
        {
            if (index == -1)
                return MinSizeEdit;
            else if (index == 0)
                return 0.7 * MinSizeEdit;
            else if (index == 1)
                return 0.6 * MinSizeEdit;
            else if (index == 2)
                return 0.48 * MinSizeEdit;
            else if (index == 3)
                return 0.4 * MinSizeEdit;
            else if (index == 4)
                return 0.35 * MinSizeEdit;
            else if (index == 5)
                return 0.3 * MinSizeEdit;
            // Any index outside -1 to 5 falls back to the index 2 factor, which is the same value
            // as TextHeight.
            return 0.48 * MinSizeEdit;
        }

        public void SetAndroidButtonAtributes(Android.Widget.Button bt)
        {
            // The one-argument form passes isCustomColor true, so it takes the flat background
            // branch, not the rounded mustard one.
            SetAndroidButtonAtributes(bt, this, false, true, false);
        }

        public void SetAndroidButtonAtributes(Android.Widget.Button bt, bool isDefault, bool isCustomColor)
        {
            SetAndroidButtonAtributes(bt, this, isDefault, isCustomColor, false);
        }

        public void SetAndroidButtonAtributes(Android.Widget.Button bt, bool isDefault, bool isCustomColor, bool isDefWidth)
        {
            SetAndroidButtonAtributes(bt, this, isDefault, isCustomColor, isDefWidth);
        }

        public int GetPxSize(double sp)
        {
            var r = global::Android.App.Application.Context.Resources;
            var metrics = r.DisplayMetrics;
            // Multiplies by the system's scaled density and rounds to the nearest whole pixel. For
            // example, 20 at a density of 2.0 gives 40 px.
            var pxSize = Convert.ToInt32(sp * metrics.ScaledDensity);
            return pxSize;
        }

        public static void SetAndroidButtonAtributes(Android.Widget.Button bt, BaseControl baseControl, 
            bool isDefault, bool isCustomColor, bool isDefWidth)
        {
            // The colors depend on bt.Enabled at the moment of the call. Changing Enabled later
            // does not restyle the button unless this method is called again.
            if (!isCustomColor)
            {
                var btColor = bt.Enabled ? ColorMustard.ToAndroid() : Color.Khaki.ToAndroid();
                bt.SetBackgroundColor(btColor);
                var shapeDrawable = new Android.Graphics.Drawables.GradientDrawable();
                shapeDrawable.SetColor(btColor);
                // Half the button size as the radius gives fully rounded ends. The
                // GradientDrawable set as the background replaces the plain color set just above.
                int cornerRadius = baseControl.GetPxSize(baseControl.MinSizeButton / 2.0);
                shapeDrawable.SetCornerRadius(cornerRadius);
                bt.SetBackground(shapeDrawable);
            }
            else
            {
                var btColor = bt.Enabled ? EditColor.ToAndroid() : Color.Khaki.ToAndroid();
                bt.SetBackgroundColor(btColor);
            }
            bt.SetTextColor(bt.Enabled ? EditColor.ToAndroid() : Color.Gray.ToAndroid());
            // TextHeight is passed as an sp value. The height on the next line is converted to
            // pixels through GetPxSize.
            bt.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)baseControl.TextHeight);
            // The button must already have LayoutParameters, because this line writes into them
            // instead of creating them.
            bt.LayoutParameters.Height = baseControl.GetPxSize(baseControl.MinSizeEdit);
            bt.TextAlignment = Android.Views.TextAlignment.Center;
        }
    }
}
