// Stand-in for Android: Java.IO.File, a path on the phone's storage (the device's data folder).
using System.IO;
using System.Linq;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        private readonly string m_path;

        public File(string pathname)
        {
            m_path = pathname;
        }

        public File(string parent, string child)
        {
            m_path = parent.TrimEnd('/') + "/" + child;
        }

        public File(File parent, string child) : this(parent.Path, child)
        {
        }

        public string Path
        {
            get { return m_path; }
        }

        public string AbsolutePath
        {
            get { return System.IO.Path.GetFullPath(m_path).TrimEnd('/'); }
        }

        public bool IsDirectory
        {
            get { return Directory.Exists(m_path); }
        }

        public bool Exists()
        {
            return Directory.Exists(m_path) || System.IO.File.Exists(m_path);
        }

        public bool CanRead()
        {
            try
            {
                if (Directory.Exists(m_path))
                {
                    Directory.GetFileSystemEntries(m_path);
                    return true;
                }
                using (System.IO.File.OpenRead(m_path))
                {
                    return true;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Mkdirs()
        {
            if (Exists())
            {
                return false;
            }
            // If creation fails, Directory.CreateDirectory throws here, where Java's mkdirs
            // returns false.
            Directory.CreateDirectory(m_path);
            return true;
        }

        /// <summary>Deletes a file or an empty folder, as Java does.</summary>
        public bool Delete()
        {
            // Only IOException is caught, so a permission error escapes as
            // UnauthorizedAccessException, where Java's delete returns false.
            try
            {
                if (Directory.Exists(m_path))
                {
                    Directory.Delete(m_path, false);
                    return true;
                }
                if (System.IO.File.Exists(m_path))
                {
                    System.IO.File.Delete(m_path);
                    return true;
                }
            }
            catch (IOException)
            {
            }
            return false;
        }

        public string[] List()
        {
            if (!Directory.Exists(m_path))
            {
                return null;
            }
            return Directory.GetFileSystemEntries(m_path).Select(System.IO.Path.GetFileName).ToArray();
        }

        public File[] ListFiles()
        {
            if (!Directory.Exists(m_path))
            {
                return null;
            }
            return Directory.GetFileSystemEntries(m_path).Select(p => new File(p)).ToArray();
        }

        public override string ToString()
        {
            return m_path;
        }
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException()
        {
        }

        public IOException(string message) : base(message)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException()
        {
        }

        public FileNotFoundException(string message) : base(message)
        {
        }
    }
}
