using Android.Content;

namespace Aldator.ConnectMobile4.Support
{
    public class SPToPixels
    {
        /// <summary>
        /// Given an SP (scaled pixel), the function will scale it to suit the device and then return
        /// the number of pixels required to display that then the text.
        /// </summary>
        /// <param name="sp"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static float GetHeightPixelsForSP(int sp, Context context)
        {
            return ConvertSPToPixels(context, sp);
        }

        public static float ConvertPixelsToSp(Context context, float px)
        {
            // ScaledDensity includes the user's font scale, so the result follows their text size
            // setting.
            float scaledDensity = context.Resources.DisplayMetrics.ScaledDensity;
            return (float)px / (float)scaledDensity;
        }

        public static float ConvertSPToPixels(Context context, int sp)
        {
            float scaledDensity = context.Resources.DisplayMetrics.ScaledDensity;
            // For example, 14 sp at a scaled density of 2.0 gives 28 pixels.
            return (float)sp * scaledDensity;
        }
    }
}
