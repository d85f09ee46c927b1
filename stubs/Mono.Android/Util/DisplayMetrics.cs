// Stand-in for Android: Android.Util.DisplayMetrics, TypedValue and the unit types.
namespace Android.Util
{
    /// <summary>
    /// The screen is fixed at 720 by 1280 pixels at density 2, which gives 320 dpi.
    /// ComplexToDimensionPixelSize returns its data unchanged, where Android decodes the packed
    /// unit and value.
    /// </summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        internal const int ScreenWidth = 720;
        internal const int ScreenHeight = 1280;
        internal const float ScreenDensity = 2f;

        public DisplayMetrics()
        {
        }

        public float Density { get; set; }

        public float ScaledDensity { get; set; }

        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Xdpi { get; set; }

        public float Ydpi { get; set; }

        internal void SetToScreen()
        {
            Density = ScreenDensity;
            ScaledDensity = ScreenDensity;
            WidthPixels = ScreenWidth;
            HeightPixels = ScreenHeight;
            Xdpi = 160 * ScreenDensity;
            Ydpi = 160 * ScreenDensity;
        }

        internal static DisplayMetrics Screen
        {
            get
            {
                var metrics = new DisplayMetrics();
                metrics.SetToScreen();
                return metrics;
            }
        }
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }

    public class TypedValue : Java.Lang.Object
    {
        public TypedValue()
        {
        }

        public int Data { get; set; }

        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip:
                    return value * metrics.Density;
                case ComplexUnitType.Sp:
                    return value * metrics.ScaledDensity;
                default:
                    return value;
            }
        }

        /// <summary>The data of a dimension value (here always in pixels) as whole pixels.</summary>
        public static int ComplexToDimensionPixelSize(int data, DisplayMetrics metrics)
        {
            return data;
        }
    }

    public interface IAttributeSet : Android.Runtime.IJavaObject
    {
    }
}
