// Stand-in for Android: Java.Lang.Throwable and the Java exceptions the code names.
namespace Java.Lang
{
    public class Throwable : System.Exception, Android.Runtime.IJavaObject
    {
        /// <summary>
        /// Handle is a fixed non-zero value here, not a JNI reference as in Xamarin.Android.
        /// </summary>
        private System.IntPtr m_handle = new System.IntPtr(1);

        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public Throwable(string message, System.Exception inner) : base(message, inner)
        {
        }

        public System.IntPtr Handle
        {
            get { return m_handle; }
        }

        public void Dispose()
        {
            // Dispose only clears the handle, and nothing on the Java side is released.
            m_handle = System.IntPtr.Zero;
        }

        /// <summary>Wraps a .NET exception the way the runtime hands it to Java code.</summary>
        public static Throwable FromException(System.Exception e)
        {
            return e as Throwable ?? new Throwable(e.Message, e);
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException()
        {
        }

        public RuntimeException(string message) : base(message)
        {
        }
    }
}

namespace Android.Content
{
    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }
}

namespace Java.Lang
{
    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }
}

namespace Java.Lang
{
    public class ClassCastException : RuntimeException
    {
        public ClassCastException(string message) : base(message)
        {
        }
    }
}

namespace Java.Lang
{
    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }
}

namespace Java.Lang
{
    public class IndexOutOfBoundsException : RuntimeException
    {
        public IndexOutOfBoundsException(string message) : base(message)
        {
        }
    }
}
