// Stand-in for Android: small Android.Graphics types (Rect, RectF, Point, Typeface, colour filters).
namespace Android.Graphics
{
    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Width()
        {
            return Right - Left;
        }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF()
        {
        }

        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }
    }

    public class Point : Java.Lang.Object
    {
        public Point()
        {
        }

        public int X { get; set; }

        public int Y { get; set; }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
    }

    public class Typeface : Java.Lang.Object
    {
        private Typeface(string family, TypefaceStyle style)
        {
            Family = family;
            Style = style;
        }

        internal string Family { get; private set; }

        internal TypefaceStyle Style { get; private set; }

        public static Typeface DefaultBold
        {
            // Each read gives a new object in this stub, unlike Android's single shared
            // DefaultBold, so reference comparisons differ.
            get { return new Typeface(null, TypefaceStyle.Bold); }
        }

        public static Typeface Create(string familyName, TypefaceStyle style)
        {
            return new Typeface(familyName, style);
        }

        public static Typeface Create(Typeface family, TypefaceStyle style)
        {
            return new Typeface(family == null ? null : family.Family, style);
        }
    }

    public abstract class ColorFilter : Java.Lang.Object
    {
    }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
            // The mode is dropped in this stub, while Android blends the colour with it.
            Color = color;
        }

        internal Color Color { get; private set; }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            public static readonly Mode Multiply = new Mode();

            private Mode()
            {
            }
        }
    }
}
