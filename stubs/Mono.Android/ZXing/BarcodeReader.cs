// Stand-in for ZXing.Net's Android build: the BarcodeReader that reads an Android bitmap, handing
// the decoding to the ZXing.Net package.
using Android.Graphics;

namespace ZXing
{
    public class BarcodeReader : BarcodeReader<Bitmap>
    {
        public BarcodeReader() : base(null, ToLuminance, null)
        {
        }

        private static LuminanceSource ToLuminance(Bitmap bitmap)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;
            var pixels = new int[width * height];
            bitmap.GetPixels(pixels, 0, width, 0, 0, width, height);
            var bytes = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                bytes[4 * i] = (byte)pixels[i];
                bytes[4 * i + 1] = (byte)(pixels[i] >> 8);
                bytes[4 * i + 2] = (byte)(pixels[i] >> 16);
                bytes[4 * i + 3] = (byte)(pixels[i] >> 24);
            }
            return new RGBLuminanceSource(bytes, width, height, RGBLuminanceSource.BitmapFormat.BGRA32);
        }
    }
}
