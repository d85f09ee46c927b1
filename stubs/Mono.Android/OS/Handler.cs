// Stand-in for Android: Android.OS.Handler, posts work to a looper's queue.
using System;

namespace Android.OS
{
    public class Handler : Java.Lang.Object
    {
        private readonly Looper m_looper;

        public Handler() : this(Looper.MyLooper())
        {
        }

        public Handler(Looper looper)
        {
            if (looper == null)
            {
                throw new Java.Lang.RuntimeException("Can't create handler inside thread that has not called Looper.prepare()");
            }
            m_looper = looper;
        }

        public Looper Looper
        {
            get { return m_looper; }
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            return m_looper.Enqueue(action, delayMillis, this);
        }

        /// <summary>With a null token, removes every callback this handler has queued.</summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token)
        {
            m_looper.RemoveAll(this, null);
        }
    }
}
