// Stands in for android.graphics (colours, bitmaps, paint, drawables): values are kept so the text
// screen and the app can read them back; nothing is drawn.
using System;
using System.IO;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        public Color(int argb)
        {
            ToArgb = argb;
        }

        public Color(byte r, byte g, byte b, byte a = 255)
        {
            ToArgb = (a << 24) | (r << 16) | (g << 8) | b;
        }

        int ToArgb { get; }

        public byte A => (byte)(ToArgb >> 24);
        public byte R => (byte)(ToArgb >> 16);
        public byte G => (byte)(ToArgb >> 8);
        public byte B => (byte)ToArgb;

        public int ToArgbValue() => ToArgb;

        public static Color White => new Color(255, 255, 255);
        public static Color Black => new Color(0, 0, 0);
        public static Color Transparent => new Color(0);
        public static Color Gray => new Color(0x88, 0x88, 0x88);

        public static implicit operator int(Color c) => c.ToArgb;

        public bool Equals(Color other) => other.ToArgb == ToArgb;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => ToArgb;
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public override string ToString() => $"#{(uint)ToArgb:X8}";
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;

        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }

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
        Clear, Src, Dst, SrcOver, DstOver, SrcIn, DstIn, SrcOut, DstOut, SrcAtop, DstAtop, Xor, Plus, Modulate,
        Screen, Overlay, Darken, Lighten, ColorDodge, ColorBurn, HardLight, SoftLight, Difference, Exclusion,
        Multiply, Hue, Saturation, Color, Luminosity
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class BlendModeColorFilter : ColorFilter
    {
        public BlendModeColorFilter(Color color, BlendMode mode)
        {
            Color = color;
            Mode = mode;
        }

        public Color Color { get; }
        public BlendMode Mode { get; }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            Clear, Src, Dst, SrcOver, DstOver, SrcIn, DstIn, SrcOut, DstOut, SrcAtop, DstAtop, Xor, Darken, Lighten,
            Multiply, Screen, Add, Overlay
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(byte[] data)
        {
            Data = data;
        }

        internal byte[] Data { get; }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeStream(Stream stream)
        {
            if (stream == null)
                return null;
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            return ms.Length == 0 ? null : new Bitmap(ms.ToArray());
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public ColorFilter ColorFilter { get; private set; }

        public void SetColorFilter(ColorFilter filter)
        {
            ColorFilter = filter;
        }

        public void SetColorFilter(Android.Graphics.Color color, PorterDuff.Mode mode)
        {
            ColorFilter = new BlendModeColorFilter(color, BlendMode.SrcIn);
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Android.Graphics.Color color)
        {
            Color = color;
        }

        public Android.Graphics.Color Color { get; set; }
    }

    public class GradientDrawable : Drawable
    {
        public Android.Graphics.Color Color { get; private set; }
        public float CornerRadius { get; private set; }
        public float[] CornerRadii { get; private set; }
        public int StrokeWidth { get; private set; }
        public Android.Graphics.Color StrokeColor { get; private set; }

        public void SetColor(Android.Graphics.Color color) => Color = color;
        public void SetCornerRadius(float radius) => CornerRadius = radius;
        public void SetCornerRadii(float[] radii) => CornerRadii = radii;

        public void SetStroke(int width, Android.Graphics.Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }
    }
}
