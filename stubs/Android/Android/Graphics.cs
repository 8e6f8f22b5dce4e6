// Stands in for android.graphics (colours, bitmaps, paint, drawables): nothing is drawn here, so
// colours, filters and shapes keep nothing; Paint measures text for the app's button sizing.
using System;
using System.IO;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(byte r, byte g, byte b, byte a = 255)
        {
            _argb = (a << 24) | (r << 16) | (g << 8) | b;
        }

        public static Color White => new Color(255, 255, 255);
        public static Color Transparent => new Color(0);
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;
    }

    public class Paint : Java.Lang.Object
    {
        /// <summary>Text size in pixels.</summary>
        public float TextSize { get; set; } = 14f;

        /// <summary>Bounds of the text as a plain font of TextSize would draw it (average advance 0.55 em).</summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            int len = Math.Max(0, end - start);
            bounds.Left = 0;
            bounds.Top = -(int)Math.Round(TextSize * 0.75);
            bounds.Right = (int)Math.Round(len * TextSize * 0.55);
            bounds.Bottom = (int)Math.Round(TextSize * 0.2);
        }
    }

    public enum BlendMode
    {
        SrcIn, Multiply
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class BlendModeColorFilter : ColorFilter
    {
        public BlendModeColorFilter(Color color, BlendMode mode)
        {
        }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            SrcIn, Multiply
        }
    }

    public class Bitmap : Java.Lang.Object
    {
    }

    public static class BitmapFactory
    {
        /// <summary>Reads the whole picture; an empty stream gives no bitmap.</summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            if (stream == null)
                return null;
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            return ms.Length == 0 ? null : new Bitmap();
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public void SetColorFilter(ColorFilter filter)
        {
        }

        public void SetColorFilter(Android.Graphics.Color color, PorterDuff.Mode mode)
        {
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Android.Graphics.Color color)
        {
        }
    }

    public class GradientDrawable : Drawable
    {
        public void SetColor(Android.Graphics.Color color)
        {
        }

        public void SetCornerRadius(float radius)
        {
        }

        public void SetCornerRadii(float[] radii)
        {
        }

        public void SetStroke(int width, Android.Graphics.Color color)
        {
        }
    }
}
