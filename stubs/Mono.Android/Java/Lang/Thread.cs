// Stand-in for Android: Java.Lang.Thread (the default handler for uncaught exceptions).
namespace Java.Lang
{
    public class Thread : Object
    {
        private readonly System.Threading.Thread m_thread;

        internal Thread(System.Threading.Thread thread)
        {
            m_thread = thread;
        }

        /// <summary>Called with an exception nobody caught, before the app is stopped.</summary>
        public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }

        public static Thread CurrentThread()
        {
            return new Thread(System.Threading.Thread.CurrentThread);
        }

        public interface IUncaughtExceptionHandler : Android.Runtime.IJavaObject
        {
            void UncaughtException(Thread t, Throwable e);
        }
    }
}
