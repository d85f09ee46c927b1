// Stand-in for Android: Android.Widget.PopupWindow, a window over the screen holding a view.
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
    public class PopupWindow : Java.Lang.Object
    {
        private View m_content;

        public PopupWindow(View contentView, int width, int height)
        {
            ContentView = contentView;
            Width = width;
            Height = height;
        }

        public View ContentView
        {
            get { return m_content; }
            set
            {
                m_content = value;
                if (m_content != null)
                {
                    m_content.LayoutParameters = new ViewGroup.LayoutParams(Width, Height);
                }
            }
        }

        public int Width { get; set; }

        internal int Height { get; set; }

        public bool OutsideTouchable { get; set; }

        public bool Focusable { get; set; }

        internal bool IsShowing { get; private set; }

        public void SetBackgroundDrawable(Drawable background)
        {
        }

        /// <summary>
        /// Here and in Update, x and y are neither kept nor passed on, and gravity is ignored.
        /// Android places the window by them.
        /// </summary>
        public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y)
        {
            if (m_content != null)
            {
                m_content.LayoutParameters = new ViewGroup.LayoutParams(Width, Height);
            }
            IsShowing = true;
            Android.Host.Windows.Show(this);
        }

        public void Update()
        {
        }

        public void Update(int x, int y, int width, int height)
        {
            Width = width;
            Height = height;
            if (m_content != null)
            {
                m_content.LayoutParameters = new ViewGroup.LayoutParams(width, height);
            }
        }

        public void Dismiss()
        {
            IsShowing = false;
            Android.Host.Windows.Remove(this);
        }
    }
}
