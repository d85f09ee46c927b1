using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Aldator.Common
{
    /// <summary>
    /// Helpers for building screens by code: separator lines, unit conversion and image
    /// thumbnails.
    /// </summary>
    public static class VIEWFuncs
    {
        /// <summary>
        /// A horizontal line one pixel high across the parent, in the given colour.
        /// </summary>
        public static View GetSeperator(Context aContext, Color aColor)
        {
            View lSeperator = new View(aContext);
            lSeperator.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, 1);
            lSeperator.SetBackgroundColor(aColor);
            return lSeperator;
        }

        public static float ConvertSPToPixels(Context aContext, float aSP)
        {
            return TypedValue.ApplyDimension(ComplexUnitType.Sp, aSP, aContext.Resources.DisplayMetrics);
        }

        /// <summary>
        /// Size of the image in the file without loading it; 0 x 0 (or -1 x -1) when the file is
        /// not an image.
        /// </summary>
        public static void GetImageDimensions(string aFilePath, out int aWidth, out int aHeight)
        {
            BitmapFactory.Options lOptions = new BitmapFactory.Options();
            lOptions.InJustDecodeBounds = true;
            BitmapFactory.DecodeFile(aFilePath, lOptions);
            aWidth = lOptions.OutWidth;
            aHeight = lOptions.OutHeight;
        }

        /// <summary>
        /// The image in the file scaled to exactly aWidth x aHeight; null when the file cannot be
        /// decoded as an image.
        /// </summary>
        public static Bitmap GetThumbnail(string aFilePath, int aWidth, int aHeight)
        {
            Bitmap lBitmap = BitmapFactory.DecodeFile(aFilePath);
            if (lBitmap == null)
            {
                return null;
            }

            return Bitmap.CreateScaledBitmap(lBitmap, aWidth, aHeight, true);
        }

        /// <summary>
        /// The image in the file scaled to aWidth, keeping its proportions; null when the file
        /// cannot be decoded as an image.
        /// </summary>
        public static Bitmap GetThumbnailByWidth(string aFilePath, int aWidth)
        {
            return GetThumbnailByWidth(BitmapFactory.DecodeFile(aFilePath), aWidth);
        }

        public static Bitmap GetThumbnailByWidth(Bitmap aBitmap, int aWidth)
        {
            if (aBitmap == null || aBitmap.Width <= 0 || aWidth <= 0)
            {
                return null;
            }

            int lHeight = Math.Max(1, (int)Math.Round((double)aBitmap.Height * aWidth / aBitmap.Width));
            return Bitmap.CreateScaledBitmap(aBitmap, aWidth, lHeight, true);
        }
    }
}
