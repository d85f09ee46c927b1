/*
 * Decodes a JPEG at reduced resolution and turns its pixels upright from an EXIF orientation code,
 * so later code can treat the bitmap as normally oriented. LoadAndResizeBitmap decodes with the
 * given sample size and hands the result to rotateImage when the code asks for a turn.
 */
using Android.Graphics;


namespace Aldator.ConnectMobile4.Camera
{
    public static class BitmapHelpers
    {
        public static Bitmap rotateImage(Bitmap source, float angle)
        {
            Matrix matrix = new Matrix();
            matrix.PostRotate(angle);
            // For 90 or 270 degrees the new bitmap has width and height swapped, and filtering is
            // on for smoother edges.
            return Bitmap.CreateBitmap(source, 0, 0, source.Width, source.Height, matrix, true);
        }

        public static Bitmap LoadAndResizeBitmap(this string fileName, int scaling, int orientation)
        {
            //Load the dimensions of the file
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeFile(fileName, options);

            // Example: scaling 4 on a 4000x3000 photo decodes about 1000x750.
            options.InSampleSize = scaling;
            options.InJustDecodeBounds = false;

            Bitmap bmp = BitmapFactory.DecodeFile(fileName, options);

            Android.Util.Log.Info("PHOTO", "size: H:" + bmp.Height.ToString() + " x W:" + bmp.Width.ToString());


            Bitmap oBitmap = null;
            // Codes 6, 3 and 8 are the EXIF values for clockwise turns of 90, 180 and 270 degrees;
            // 1, 0 or any other value returns the decoded bitmap unchanged.
            switch (orientation)
            {
                case 6:
                    oBitmap = rotateImage(bmp, 90f);
                    break;
                case 3:
                    oBitmap = rotateImage(bmp, 180f);
                    break;
                case 8:
                    oBitmap = rotateImage(bmp, 270f);
                    break;
                case 1:
                default:
                    oBitmap = bmp;
                    break;
            }

            return oBitmap;
        }
    }
}
