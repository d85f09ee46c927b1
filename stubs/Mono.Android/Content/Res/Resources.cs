// Stand-in for Android: Android.Content.Res.Resources (the app's resources on the phone's screen),
// its Theme, Configuration and AssetManager (the app's Assets/ folder beside the app assembly).
using System;
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        private Resources()
        {
        }

        public DisplayMetrics DisplayMetrics
        {
            get { return DisplayMetrics.Screen; }
        }

        public Configuration Configuration
        {
            get { return new Configuration(); }
        }

        public Drawable GetDrawable(int id)
        {
            Bitmap bitmap = BitmapFactory.DecodeResource(this, id);
            if (bitmap == null)
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            }
            return new BitmapDrawable(this, bitmap) { ResourceId = id };
        }

        /// <summary>A resource id by name: the app's (any package but "android") or Android's own.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (defPackage == "android")
            {
                if (defType == "id" && name == "action_bar_title")
                {
                    return Android.Views.Window.ActionBarTitleId;
                }
                return defType == "id" ? ResourceTable.Find("AndroidId", name) : 0;
            }
            string kind = char.ToUpperInvariant(defType[0]) + defType.Substring(1);
            return ResourceTable.Find(kind == "Attr" ? "Attribute" : kind, name);
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        public class Theme : Java.Lang.Object
        {
            internal static readonly Theme Instance = new Theme();

            /// <summary>The action bar is 56dp high; other attributes are not in the theme.</summary>
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                if (resid == Android.Resource.Attribute.ActionBarSize)
                {
                    outValue.Data = (int)(56 * DisplayMetrics.ScreenDensity);
                    return true;
                }
                // Any other attribute gives false in this stub, unlike Android, which resolves
                // whatever the theme defines.
                return false;
            }
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation
        {
            // Always portrait in this stub, unlike Android, where it follows the device's current
            // orientation.
            get { return Orientation.Portrait; }
        }
    }

    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        private AssetManager()
        {
        }

        /// <summary>
        /// A name that differs from the file's only in letter case still finds it in this stub,
        /// unlike Android, where asset names are case-sensitive.
        /// </summary>
        private static string PathOf(string fileName)
        {
            string folder = System.IO.Path.Combine(Phone.AppFolder, "Assets");
            string exact = System.IO.Path.Combine(folder, fileName);
            if (File.Exists(exact))
            {
                return exact;
            }
            string other = Directory.Exists(folder)
                ? Directory.GetFiles(folder).FirstOrDefault(f => string.Equals(System.IO.Path.GetFileName(f), fileName, StringComparison.OrdinalIgnoreCase))
                : null;
            if (other == null)
            {
                throw new Java.IO.FileNotFoundException(fileName);
            }
            return other;
        }

        public Stream Open(string fileName)
        {
            return File.OpenRead(PathOf(fileName));
        }

        public AssetFileDescriptor OpenFd(string fileName)
        {
            string path = PathOf(fileName);
            return new AssetFileDescriptor(path, new FileInfo(path).Length);
        }
    }

    public class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(string path, long length)
        {
            FileDescriptor = new Java.IO.FileDescriptor(path);
            Length = length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; private set; }

        /// <summary>
        /// Always 0 in this stub, because each asset is a file of its own; on Android an asset's
        /// descriptor can point into the package file at a nonzero offset.
        /// </summary>
        public long StartOffset
        {
            get { return 0; }
        }

        public long Length { get; private set; }
    }
}

namespace Java.IO
{
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path)
        {
            Path = path;
        }

        internal string Path { get; private set; }
    }
}
