// Stand-in for Android: Java.Lang.Object, the base of every Java-side object. Its Handle is a
// plain number that is set to zero when the object is disposed.
using System;
using System.Threading;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        private static long s_nextHandle;
        private IntPtr m_handle;

        public Object()
        {
            m_handle = new IntPtr(Interlocked.Increment(ref s_nextHandle));
        }

        /// <summary>
        /// The given handle and ownership are ignored and a fresh number is taken, whereas Xamarin
        /// wraps the handle passed in.
        /// </summary>
        public Object(IntPtr handle, JniHandleOwnership transfer) : this()
        {
        }

        public IntPtr Handle
        {
            get { return m_handle; }
        }

        public Class Class
        {
            get { return new Class(GetType()); }
        }

        internal bool IsDisposed
        {
            get { return m_handle == IntPtr.Zero; }
        }

        internal void ThrowIfDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        public void Dispose()
        {
            if (!IsDisposed)
            {
                Dispose(true);
                m_handle = IntPtr.Zero;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public override string ToString()
        {
            return GetType().FullName + "@" + ((long)m_handle).ToString("x");
        }

        public static implicit operator Object(string value)
        {
            return value == null ? null : new String(value);
        }

        public static implicit operator Object(int value)
        {
            return new Integer(value);
        }

        public static explicit operator int(Object value)
        {
            var integer = value as Integer;
            if (integer == null)
            {
                throw new InvalidCastException("Unable to convert instance of type '" + (value == null ? "null" : value.GetType().FullName) + "' to type 'System.Int32'.");
            }
            return integer.Value;
        }

        public static explicit operator string(Object value)
        {
            return value == null ? null : value.ToString();
        }
    }

    public class Class : Object
    {
        private readonly Type m_type;

        internal Class(Type type)
        {
            m_type = type;
        }

        public string Name
        {
            get { return m_type.FullName; }
        }

        public override string ToString()
        {
            return "class " + m_type.FullName;
        }
    }
}
