// Stand-in for Android: Java.IO.OutputStream and FileOutputStream.
using System.IO;

namespace Java.IO
{
    public abstract class OutputStream : Java.Lang.Object
    {
        public abstract void Write(byte[] buffer);

        public virtual void Close()
        {
        }

        protected override void Dispose(bool disposing)
        {
            Close();
        }
    }

    public class FileOutputStream : OutputStream
    {
        private FileStream m_stream;

        public FileOutputStream(string name)
        {
            try
            {
                m_stream = new FileStream(name, FileMode.Create, FileAccess.Write);
            }
            catch (System.IO.IOException e)
            {
                throw new FileNotFoundException(name + ": " + e.Message);
            }
            catch (System.UnauthorizedAccessException e)
            {
                throw new FileNotFoundException(name + ": " + e.Message);
            }
        }

        public override void Write(byte[] buffer)
        {
            // After Close this throws NullReferenceException, where Java throws IOException.
            m_stream.Write(buffer, 0, buffer.Length);
        }

        public override void Close()
        {
            if (m_stream != null)
            {
                m_stream.Dispose();
                m_stream = null;
            }
        }
    }
}
