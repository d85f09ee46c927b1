// Stand-in for Android: Android.Graphics.Paint, Path, Matrix and Canvas; a canvas draws on a
// bitmap with System.Drawing (text with a plain sans-serif font).
using System.Collections.Generic;
using System.Drawing.Drawing2D;

namespace Android.Graphics
{
    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
            TextSize = 12;
            StrokeWidth = 0;
        }

        public Color Color { get; set; } = new Color(unchecked((int)0xff000000));

        public float TextSize { get; set; }

        public float StrokeWidth { get; set; }

        public bool AntiAlias { get; set; }

        public Align TextAlign { get; set; } = Align.Left;

        public Join StrokeJoin { get; set; } = Join.Miter;

        internal Style PaintStyle { get; private set; } = Style.Fill;

        internal Typeface Typeface { get; private set; }

        public void SetStyle(Style style)
        {
            PaintStyle = style;
        }

        public Typeface SetTypeface(Typeface typeface)
        {
            Typeface = typeface;
            return typeface;
        }

        public void Set(Paint src)
        {
            Color = src.Color;
            TextSize = src.TextSize;
            StrokeWidth = src.StrokeWidth;
            AntiAlias = src.AntiAlias;
            TextAlign = src.TextAlign;
            StrokeJoin = src.StrokeJoin;
            PaintStyle = src.PaintStyle;
            Typeface = src.Typeface;
        }

        /// <summary>Text metrics of a plain font: a character is about half the text size wide.</summary>
        public float Ascent()
        {
            // Android measures ascent, descent and font metrics from the typeface; this stub uses
            // fixed fractions of the text size, so a text size of 20 gives an ascent of -18.6 and
            // a descent of 4.8.
            return -0.93f * TextSize;
        }

        public float Descent()
        {
            return 0.24f * TextSize;
        }

        public FontMetrics GetFontMetrics()
        {
            return new FontMetrics { Top = -1.06f * TextSize, Bottom = 0.27f * TextSize };
        }

        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            bounds.Left = 0;
            bounds.Top = (int)Ascent();
            // Android measures the glyphs of the text; here only the character count matters, at
            // half the text size each, so four characters at size 20 give a right edge of 40
            // whatever they are.
            bounds.Right = (int)((end - start) * TextSize * 0.5f);
            bounds.Bottom = (int)Descent();
        }

        internal System.Drawing.Font Font()
        {
            // Only a bold typeface style carries over. The typeface's family and italic style are
            // ignored, and all text is drawn in the generic sans-serif family, at least 1 px high,
            // unlike Android, which draws with the chosen typeface.
            var style = Typeface != null && Typeface.Style == TypefaceStyle.Bold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular;
            return new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, System.Math.Max(1f, TextSize), style, System.Drawing.GraphicsUnit.Pixel);
        }

        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new Style();
            public static readonly Style Stroke = new Style();

            private Style()
            {
            }
        }

        public sealed class Align : Java.Lang.Object
        {
            public static readonly Align Left = new Align();
            public static readonly Align Center = new Align();

            private Align()
            {
            }
        }

        public sealed class Join : Java.Lang.Object
        {
            internal static readonly Join Miter = new Join();
            public static readonly Join Round = new Join();

            private Join()
            {
            }
        }

        public class FontMetrics : Java.Lang.Object
        {
            public float Top { get; set; }

            public float Bottom { get; set; }
        }
    }

    public class Path : Java.Lang.Object
    {
        internal readonly GraphicsPath Shape = new GraphicsPath();
        private System.Drawing.PointF? m_last;

        public Path()
        {
        }

        public void Reset()
        {
            Shape.Reset();
            m_last = null;
        }

        public void MoveTo(float x, float y)
        {
            Shape.StartFigure();
            m_last = new System.Drawing.PointF(x, y);
        }

        public void LineTo(float x, float y)
        {
            var from = m_last ?? new System.Drawing.PointF(0, 0);
            Shape.AddLine(from.X, from.Y, x, y);
            m_last = new System.Drawing.PointF(x, y);
        }

        public void AddCircle(float x, float y, float radius, Direction dir)
        {
            Shape.AddEllipse(x - radius, y - radius, 2 * radius, 2 * radius);
        }

        public void AddRect(float left, float top, float right, float bottom, Direction dir)
        {
            Shape.AddRectangle(new System.Drawing.RectangleF(left, top, right - left, bottom - top));
        }

        public sealed class Direction : Java.Lang.Object
        {
            public static readonly Direction Cw = new Direction();

            private Direction()
            {
            }
        }
    }

    public class Matrix : Java.Lang.Object
    {
        internal readonly System.Drawing.Drawing2D.Matrix Transform = new System.Drawing.Drawing2D.Matrix();

        public Matrix()
        {
        }

        public bool PostRotate(float degrees)
        {
            Transform.Rotate(degrees, MatrixOrder.Append);
            return true;
        }

        public bool PostScale(float sx, float sy)
        {
            Transform.Scale(sx, sy, MatrixOrder.Append);
            return true;
        }
    }

    public class Canvas : Java.Lang.Object
    {
        private readonly Bitmap m_bitmap;

        public Canvas(Bitmap bitmap)
        {
            m_bitmap = bitmap;
        }

        public int Width
        {
            get { return m_bitmap.Width; }
        }

        public int Height
        {
            get { return m_bitmap.Height; }
        }

        private System.Drawing.Graphics Graphics(Paint paint)
        {
            var g = System.Drawing.Graphics.FromImage(m_bitmap.Image);
            g.SmoothingMode = paint != null && paint.AntiAlias ? SmoothingMode.AntiAlias : SmoothingMode.None;
            return g;
        }

        private static System.Drawing.Pen Pen(Paint paint)
        {
            var pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(paint.Color.ToArgb()), System.Math.Max(1f, paint.StrokeWidth));
            if (paint.StrokeJoin == Paint.Join.Round)
            {
                pen.LineJoin = LineJoin.Round;
            }
            return pen;
        }

        public void DrawPath(Path path, Paint paint)
        {
            using (var g = Graphics(paint))
            {
                if (paint.PaintStyle == Paint.Style.Fill)
                {
                    using (var brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(paint.Color.ToArgb())))
                    {
                        g.FillPath(brush, path.Shape);
                    }
                }
                else
                {
                    using (var pen = Pen(paint))
                    {
                        g.DrawPath(pen, path.Shape);
                    }
                }
            }
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            using (var g = Graphics(paint))
            using (var pen = Pen(paint))
            {
                g.DrawLine(pen, startX, startY, stopX, stopY);
            }
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
            using (var g = Graphics(paint))
            {
                if (paint.PaintStyle == Paint.Style.Fill)
                {
                    using (var brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(paint.Color.ToArgb())))
                    {
                        g.FillEllipse(brush, cx - radius, cy - radius, 2 * radius, 2 * radius);
                    }
                }
                else
                {
                    using (var pen = Pen(paint))
                    {
                        g.DrawEllipse(pen, cx - radius, cy - radius, 2 * radius, 2 * radius);
                    }
                }
            }
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
            using (var g = Graphics(paint))
            using (var font = paint.Font())
            using (var brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(paint.Color.ToArgb())))
            {
                float width = g.MeasureString(text, font).Width;
                float left = paint.TextAlign == Paint.Align.Center ? x - width / 2 : x;
                g.DrawString(text, font, brush, left, y + paint.Ascent());
            }
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            using (var g = Graphics(paint))
            {
                g.DrawImage(bitmap.Image, left, top, bitmap.Width, bitmap.Height);
            }
        }
    }
}
