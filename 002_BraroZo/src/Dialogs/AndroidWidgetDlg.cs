/*
 * Tints an Android ProgressBar's indeterminate drawable with the app's mustard color. The filter
 * API is chosen by platform level: SDK 29 and later get a BlendModeColorFilter, while older levels
 * use the PorterDuff-based SetColorFilter overload. The single-argument overload always uses
 * SrcIn; the other can switch to Multiply.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;
using BraroZo.Controls;
using BraroZo.Dialogs;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;


namespace BraroZo.Dialogs
{
    public static class AndroidWidgetDlg
    {
        public static void SetProgressBarColor(ProgressBar pb, bool isMultiply = false)
        {
            if (((int)Build.VERSION.SdkInt) >= 29)//Android 10 ONLY !!!!
            {
                BlendMode mode = BlendMode.SrcIn;
                if (isMultiply)
                    mode = BlendMode.Multiply;

                pb.IndeterminateDrawable.SetColorFilter(new BlendModeColorFilter(BaseControl.ColorMustard.ToAndroid(), mode));
            }
            else
            {
                PorterDuff.Mode mode = PorterDuff.Mode.SrcIn;
                if (isMultiply)
                    mode = PorterDuff.Mode.Multiply;

                pb.IndeterminateDrawable.SetColorFilter(BaseControl.ColorMustard.ToAndroid(), mode);
            }
        }

        /// <summary>
        /// A call that passes only the ProgressBar binds here rather than to the optional-parameter
        /// overload, because C# prefers the candidate that needs no default arguments filled in.
        /// </summary>
        public static void SetProgressBarColor(ProgressBar pb)
        {
            if (((int)Build.VERSION.SdkInt) >= 29)//Android 10 ONLY !!!!
                pb.IndeterminateDrawable.SetColorFilter(new BlendModeColorFilter(BaseControl.ColorMustard.ToAndroid(), BlendMode.SrcIn));
            else
                pb.IndeterminateDrawable.SetColorFilter(BaseControl.ColorMustard.ToAndroid(), PorterDuff.Mode.SrcIn);
        }
    }
}
