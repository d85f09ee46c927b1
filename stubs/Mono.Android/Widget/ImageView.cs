// Stand-in for Android: Android.Widget.ImageView and ImageButton; the view keeps the image it shows
// (a resource id, bitmap or drawable).
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Widget
{
    public class ImageView : Android.Views.View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal int ImageResource { get; private set; }

        internal Drawable Drawable { get; private set; }

        public void SetImageResource(int resId)
        {
            ImageResource = resId;
            // 0 clears the image, as on Android.
            Drawable = resId == 0 ? null : Android.Content.Res.Resources.Instance.GetDrawable(resId);
        }

        public void SetImageBitmap(Bitmap bm)
        {
            ImageResource = 0;
            Drawable = bm == null ? null : new BitmapDrawable(bm);
        }

        public void SetImageDrawable(Drawable drawable)
        {
            ImageResource = 0;
            Drawable = drawable;
        }

        /// <summary>
        /// This and SetScaleType are ignored here, so the view's size comes only from the
        /// drawable's intrinsic size. On Android, both change how the image is sized and drawn.
        /// </summary>
        public void SetAdjustViewBounds(bool adjustViewBounds)
        {
        }

        public void SetScaleType(ScaleType scaleType)
        {
        }

        internal override int ContentWidth()
        {
            return Drawable == null ? 0 : System.Math.Max(0, Drawable.IntrinsicWidth);
        }

        internal override int ContentHeight()
        {
            return Drawable == null ? 0 : System.Math.Max(0, Drawable.IntrinsicHeight);
        }

        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType CenterCrop = new ScaleType();

            private ScaleType()
            {
            }
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
