using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.App;
using Android.Views;
using System.IO;

namespace Aldator.ConnectMobile4.Support
{
    /// <summary>
    /// Helps handle images as Bitmaps
    /// </summary>
    public static class ImageSupport
    {
        /// <summary>
        /// Resizes the image so that it fills the screen as much as possible
        /// </summary>
        /// <param name="options">Options holding the size of the image</param>
        /// <param name="drawable"></param>
        /// <param name="imageView"></param>
        /// <param name="landscapeWidthFactor"></param>
        /// <param name="landscapeHeightFactor"></param>
        public static void DisplayImageLandscape(BitmapFactory.Options options, Drawable drawable, ImageView imageView, float landscapeWidthFactor,
            float landscapeHeightFactor, double maxWidthInches, double maxHeightInches, Activity context)
        {
            float imageWidth                    = options.OutWidth;
            float imageHeight                   = options.OutHeight;

            // Get the screen size in pixels
            var sizePixels                      = ViewSupport.GetScreenSizePixels(context);

            // From this we can determine the maximum height we will display our image in
            var maxHeight                       = (int)(sizePixels.Height * landscapeHeightFactor);

            // Now calcuate how we are going to resize the image so that it fits the maximum width and height calculated above
            var scaleFactorWidth                = ((int)(sizePixels.Width * landscapeWidthFactor)) / imageWidth;
            // The image is scaled by whichever factor keeps both sides inside the limits, e.g. a
            // 1000x500 image for an 800x300 area: the width factor 0.8 gives height 400, too tall,
            // so the height factor 0.6 gives 600x300.
            var scaleFactorHeight               = ((int)maxHeight) / imageHeight;
            int newHeight;
            int newWidth;
            // Choose one that will actually fit when scaled
            if ((imageHeight * scaleFactorWidth) > maxHeight)
            {
                newHeight                       = (int)(imageHeight * scaleFactorHeight);
                newWidth                        = (int)(imageWidth * scaleFactorHeight);
            }
            else
            {
                newHeight                       = (int)(imageHeight * scaleFactorWidth);
                newWidth                        = (int)(imageWidth * scaleFactorWidth);
            }

            // If inches have been passed in then also use those for restricting width and height
            if (maxWidthInches != -1)
            {
                var sizeInches                  = ViewSupport.GetScreenSizeInches(context);
                // Screens 3 inches or less on either side keep the pixel-based size.
                if (sizeInches.Width > 3 && sizeInches.Height > 3)
                {
                    // This size ignores the image's aspect ratio; CenterCrop below crops to fill
                    // it.
                    newWidth                    = (int)(sizePixels.Width * (maxWidthInches / sizeInches.Width));
                    newHeight                   = (int)(sizePixels.Height * (maxHeightInches / sizeInches.Height));
                }
            }

            // The new image will be scaled to that size
            var layoutParams                    = imageView.LayoutParameters;
            layoutParams.Width                  = newWidth;
            layoutParams.Height                 = newHeight;
            imageView.LayoutParameters          = layoutParams;

            // Display the image
            imageView.SetAdjustViewBounds(true);
            imageView.SetImageDrawable(drawable);
            imageView.SetScaleType(ImageView.ScaleType.CenterCrop);       
        }

        /// <summary>
        /// Resizes the image so that it fills the screen as much as possible
        /// </summary>
        /// <param name="options"></param>
        /// <param name="drawable"></param>
        /// <param name="imageView"></param>
        /// <param name="maxWidthInches"></param>
        /// <param name="maxHeightInches"></param>
        /// <param name="context"></param>
        public static void DisplayImagePortrait(BitmapFactory.Options options, Drawable drawable, ImageView imageView,
             double maxWidthInches, double maxHeightInches, Activity context)
        {
            // Get the image size
            float imageWidth                    = options.OutWidth;
            float imageHeight                   = options.OutHeight;

            // Get the screen size in pixels
            var sizePixels                      = ViewSupport.GetScreenSizePixels(context);
            var maxWidth                        = (int)(sizePixels.Width * 0.9f);

            // Calculate the new heights
            int newWidth                        = maxWidth;
            // Height follows the image ratio, e.g. 1000x500 on a 1080 wide screen gives width 972
            // and height 486.
            int newHeight                       = (int)(imageHeight / imageWidth * maxWidth);

            // If inches have been passed in then also use those for restricting width and height
            if (maxWidthInches != -1)
            {
                var sizeInches                  = ViewSupport.GetScreenSizeInches(context);
                if (sizeInches.Width > 3 && sizeInches.Height > 3)
                {
                    newWidth                    = (int)(sizePixels.Width * (maxWidthInches / sizeInches.Width));
                    newHeight                   = (int)(sizePixels.Height * (maxHeightInches / sizeInches.Height));
                }
            }

            // The new image will be scaled to that size
            var layoutParams                    = imageView.LayoutParameters;
            layoutParams.Width                  = newWidth;
            layoutParams.Height                 = newHeight;
            imageView.LayoutParameters          = layoutParams;

            // Display the image
            imageView.SetAdjustViewBounds(true);
            imageView.SetImageDrawable(drawable);
            imageView.SetScaleType(ImageView.ScaleType.CenterCrop);            

        }

        public static Bitmap GetResizedBitmap(Bitmap bm, int newWidth)
        {
            var width = bm.Width;
            var height = bm.Height;
            var ratio = (float) width/(float) height;
            var UIWidth = newWidth;
            // Height keeps the original ratio, e.g. 400x200 resized to width 100 gives height 50.
            var UIHeight = UIWidth/ratio;

            var matrix = new Matrix();
            matrix.PostScale((float)UIWidth / width, (float)UIHeight / height);

            // "RECREATE" THE NEW BITMAP
            var resizedBitmap = Bitmap.CreateBitmap(
                bm, 0, 0, width, height, matrix, true);
            // The source bitmap is recycled unless it is itself returned, so callers must not use bm after this returns.
            if (!resizedBitmap.Equals(bm))
                bm.Recycle();
            return resizedBitmap;
        }

        public static Bitmap LoadBitmapFromFile(string path)
        {
            Bitmap bMap = null;

            bMap        = BitmapFactory.DecodeFile(path);

            return bMap;
        }

        public static void SaveBitmapToFile(Bitmap bMap, string path)
        {
            using (var fs = new FileStream(path, FileMode.Create))
            {
                // PNG is lossless, so the quality value of 90 has no effect.
                bMap.Compress(Bitmap.CompressFormat.Png, 90, fs);
                fs.Close();
            }
        }
    }

}
