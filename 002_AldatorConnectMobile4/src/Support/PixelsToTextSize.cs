/*
 * Finds by trial the tallest rendered text height that fits within a pixel limit.
 * GetMaxTextHeightForPixels steps the text size up by 1 starting at 1 and measures each size
 * through GetTextSize. It stops at the first size whose glyph height exceeds the limit.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;

namespace Aldator.ConnectMobile4.Support
{
    public class PixelsToTextSize
    {
        public static float GetMaxTextHeightForPixels(float pixels, Context context)
        {
            float i = 1;
            float th;
            float resultTh = 0;

            while (true)
            {
                th = GetHeightTextForPixels(i, context);
                // The method returns the last height that fit, not the size that produced it. If
                // size 12 measures 10 px and size 13 measures 11 px, a limit of 10.5 gives 10. If
                // size 1 already exceeds the limit, the result is 0.
                if (th > pixels)
                    return resultTh;
                resultTh = th;
                i += 1f;
            }
        }

        public static float GetHeightTextForPixels(float pixels, Context context)
        {
            return GetTextSize(context, pixels);
        }

        /// <summary>
        /// Gets the text size in pixels for a required set of pixels
        /// </summary>
        /// <param name="context"></param>
        /// <param name="pixels"></param>
        /// <returns></returns>
        private static float GetTextSize(Context context, float pixels)
        {
            Paint paint;
            Rect bounds;

            paint = new Paint();
            paint.TextSize = pixels;

            bounds = new Rect();
            // The sample mixes a capital with descending letters, so the bounds span both above
            // and below the baseline.
            paint.GetTextBounds("Abgy", 0, 4, bounds);

            return Math.Abs(bounds.Bottom - bounds.Top);
        }
    }
}
