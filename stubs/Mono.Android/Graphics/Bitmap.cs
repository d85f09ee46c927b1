// Stand-in for Android: Android.Graphics.Bitmap and BitmapFactory, on System.Drawing images.
using System.Drawing.Imaging;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        internal System.Drawing.Bitmap Image;

        internal Bitmap(System.Drawing.Bitmap image)
        {
            Image = image;
            // Every bitmap starts at density 320 in this stub, while Android takes it from the
            // resource folder or the screen.
            Density = 320;
        }

        public int Width
        {
            get { return Image.Width; }
        }

        public int Height
        {
            get { return Image.Height; }
        }

        public int Density { get; set; }

        public bool IsRecycled
        {
            get { return Image == null; }
        }

        public void Recycle()
        {
            if (Image != null)
            {
                Image.Dispose();
                Image = null;
            }
        }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            // The config is ignored in this stub, so Rgb565 also gives a 32-bit image with alpha.
            return new Bitmap(new System.Drawing.Bitmap(width, height, PixelFormat.Format32bppArgb));
        }

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
        {
            return CreateBitmap(source, x, y, width, height, null, false);
        }

        /// <summary>A part of a bitmap, turned and scaled by the matrix when one is given.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var part = source.Image.Clone(new System.Drawing.Rectangle(x, y, width, height), PixelFormat.Format32bppArgb);
            if (m == null || m.Transform.IsIdentity)
            {
                return new Bitmap(part);
            }
            var corners = new[] { new System.Drawing.PointF(0, 0), new System.Drawing.PointF(width, 0), new System.Drawing.PointF(0, height), new System.Drawing.PointF(width, height) };
            m.Transform.TransformPoints(corners);
            float minX = System.Linq.Enumerable.Min(corners, c => c.X);
            float minY = System.Linq.Enumerable.Min(corners, c => c.Y);
            float maxX = System.Linq.Enumerable.Max(corners, c => c.X);
            float maxY = System.Linq.Enumerable.Max(corners, c => c.Y);
            var result = new System.Drawing.Bitmap(System.Math.Max(1, (int)System.Math.Round(maxX - minX)), System.Math.Max(1, (int)System.Math.Round(maxY - minY)), PixelFormat.Format32bppArgb);
            using (var g = System.Drawing.Graphics.FromImage(result))
            {
                var transform = m.Transform.Clone();
                transform.Translate(-minX, -minY, System.Drawing.Drawing2D.MatrixOrder.Append);
                g.Transform = transform;
                g.DrawImage(part, 0, 0, width, height);
            }
            part.Dispose();
            return new Bitmap(result);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var scaled = new System.Drawing.Bitmap(dstWidth, dstHeight, PixelFormat.Format32bppArgb);
            using (var g = System.Drawing.Graphics.FromImage(scaled))
            {
                g.InterpolationMode = filter ? System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear : System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.DrawImage(src.Image, 0, 0, dstWidth, dstHeight);
            }
            return new Bitmap(scaled);
        }

        public Bitmap Copy(Config config, bool isMutable)
        {
            // The config and isMutable are ignored in this stub, so the copy is always a 32-bit
            // image that can be written to.
            return new Bitmap(new System.Drawing.Bitmap(Image));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (format == CompressFormat.Jpeg)
            {
                ImageCodecInfo codec = null;
                foreach (ImageCodecInfo info in ImageCodecInfo.GetImageEncoders())
                {
                    if (info.FormatID == ImageFormat.Jpeg.Guid)
                    {
                        codec = info;
                    }
                }
                var parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                Image.Save(stream, codec, parameters);
            }
            else
            {
                Image.Save(stream, ImageFormat.Png);
            }
            return true;
        }

        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (int row = 0; row < height; row++)
            {
                for (int column = 0; column < width; column++)
                {
                    pixels[offset + row * stride + column] = Image.GetPixel(x + column, y + row).ToArgb();
                }
            }
        }

        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (int row = 0; row < height; row++)
            {
                for (int column = 0; column < width; column++)
                {
                    Image.SetPixel(x + column, y + row, System.Drawing.Color.FromArgb(pixels[offset + row * stride + column]));
                }
            }
        }

        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();
            public static readonly Config Rgb565 = new Config();

            private Config()
            {
            }
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            public static readonly CompressFormat Jpeg = new CompressFormat();
            public static readonly CompressFormat Png = new CompressFormat();

            private CompressFormat()
            {
            }
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Resources res, int id)
        {
            return DecodeResource(res, id, null);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            try
            {
                using (var stream = new MemoryStream(data, offset, length))
                using (var loaded = System.Drawing.Image.FromStream(stream))
                {
                    return new Bitmap(new System.Drawing.Bitmap(loaded));
                }
            }
            catch (System.ArgumentException)
            {
                return null;
            }
        }

        public static Bitmap DecodeResource(Resources res, int id, Options opts)
        {
            string file = Android.Host.ResourceTable.FileOf(id, "drawable", "mipmap");
            if (file == null)
            {
                // Android's own icons: the phone's art is a blank placeholder.
                return id >> 24 == 0x01 ? Bitmap.CreateBitmap(48, 48, Bitmap.Config.Argb8888) : null;
            }
            return DecodeFile(file, opts);
        }

        public static Bitmap DecodeFile(string pathName)
        {
            return DecodeFile(pathName, null);
        }

        /// <summary>Null when the file is missing or no image, as on Android.</summary>
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName))
            {
                return null;
            }
            System.Drawing.Bitmap image;
            try
            {
                using (var stream = File.OpenRead(pathName))
                using (var loaded = System.Drawing.Image.FromStream(stream))
                {
                    image = new System.Drawing.Bitmap(loaded);
                }
            }
            catch (System.ArgumentException)
            {
                return null;
            }
            if (opts != null)
            {
                // In this stub any sample size is used as given: 3 turns a width of 300 into 100.
                // Android rounds it down to a power of 2, so 3 acts as 2 there and gives 150.
                int sample = System.Math.Max(1, opts.InSampleSize);
                opts.OutWidth = image.Width / sample;
                opts.OutHeight = image.Height / sample;
                if (opts.InJustDecodeBounds)
                {
                    image.Dispose();
                    return null;
                }
                if (sample > 1)
                {
                    var bitmap = new Bitmap(image);
                    return Bitmap.CreateScaledBitmap(bitmap, opts.OutWidth, opts.OutHeight, true);
                }
            }
            return new Bitmap(image);
        }

        public class Options : Java.Lang.Object
        {
            public Options()
            {
            }

            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }
        }
    }
}
