/*
 * A touch-drawing view that turns finger gestures into freehand strokes, straight lines, circles
 * or rectangles, keeps each finished shape with its own paint, and can export the result as a
 * compressed bitmap. OnTouchEvent sends each event to a handler for the current mode. On Down the
 * handler calls SetUpPaint to start a new path, on Move it rebuilds a preview, and on Up it stores
 * the shape through StorePath, which tells the undo listener. OnDraw paints the stored shapes and
 * then the path in progress, and it records the canvas size that the line and rectangle redraw
 * padding depends on. Save briefly switches the background to white while it renders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.ConnectMobile4.Support;
using static Android.Graphics.Paint;
using Path = Android.Graphics.Path;
using Log = Aldator.Common.Log;

namespace Aldator.ConnectMobile4.Signature
{
    public class SketchView : ImageView
    {
        #region Properties 

        /// <summary>
        /// Width used by the next stroke only; SetUpPaint copies it into the paint when a gesture
        /// starts, so changing it mid-stroke has no effect until the next Down.
        /// </summary>
        private float m_strokeWidth = 5f;
        private Color m_brushColour = Color.Black;
        /// <summary>
        /// Half the stroke width, added around the dirty rectangle when invalidating so the outer
        /// edge of a thick stroke is repainted too.
        /// </summary>
        private float m_halfStrokeWidth;

        /// <summary>
        /// Previous touch point in freehand mode; ResetDirtyRect spans from here to the new point.
        /// </summary>
        private float m_lastTouchX;
        private float m_lastTouchY;
        private Paint m_paint = new Paint();
        private Path m_path = new Path();
        /// <summary>
        /// Finished shapes with the paint each was drawn with; OnDraw walks it in enumeration order
        /// and Undo removes the entry at the last enumeration position.
        /// </summary>
        private Dictionary<Path, Paint> m_pathMap = new Dictionary<Path, Paint>();
        /// <summary>
        /// Area to repaint after a touch event, rebuilt by the Reset helpers for each event.
        /// </summary>
        private RectF m_dirtyRect = new RectF();
        ViewGroup m_Content;
        ISketchUndo m_sketchUndo;
        bool m_loadingBitmap;
        /// <summary>
        /// Canvas size seen by the last OnDraw; it stays 0 until the first draw, which makes the
        /// line padding 0.
        /// </summary>
        int m_canvasWidth;
        int m_canvasHeight;

        /// <summary>
        /// Start point of the line, circle or rectangle in progress; the circle handlers use it as
        /// the centre.
        /// </summary>
        private float m_lineStartX = 2147483647f;
        private float m_lineStartY = 2147483647f;
        /// <summary>
        /// The value 2147483647f marks that no previous end point exists yet; ResetLineDirtyRect
        /// skips the last point while either coordinate holds it.
        /// </summary>
        private float m_lineLastX = 2147483647f;
        private float m_lineLastY = 2147483647f;
        /// <summary>
        /// While set, OnTouchEvent consumes touches without drawing.
        /// </summary>
        bool m_locked;

        public bool Locked
        {
            get { return m_locked; }
            set { m_locked = value; }
        }

        Context m_context;
        #endregion

        #region Constructors

        public SketchView(Context context, IAttributeSet attrs, ViewGroup parentViewGroup) : base(context, attrs)
        {
            m_Content = parentViewGroup;
            m_context = context;

            // The undo listener is the hosting context itself, if it implements ISketchUndo;
            // otherwise undo notifications are skipped.
            if (context is ISketchUndo)
            {
                m_sketchUndo = (ISketchUndo)context;
            }
        }
        #endregion
        #region Public methods

        public void ChangeBrushWidth(float newWidth)
        {
            m_strokeWidth = newWidth;
        }

        public void ChangeBrushColour(Color newColour)
        {
            m_brushColour = newColour;
        }
        #endregion

        #region Private helpers

        /// <summary>
        /// Starts a new gesture with a fresh path and a fresh copy of the paint, so a path and
        /// paint already in m_pathMap are never changed by later strokes or brush changes.
        /// </summary>
        void SetUpPaint()
        {
            m_path = new Path();
            var paint = new Paint();
            paint.Set(m_paint);
            m_paint = paint;
            m_halfStrokeWidth = m_strokeWidth / 2;

            m_paint.AntiAlias = true;
            m_paint.Color = m_brushColour;
            m_paint.SetStyle(Paint.Style.Stroke);
            m_paint.StrokeJoin = Paint.Join.Round;
            m_paint.StrokeWidth = m_strokeWidth;
        }

        /// <summary>
        /// Stores the path in progress with its paint, or replaces the paint if the same path is
        /// already present, and then reports that undo is available.
        /// </summary>
        private void StorePath()
        {
            if (!m_pathMap.ContainsKey(m_path))
            {
                m_pathMap.Add(m_path, m_paint);
            }
            else
            {
                m_pathMap[m_path] = m_paint;
            }

            if (m_sketchUndo != null)
            {
                m_sketchUndo.UndoStatusChanged(true);
            }
        }

        /// <summary>
        /// Draws the view into an RGB565 bitmap, optionally rescales it, and returns it along with
        /// its compressed bytes. It returns null on a zero-size view, and on an exception it
        /// returns whatever bitmap was already made, with a null buffer if compression was not
        /// reached.
        /// </summary>
        public Bitmap Save(out byte [] bitmapAsBuffer, int requiredWidth, int requiredHeight, Bitmap.CompressFormat format)
        {
            Bitmap bitmap = null;
            bitmapAsBuffer = null;

            try
            {
                // A white background is set for the capture; the finally block restores the normal
                // background colour on every path, including the early return.
                this.SetBackgroundDrawableColour(Android.Graphics.Color.White, m_context);

                if (Width == 0 || Height == 0)
                {
                    Log.WriteLog("Could not save a sketch as the width and / or height were 0", ELogType.Error);
                    return null;
                }

                Bitmap unscaledBitmap = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Rgb565);
                Canvas canvas = new Canvas(unscaledBitmap);
                Draw(canvas);

                using (MemoryStream ms = new MemoryStream())
                {
                    // A required size of 0 or less in either dimension keeps the full-size
                    // capture.
                    if (requiredWidth > 0 && requiredHeight > 0)
                    {
                        bitmap = DownScaleBitmap(unscaledBitmap, requiredWidth, requiredHeight);
                        // The full-size bitmap is released once the scaled copy exists, since only
                        // the copy is returned.
                        unscaledBitmap.Recycle();
                        unscaledBitmap.Dispose();
                    }
                    else
                    {
                        bitmap = unscaledBitmap;
                    }

                    // The quality of 50 affects lossy formats such as JPEG; Android ignores it for
                    // PNG.
                    bitmap.Compress(format, 50, ms);
                    bitmapAsBuffer = ms.ToArray();
                }
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(5795, "A problem occurred saving a sketch", ex, 2);
            }
            finally
            {
                this.SetBackgroundDrawableColour(Color.ParseColor("#4fa5d5"), m_context);
            }

            return bitmap;
        }

        /// <summary>
        /// Uses a 300 by 300 target when downSize is true, and passes 0 by 0 otherwise, which means
        /// no scaling.
        /// </summary>
        public Bitmap Save(out byte[] bitmapAsBuffer, bool downSize, Bitmap.CompressFormat format)
        {
            if (downSize)
            {
                return Save(out bitmapAsBuffer, 300, 300, format);
            }
            else
            {
                return Save(out bitmapAsBuffer, 0, 0, format);
            }
        }

        /// <summary>
        /// Scales by the larger of the two ratios, so the aspect ratio is kept and both sides reach
        /// at least the requested size. For a 1000x500 source and a 300x300 target, ratioX is 0.3
        /// and ratioY is 0.6, so the result is 600x300. A source smaller than the target is scaled
        /// up.
        /// </summary>
        Bitmap DownScaleBitmap(Bitmap source, int requiredWidth, int requiredHeight)
        {
            float ratioX = requiredWidth / (float)source.Width;
            float ratioY = requiredHeight / (float)source.Height;
            float ratio = Math.Max(ratioX, ratioY);
            int newWidth = (int)(source.Width * ratio);
            int newHeight = (int)(source.Height * ratio);
            return Bitmap.CreateScaledBitmap(source, newWidth, newHeight, true);
        }

        /// <summary>
        /// Removes one stored shape, empties its path so it draws nothing, and redraws the whole
        /// view. The listener is always told whether any shapes remain, even when nothing was
        /// removed.
        /// </summary>
        public void Undo()
        {
            if (m_pathMap.Count > 0)
            {
                KeyValuePair<Path, Paint> item = m_pathMap.ElementAt(m_pathMap.Count - 1);
                m_pathMap.Remove(item.Key);
                item.Key.Reset();

                Invalidate();
            }

            if (m_sketchUndo != null)
            {
                m_sketchUndo.UndoStatusChanged(m_pathMap.Count > 0);
            }
        }

        /// <summary>
        /// Empties every stored path and the one in progress, then starts a new map; the undo
        /// listener is not notified here.
        /// </summary>
        public void Clear()
        {
            foreach (KeyValuePair<Path, Paint> kv in m_pathMap)
            {
                kv.Key.Reset();
            }

            m_pathMap = new Dictionary<Path, Paint>();

            m_path.Reset();
            Invalidate();
        }
        #endregion

        #region Drawing

        /// <summary>
        /// While a bitmap is being loaded, only the ImageView's own drawing runs. Otherwise the
        /// stored shapes are drawn first and the path in progress last, so it appears on top.
        /// </summary>
        protected override void OnDraw(Canvas canvas)
        {
            if (m_loadingBitmap)
            {
                base.OnDraw(canvas);
            }
            else
            {
                for (int i = 0; i < m_pathMap.Count; i++)
                {
                    KeyValuePair<Path, Paint> kv = m_pathMap.ElementAt(i);
                    canvas.DrawPath(kv.Key, kv.Value);
                }

                canvas.DrawPath(m_path, m_paint);
            }

            // Recorded on every draw so ResetLineDirtyRect can pad by a share of the current
            // canvas size.
            m_canvasWidth = canvas.Width;
            m_canvasHeight = canvas.Height;
        }

        #endregion
        #region Touch Events

        enum SketchMode
        {
            Smooth,
            Line,
            Circle,
            Rectangle,
        };

        /// <summary>
        /// Defaults to Smooth, the first enum value, so freehand drawing is active until another
        /// SetUp method is called.
        /// </summary>
        private SketchMode m_mode;

        public void SetUpDrawLine()
        {
            m_mode = SketchMode.Line;
        }

        public void SetUpDrawCircle()
        {
            m_mode = SketchMode.Circle;
        }

        public void SetUpDrawRectangle()
        {
            m_mode = SketchMode.Rectangle;
        }

        public void SetUpFreeDraw()
        {
            m_mode = SketchMode.Smooth;
        }

        private float m_lastRadius;
        /// <summary>
        /// Down records the centre and returns without redrawing. Move and Up clear the path and
        /// add a circle through the current finger distance, and Up also stores it. The whole view
        /// is invalidated rather than just the dirty rectangle.
        /// </summary>
        public void DrawCircle(MotionEvent e)
        {
            var eventX = e.GetX();
            var eventY = e.GetY();

            switch (e.Action)
            {
                case MotionEventActions.Down:
                    SetUpPaint();
                    //circle does not move to X and Y since this will be the center of our circle
                    m_lineStartX = eventX;
                    m_lineStartY = eventY;
                    // Clears the previous end point so the first bounding box uses only the start
                    // and current points.
                    m_lineLastX = 2147483647f;
                    m_lineLastY = 2147483647f;
                    return;
                case MotionEventActions.Move:
                    m_path.Reset();
                    ProcessCircle(eventX, eventY);

                    break;
                case MotionEventActions.Up:
                    m_path.Reset();
                    ProcessCircle(eventX, eventY);

                    StorePath();

                    break;
            }

            Invalidate();
        }

        /// <summary>
        /// Same Down, Move and Up flow as DrawCircle, but the path becomes an axis-aligned
        /// rectangle between the start point and the finger, and only the padded dirty rectangle is
        /// invalidated.
        /// </summary>
        public  void DrawRectangle(MotionEvent e)
        {
            var eventX = e.GetX();
            var eventY = e.GetY();

            switch (e.Action)
            {
                case MotionEventActions.Down:
                    SetUpPaint();
                    m_path.MoveTo(eventX, eventY);
                    m_lineStartX = eventX;
                    m_lineStartY = eventY;
                    m_lineLastX = 2147483647f;
                    m_lineLastY = 2147483647f;
                    return;
                case MotionEventActions.Move:

                    m_path.Reset();
                    ProcessRectangle(eventX, eventY);

                    break;
                case MotionEventActions.Up:

                    m_path.Reset();
                    ProcessRectangle(eventX, eventY);

                    StorePath();

                    break;
            }

            Invalidate((int)(m_dirtyRect.Left - m_halfStrokeWidth),
                 (int)(m_dirtyRect.Top - m_halfStrokeWidth),
                 (int)(m_dirtyRect.Right + m_halfStrokeWidth),
                 (int)(m_dirtyRect.Bottom + m_halfStrokeWidth));
        }

        /// <summary>
        /// Each Move replaces the whole path with one segment from the fixed start point to the
        /// finger, so the preview follows the finger as a straight line; Up stores the last
        /// segment.
        /// </summary>
        public void DrawLine(MotionEvent e)
        {
            var eventX = e.GetX();
            var eventY = e.GetY();

            switch (e.Action)
            {
                case MotionEventActions.Down:
                    SetUpPaint();

                    m_path.MoveTo(eventX, eventY);
                    m_lineStartX = eventX;
                    m_lineStartY = eventY;
                    m_lineLastX = 2147483647f;
                    m_lineLastY = 2147483647f;


                    return;
                case MotionEventActions.Move:

                    m_path.Reset();
                    ProcessLine(eventX, eventY);

                    break;
                case MotionEventActions.Up:
                    m_path.Reset();
                    ProcessLine(eventX, eventY);

                    StorePath();

                    break;
            }

            Invalidate((int)(m_dirtyRect.Left - m_halfStrokeWidth),
                          (int)(m_dirtyRect.Top - m_halfStrokeWidth),
                          (int)(m_dirtyRect.Right + m_halfStrokeWidth),
                          (int)(m_dirtyRect.Bottom + m_halfStrokeWidth));
        }


        /// <summary>
        /// Appends to the freehand path every batched historical point and then the current point,
        /// widening the dirty rectangle from the last touch to cover them all.
        /// </summary>
        private void ProcessFragment(MotionEvent e)
        {
            float eventX = e.GetX();
            float eventY = e.GetY();

            // When the hardware tracks events faster than they are delivered, the
            // event will contain a history of those skipped points.

            ResetDirtyRect(eventX, eventY);

            // Historical points come oldest first, so adding them in index order keeps the stroke
            // in the order it was drawn.
            int historySize = e.HistorySize;
            for (int i = 0; i < historySize; i++)
            {
                float historicalX = e.GetHistoricalX(i);
                float historicalY = e.GetHistoricalY(i);

                ExpandDirtyRect(historicalX, historicalY);
                m_path.LineTo(historicalX, historicalY);
            }
            m_path.LineTo(eventX, eventY);
        }

        /// <summary>
        /// Records the end point after computing the dirty box, so the next event's box also covers
        /// this segment's old end and the stale preview gets erased.
        /// </summary>
        private void ProcessLine(float eventX, float eventY)
        {
            m_path.MoveTo(m_lineStartX, m_lineStartY);
            m_path.LineTo(eventX, eventY);
            ResetLineDirtyRect(eventX, eventY);

            m_lineLastX = eventX;
            m_lineLastY = eventY;
        }

        private void ProcessCircle(float eventX, float eventY)
        {

            var lineStartX = m_lineStartX;
            var lineStartY = m_lineStartY;

            // The radius is the larger of the horizontal and vertical distances to the centre;
            // with the centre at (100,100) and the finger at (130,160) the radius is 60.
            float radius = Math.Max(Math.Abs(m_lineStartX - eventX), Math.Abs(m_lineStartY - eventY));

            m_path.MoveTo(lineStartX, lineStartY);
            m_path.AddCircle(lineStartX, lineStartY, radius, Path.Direction.Cw);

            ResetCircleDirtyRect(radius);

            m_lastRadius = radius;
        }

        private void ResetCircleDirtyRect(float radius)
        {
            // Uses the larger of the new and previous radius, which may come from an earlier
            // circle since it is not reset on Down. The box extends only 5% of that radius from
            // the centre; with a radius of 200 it reaches 10 pixels each way.
            float maxR = Math.Max(radius, m_lastRadius);
            float boundingBoxRadius = maxR * 0.05f;
            float circleLeft = m_lineStartX - boundingBoxRadius;
            float circleRight = m_lineStartX + boundingBoxRadius;
            float circleTop = m_lineStartY - boundingBoxRadius;
            float circleBottom = m_lineStartY + boundingBoxRadius;

            m_dirtyRect.Left = circleLeft;
            m_dirtyRect.Right = circleRight;
            m_dirtyRect.Top = circleTop;
            m_dirtyRect.Bottom = circleBottom;
        }

        private void ProcessRectangle(float eventX, float eventY)
        {
            m_path.MoveTo(m_lineStartX, m_lineStartY);

            // Min and Max make the corners correct whichever way the finger moves. A start of
            // (200,50) and a finger at (120,90) give left 120, top 50, right 200, bottom 90.
            float rectLeft = Math.Min(m_lineStartX, eventX);
            float rectTop = Math.Min(m_lineStartY, eventY);
            float rectRight = Math.Max(m_lineStartX, eventX);
            float rectBottom = Math.Max(m_lineStartY, eventY);

            m_path.AddRect(rectLeft, rectTop, rectRight, rectBottom, Path.Direction.Cw);
            ResetLineDirtyRect(eventX, eventY);

            m_lineLastX = eventX;
            m_lineLastY = eventY;
        }

        private void ResetLineDirtyRect(float eventX, float eventY)
        {
            // The box covers the start point, the current point and, once it exists, the previous
            // end point, so both the old and the new preview are repainted.
            List<float> xList = new List<float>() { eventX, m_lineStartX };
            List<float> yList = new List<float>() { eventY, m_lineStartY };

            if (m_lineLastX != 2147483647f && m_lineLastY != 2147483647f)
            {
                xList.Add(m_lineLastX);
                yList.Add(m_lineLastY);
            }

            //pad the bounding box by 5% of the canvas to be sure that the entire line is in the box
            int horizontal = (int)(m_canvasWidth * 0.05);
            // On an 800x400 canvas the padding is 40 pixels horizontally and 20 vertically.
            int vertical = (int)(m_canvasHeight * 0.05);

            m_dirtyRect.Left = xList.Min() - horizontal;
            m_dirtyRect.Right = xList.Max() + horizontal;
            m_dirtyRect.Top = yList.Min() - vertical;
            m_dirtyRect.Bottom = yList.Max() + vertical;
        }

        /// <summary>
        /// Events are always reported as handled, including while locked, so the view keeps getting
        /// the rest of the gesture. An exception is reported and the event is marked unhandled.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            try
            {
                if (Locked)
                {
                    return true;
                }

                switch (m_mode)
                {
                    case SketchMode.Smooth:
                        DrawFragment(e);
                        break;
                    case SketchMode.Circle:
                        DrawCircle(e);
                        break;
                    case SketchMode.Line:
                        DrawLine(e);
                        break;
                    case SketchMode.Rectangle:
                        DrawRectangle(e);
                        break;
                }

                return true;
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(6765, "A problem occurred in SketchView.OnTouchEvent", ex, 2);
            }

            return false;
        }

        /// <summary>
        /// Freehand mode. Down starts the path at the finger, Move extends it through
        /// ProcessFragment, and Up extends it one last time and stores it.
        /// </summary>
        void DrawFragment(MotionEvent e)
        {
            float eventX = e.GetX();
            float eventY = e.GetY();

            switch (e.Action)
            {
                case MotionEventActions.Down:
                    SetUpPaint();
                    m_path.MoveTo(eventX, eventY);
                    m_lastTouchX = eventX;
                    m_lastTouchY = eventY;
                    // There is no end point yet, so don't waste cycles invalidating.
                    return;
                case MotionEventActions.Move:
                    // Start tracking the dirty region.
                    ProcessFragment(e);
                    break;
                case MotionEventActions.Up:
                    ProcessFragment(e);
                    StorePath();
                    break;
            }
            // Draw from dirtyRect to relevant pixels left over from previous draw.
            Invalidate((int)(m_dirtyRect.Left - m_halfStrokeWidth),
                (int)(m_dirtyRect.Top - m_halfStrokeWidth),
                (int)(m_dirtyRect.Right + m_halfStrokeWidth),
                (int)(m_dirtyRect.Bottom + m_halfStrokeWidth));

            // Saved after invalidating, so the next event's dirty rectangle starts from this
            // point.
            m_lastTouchX = eventX;
            m_lastTouchY = eventY;
        }


        private void ExpandDirtyRect(float historicalX, float historicalY)
        {
            // The else-if is enough because Left never exceeds Right, so a point cannot lie beyond
            // both edges at once.
            if (historicalX < m_dirtyRect.Left)
            {
                m_dirtyRect.Left = historicalX;
            }
            else if (historicalX > m_dirtyRect.Right)
            {
                m_dirtyRect.Right = historicalX;
            }

            if (historicalY < m_dirtyRect.Top)
            {
                m_dirtyRect.Top = historicalY;
            }
            else if (historicalY > m_dirtyRect.Bottom)
            {
                m_dirtyRect.Bottom = historicalY;
            }
        }

        /// <summary>
        /// Starts the dirty rectangle as the box between the previous and the current touch;
        /// ExpandDirtyRect then widens it for historical points.
        /// </summary>
        private void ResetDirtyRect(float eventX, float eventY)
        {
            m_dirtyRect.Left = Math.Min(m_lastTouchX, eventX);
            m_dirtyRect.Right = Math.Max(m_lastTouchX, eventX);
            m_dirtyRect.Top = Math.Min(m_lastTouchY, eventY);
            m_dirtyRect.Bottom = Math.Max(m_lastTouchY, eventY);
        }

        #endregion

        /// <summary>
        /// While the flag is set, OnDraw shows the loaded image instead of the strokes. A
        /// background thread clears the flag after about one second, even if SetImageBitmap throws.
        /// </summary>
        public void LoadBitmap(Bitmap bMap)
        {
            try
            {
                m_loadingBitmap = true;
                SetImageBitmap(bMap);
            }
            finally
            {
                new Thread(ClearLoadingBitmapFlag).Start();
            }
        }

        /// <summary>
        /// Runs on its own thread and does not request a redraw, so the strokes reappear at the
        /// next draw that follows.
        /// </summary>
        void ClearLoadingBitmapFlag()
        {
            Thread.Sleep(1000);
            m_loadingBitmap = false;
        }
    }
}
