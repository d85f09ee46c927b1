// Stand-in for Android: Android.Views.SurfaceView and its holder; the surface exists while the view
// is on screen (the holder's callbacks hear of it when added).
using System.Collections.Generic;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Each added callback hears SurfaceCreated and SurfaceChanged once, soon after it is added,
    /// and never hears SurfaceDestroyed. Android ties these calls to the surface's life on screen.
    /// </summary>
    public class SurfaceView : View
    {
        private readonly SurfaceHolder m_holder;

        public SurfaceView(Context context) : base(context)
        {
            m_holder = new SurfaceHolder(this);
        }

        public SurfaceView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            m_holder = new SurfaceHolder(this);
        }

        public ISurfaceHolder Holder
        {
            get { return m_holder; }
        }

        private sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            private readonly SurfaceView m_view;
            private readonly List<ISurfaceHolderCallback> m_callbacks = new List<ISurfaceHolderCallback>();

            public SurfaceHolder(SurfaceView view)
            {
                m_view = view;
            }

            /// <summary>The surface is made once the current work on the UI thread is done.</summary>
            public void AddCallback(ISurfaceHolderCallback callback)
            {
                m_callbacks.Add(callback);
                Android.Host.Phone.Post(() =>
                {
                    callback.SurfaceCreated(this);
                    callback.SurfaceChanged(this, Android.Graphics.Format.Rgba8888, m_view.Width, m_view.Height);
                });
            }
        }
    }

    public interface ISurfaceHolder : Android.Runtime.IJavaObject
    {
        void AddCallback(ISurfaceHolderCallback callback);
    }

    public interface ISurfaceHolderCallback : Android.Runtime.IJavaObject
    {
        void SurfaceChanged(ISurfaceHolder holder, [Android.Runtime.GeneratedEnum] Android.Graphics.Format format, int width, int height);

        void SurfaceCreated(ISurfaceHolder holder);

        void SurfaceDestroyed(ISurfaceHolder holder);
    }
}

namespace Android.Graphics
{
    public enum Format
    {
        Rgba8888 = 1,
    }
}
