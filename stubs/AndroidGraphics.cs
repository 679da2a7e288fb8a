// Stand-in for Android.Graphics and Android.Graphics.Drawables: colours, and bitmaps and canvases
// over SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public static Color Rgb(int red, int green, int blue) => Argb(255, red, green, blue);

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(alpha << 24 | red << 16 | green << 8 | blue);

        public int ToArgb() => argb;

        internal SKColor ToSKColor() => new SKColor(R, G, B, A);
    }

    public class Paint : Java.Lang.Object
    {
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(SKBitmap bitmap)
        {
            SKBitmap = bitmap;
        }

        internal SKBitmap SKBitmap { get; }
        public int Width => SKBitmap.Width;
        public int Height => SKBitmap.Height;

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            return new Bitmap(new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
        }

        public Color GetPixel(int x, int y) => new Color((int)(uint)SKBitmap.GetPixel(x, y));

        public bool Compress(CompressFormat format, int quality, Stream stream) => SKBitmap.Encode(stream, format.Format, quality);

        protected override void Dispose(bool disposing) => SKBitmap.Dispose();

        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);

            private CompressFormat(SKEncodedImageFormat format)
            {
                Format = format;
            }

            internal SKEncodedImageFormat Format { get; }
        }
    }

    public static class BitmapFactory
    {
        /// <summary>The decoded image, or null when the stream holds none.</summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            var bitmap = SKBitmap.Decode(stream);
            return bitmap == null ? null : new Bitmap(bitmap);
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap)
        {
            SKCanvas = new SKCanvas(bitmap.SKBitmap);
        }

        internal SKCanvas SKCanvas { get; }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        /// <summary>
        /// Draw does nothing here; on Android, Drawable.draw is abstract and each subclass paints
        /// itself.
        /// </summary>
        public virtual void Draw(Canvas canvas)
        {
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }

        /// <summary>
        /// ColorDrawable fills the whole canvas in this stub; Android's paints only its bounds,
        /// which stay empty until SetBounds is called, so there it draws nothing before that.
        /// </summary>
        public override void Draw(Canvas canvas) => canvas.SKCanvas.DrawColor(Color.ToSKColor());
    }
}
