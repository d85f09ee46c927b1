// Stand-in for Android: Android.Views.View. A view keeps its state (id, tags, visibility, enabled,
// background, padding, layout parameters) and raises its events when the device taps it. Sizes
// come from a plain measure of the view tree (see ViewGroup), on a 720 x 1280 screen.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Sizes and positions are worked out afresh from the layout parameters on every read, not kept
    /// from a layout pass. On Android they stay 0 until the view has been laid out.
    /// </summary>
    public class View : Java.Lang.Object
    {
        private readonly Context m_context;
        private readonly Dictionary<int, Java.Lang.Object> m_keyedTags = new Dictionary<int, Java.Lang.Object>();
        private IOnTouchListener m_touchListener;
        private ViewGroup.LayoutParams m_layoutParams;
        internal Android.App.Activity ContextMenuActivity;
        internal ViewGroup ParentGroup;
        internal Window AttachedWindow;
        internal int BackgroundResource;

        public View(Context context)
        {
            m_context = context;
            Visibility = ViewStates.Visible;
            Enabled = true;
        }

        /// <summary>The layout inflater sets the attributes read from the layout file.</summary>
        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        /// <summary>
        /// defStyleAttr is ignored here; Android applies that style attribute.
        /// </summary>
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Visibility = ViewStates.Visible;
            Enabled = true;
        }

        internal const int NoId = -1;

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public Context Context
        {
            get { return m_context; }
        }

        public int Id { get; set; } = NoId;

        public Java.Lang.Object Tag { get; set; }

        public virtual ViewStates Visibility { get; set; }

        public virtual bool Enabled { get; set; }

        public bool Focusable { get; set; }

        public bool FocusableInTouchMode { get; set; }

        public bool Clickable { get; set; }

        public bool VerticalScrollBarEnabled { get; set; } = true;

        public bool DrawingCacheEnabled { get; set; }

        public Drawable Background { get; set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        internal int ScrollX { get; private set; }

        internal int ScrollY { get; private set; }

        public ViewGroup.LayoutParams LayoutParameters
        {
            get { return m_layoutParams; }
            set { m_layoutParams = value; }
        }

        public IViewParent Parent
        {
            get { return ParentGroup; }
        }

        /// <summary>The token of the window the view is shown in, or null when it is not attached.</summary>
        public IBinder WindowToken
        {
            get
            {
                Window window = RootWindow;
                return window == null ? null : window.Token;
            }
        }

        internal Window RootWindow
        {
            get
            {
                View view = this;
                while (view.ParentGroup != null)
                {
                    view = view.ParentGroup;
                }
                return view.AttachedWindow;
            }
        }

        public int Width
        {
            get { return MeasureWidth(); }
        }

        public int Height
        {
            get { return MeasureHeight(); }
        }

        public int Top
        {
            get { return ParentGroup == null ? 0 : ParentGroup.ChildTop(this); }
        }

        public int Left
        {
            get { return ParentGroup == null ? 0 : ParentGroup.ChildLeft(this); }
        }

        public int Right
        {
            get { return Left + Width; }
        }

        public static View Inflate(Context context, int resource, ViewGroup root)
        {
            return LayoutInflater.From(context).Inflate(resource, root);
        }

        public virtual View FindViewById(int id)
        {
            return id == Id ? this : null;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        /// <summary>
        /// Any key is accepted here; Android throws IllegalArgumentException for a key that is not
        /// an id from the app's resources.
        /// </summary>
        public void SetTag(int key, Java.Lang.Object tag)
        {
            m_keyedTags[key] = tag;
        }

        public Java.Lang.Object GetTag(int key)
        {
            Java.Lang.Object tag;
            return m_keyedTags.TryGetValue(key, out tag) ? tag : null;
        }

        public virtual void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
            BackgroundResource = 0;
        }

        public void SetBackgroundResource(int resid)
        {
            BackgroundResource = resid;
            Background = resid == 0 ? null : Android.Content.Res.Resources.Instance.GetDrawable(resid);
        }

        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetOnTouchListener(IOnTouchListener l)
        {
            m_touchListener = l;
        }

        /// <summary>
        /// Both Invalidate overloads do nothing here; Android schedules a redraw of the view.
        /// </summary>
        public void Invalidate()
        {
        }

        public void Invalidate(int l, int t, int r, int b)
        {
        }

        public void RefreshDrawableState()
        {
        }

        /// <summary>
        /// Only the offsets are stored here; Android also calls OnScrollChanged and redraws.
        /// </summary>
        public void ScrollTo(int x, int y)
        {
            ScrollX = x;
            ScrollY = y;
        }

        /// <summary>Runs the action on the UI thread after what is queued there now.</summary>
        public bool Post(Action action)
        {
            Android.Host.Phone.Post(action);
            // This always reports true; Android returns false when the action cannot be queued.
            return true;
        }

        public void GetLocationOnScreen(int[] location)
        {
            int x = 0;
            int y = 0;
            for (View view = this; view != null; view = view.ParentGroup)
            {
                x += view.Left - (view.ParentGroup == null ? 0 : view.ParentGroup.ScrollX);
                y += view.Top - (view.ParentGroup == null ? 0 : view.ParentGroup.ScrollY);
            }
            location[0] = x;
            location[1] = y;
        }

        /// <summary>A tap: raises Click; false when nothing listens.</summary>
        public virtual bool PerformClick()
        {
            EventHandler click = Click;
            if (click != null)
            {
                click(this, EventArgs.Empty);
                return true;
            }
            return false;
        }

        /// <summary>A long press: raises LongClick, else opens the context menu registered for the view.</summary>
        internal virtual bool PerformLongClick()
        {
            EventHandler<LongClickEventArgs> longClick = LongClick;
            if (longClick != null)
            {
                var args = new LongClickEventArgs(true);
                longClick(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return ShowContextMenu();
        }

        /// <summary>Opens the context menu registered for the view, else asks its parents (a list gives the menu the row's info).</summary>
        public bool ShowContextMenu()
        {
            if (ContextMenuActivity == null)
            {
                return ParentGroup != null && ParentGroup.ShowContextMenuForChild(this);
            }
            return Android.Host.Menus.OpenContextMenu(ContextMenuActivity, this, null);
        }

        internal bool HasClickHandler
        {
            get { return Click != null; }
        }

        /// <summary>Gives or takes the focus, raising FocusChange.</summary>
        internal void SetFocused(bool hasFocus)
        {
            EventHandler<FocusChangeEventArgs> focusChange = FocusChange;
            if (focusChange != null)
            {
                focusChange(this, new FocusChangeEventArgs(hasFocus));
            }
        }

        /// <summary>Whether the view takes touches itself (a touch listener, or its own OnTouchEvent).</summary>
        internal bool HandlesTouches
        {
            get
            {
                return m_touchListener != null
                    || GetType().GetMethod("OnTouchEvent", new[] { typeof(MotionEvent) }).DeclaringType != typeof(View);
            }
        }

        /// <summary>A touch: the touch listener first, then OnTouchEvent.</summary>
        internal bool DispatchTouchEvent(MotionEvent e)
        {
            if (m_touchListener != null && Enabled && m_touchListener.OnTouch(this, e))
            {
                return true;
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        /// <summary>
        /// Only OnDraw runs here; Android's Draw also paints the background and decorations such as
        /// scroll bars.
        /// </summary>
        public virtual void Draw(Canvas canvas)
        {
            OnDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        internal int MeasureWidth()
        {
            return Measure(m_layoutParams == null ? ViewGroup.LayoutParams.WrapContent : m_layoutParams.Width, true, false);
        }

        internal int MeasureHeight()
        {
            return Measure(m_layoutParams == null ? ViewGroup.LayoutParams.WrapContent : m_layoutParams.Height, false, false);
        }

        /// <summary>The size a parent that wraps its content counts for this view (match_parent counts as wrap).</summary>
        internal int MeasureForParent(bool width)
        {
            return Measure(m_layoutParams == null ? ViewGroup.LayoutParams.WrapContent : width ? m_layoutParams.Width : m_layoutParams.Height, width, true);
        }

        private int Measure(int spec, bool width, bool forParent)
        {
            if (Visibility == ViewStates.Gone)
            {
                return 0;
            }
            if (spec >= 0)
            {
                return spec;
            }
            if (spec == ViewGroup.LayoutParams.MatchParent && !forParent)
            {
                if (ParentGroup != null)
                {
                    return width ? ParentGroup.Width - ParentGroup.PaddingLeft - ParentGroup.PaddingRight
                        : ParentGroup.Height - ParentGroup.PaddingTop - ParentGroup.PaddingBottom;
                }
                return width ? DisplayMetrics.ScreenWidth : DisplayMetrics.ScreenHeight;
            }
            return width ? ContentWidth() + PaddingLeft + PaddingRight : ContentHeight() + PaddingTop + PaddingBottom;
        }

        /// <summary>The size of what the view shows, for wrap_content.</summary>
        internal virtual int ContentWidth()
        {
            return 0;
        }

        internal virtual int ContentHeight()
        {
            return 0;
        }

        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }

        public interface IOnTouchListener : IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; private set; }
        }
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public interface IViewParent : IJavaObject
    {
        IViewParent Parent { get; }
    }
}
