// Stand-in for Android's graphics (Android.Graphics in Mono.Android): the pixels are decoded,
// transformed and encoded by SkiaSharp. Like Android, decoding does not apply the EXIF orientation
// and encoding writes no EXIF.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>
    /// Imitates Android's bitmap, decoding, matrix and colour classes with SkiaSharp, so image code
    /// runs off a device.
    /// </summary>
    public class Bitmap : IDisposable
    {
        public enum CompressFormat { Jpeg, Png }

        internal SKBitmap Pixels;

        internal Bitmap(SKBitmap pixels)
        {
            Pixels = pixels;
        }

        public int Width => Pixels.Width;
        public int Height => Pixels.Height;

        /// <summary>
        /// The source area mapped through the matrix, moved to start at 0,0 (as Android does).
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var bounds = m.Value.MapRect(new SKRect(0, 0, width, height));
            var pixels = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height));
            using (var canvas = new SKCanvas(pixels))
            using (var image = SKImage.FromBitmap(source.Pixels))
            {
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(in m.Value);
                canvas.ClipRect(new SKRect(0, 0, width, height));
                canvas.DrawImage(image, -x, -y, new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest), null);
            }
            return new Bitmap(pixels);
        }

        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream)
        {
            return Task.Run(() => Pixels.Encode(stream, format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality));
        }

        public void Recycle() => Pixels.Dispose();

        public void Dispose() => Recycle();
    }

    public struct AndroidBitmapInfo
    {
        public uint Width;
        public uint Height;
    }

    public static class AndroidBitmap
    {
        public static AndroidBitmapInfo GetBitmapInfo(this Bitmap bitmap)
        {
            return new AndroidBitmapInfo { Width = (uint)bitmap.Width, Height = (uint)bitmap.Height };
        }
    }

    public static class BitmapFactory
    {
        public class Options : IDisposable
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
            public void Dispose() { }
        }

        /// <summary>
        /// Null when the data is no picture, or when only the bounds are asked for; a sample size
        /// of n decodes at 1/n of each side.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            using (var codec = SKCodec.Create(new MemoryStream(data, offset, length)))
            {
                opts.OutWidth = codec?.Info.Width ?? -1;
                opts.OutHeight = codec?.Info.Height ?? -1;
                if (codec == null || opts.InJustDecodeBounds)
                    return null;
                var pixels = SKBitmap.Decode(codec);
                // A sample size above 1 is used as given here. Android rounds it down to a power
                // of two, so 3 gives a third of each side here and a half on Android.
                var sample = Math.Max(1, opts.InSampleSize);
                if (sample > 1)
                {
                    using (var full = pixels)
                        pixels = full.Resize(new SKImageInfo(full.Width / sample, full.Height / sample), new SKSamplingOptions(SKFilterMode.Linear));
                }
                return new Bitmap(pixels);
            }
        }
    }

    public class Matrix : IDisposable
    {
        internal SKMatrix Value = SKMatrix.Identity;

        public void SetRotate(float degrees) => Value = SKMatrix.CreateRotationDegrees(degrees);

        public bool PostScale(float sx, float sy)
        {
            Value = Value.PostConcat(SKMatrix.CreateScale(sx, sy));
            return true;
        }

        public void Dispose() { }
    }

    public struct Color
    {
        readonly int argb;

        Color(int argb)
        {
            this.argb = argb;
        }

        /// <summary>
        /// "#RRGGBB" or "#AARRGGBB".
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            // Only the hex forms parse here. Android also accepts colour names such as "red",
            // which throw here.
            if (colorString[0] != '#' || (colorString.Length != 7 && colorString.Length != 9))
                throw new ArgumentException("Unknown color");
            var value = Convert.ToUInt32(colorString.Substring(1), 16);
            return new Color((int)(colorString.Length == 7 ? value | 0xFF000000 : value));
        }

        public static explicit operator int(Color color) => color.argb;
    }
}
