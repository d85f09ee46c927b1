// Stand-in for Android: Android.Graphics.Drawables (what a view is drawn with).
using Android.Content.Res;

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; set; } = new Rect();

        internal ColorFilter Filter { get; private set; }

        public void SetColorFilter(ColorFilter cf)
        {
            Filter = cf;
        }

        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            Filter = new PorterDuffColorFilter(color, mode);
        }

        internal virtual int IntrinsicWidth
        {
            get { return -1; }
        }

        internal virtual int IntrinsicHeight
        {
            get { return -1; }
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        internal Color Color { get; private set; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable()
        {
        }

        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public BitmapDrawable(Resources res, Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; private set; }

        /// <summary>The resource the drawable was read from, or 0.</summary>
        internal int ResourceId { get; set; }

        internal override int IntrinsicWidth
        {
            get { return Bitmap == null ? -1 : Bitmap.Width; }
        }

        internal override int IntrinsicHeight
        {
            get { return Bitmap == null ? -1 : Bitmap.Height; }
        }
    }

    public class LayerDrawable : Drawable
    {
        private readonly Drawable[] m_layers;

        public LayerDrawable(Drawable[] layers)
        {
            m_layers = layers;
        }

        public void SetLayerInset(int index, int l, int t, int r, int b)
        {
            // Android keeps these four values as insets from the layer drawable's own edges; this
            // stub stores them as the layer's Bounds, so r and b act as right and bottom
            // coordinates.
            m_layers[index].Bounds = new Rect(l, t, r, b);
        }
    }

    public class GradientDrawable : Drawable
    {
        public GradientDrawable()
        {
        }

        internal int StrokeWidth { get; private set; }

        internal Color StrokeColor { get; private set; }

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }
    }
}
