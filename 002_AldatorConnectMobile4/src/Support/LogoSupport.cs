using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.Support
{
    /// <summary>
    /// Shows the company logo downloaded from the server, or the given app logo when the company
    /// has none, scaled to the screen. Scaled app logos are cached as PNG files named
    /// name_width_height_.png in the files folder (the same pattern the start panels use).
    /// </summary>
    public class LogoSupport
    {
        private ScreenOrientation m_orientation;
        private Display m_display;
        private Activity m_activity;
        private int m_defaultLogoResource;
        private bool m_wasConnectLogoUser;

        public LogoSupport(ScreenOrientation orientation, Display display, Activity activity, int defaultLogoResource)
        {
            m_orientation = orientation;
            m_display = display;
            m_activity = activity;
            m_defaultLogoResource = defaultLogoResource;
        }

        /// <summary>
        /// True when no company logo was present, so the app's own logo was shown.
        /// </summary>
        public bool WasConnectLogoUser
        {
            get { return m_wasConnectLogoUser; }
        }

        /// <summary>
        /// Puts the logo into the image view and returns the bitmap shown (null on failure).
        /// </summary>
        public Bitmap ShowLogo(ImageView imageView)
        {
            Bitmap bMap = null;

            try
            {
                if (imageView == null)
                {
                    return null;
                }

                int width = GetLogoWidth();
                string companyLogo = TSetupBase.Files.CompanyLogo;
                LogoType logoType = (!string.IsNullOrEmpty(companyLogo) && File.Exists(companyLogo)) ? LogoType.File : LogoType.Resource;

                if (logoType == LogoType.File)
                {
                    m_wasConnectLogoUser = false;
                    Bitmap original = BitmapFactory.DecodeFile(companyLogo);
                    if (original != null)
                    {
                        bMap = (original.Width == width) ? original : ImageSupport.GetResizedBitmap(original, width);
                    }
                }

                if (bMap == null)
                {
                    m_wasConnectLogoUser = true;
                    bMap = GetResourceLogo(width);
                }

                if (bMap != null)
                {
                    imageView.SetImageBitmap(bMap);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6089, "A problem occurred showing the logo", ex, 2);
            }

            return bMap;
        }

        private Bitmap GetResourceLogo(int width)
        {
            string name = "connect" + m_defaultLogoResource.ToString();

            foreach (CachedLogoFile file in DetectExistingFiles(name))
            {
                if (file.Width == width)
                {
                    Bitmap cached = ImageSupport.LoadBitmapFromFile(file.Path);
                    if (cached != null)
                    {
                        return cached;
                    }
                }
            }

            Bitmap original = BitmapFactory.DecodeResource(m_activity.Resources, m_defaultLogoResource);
            if (original == null)
            {
                return null;
            }

            Bitmap bMap = (original.Width == width) ? original : ImageSupport.GetResizedBitmap(original, width);

            string filePath = TSetupBase.Dirs.FilesFolder + "/" + name + "_" + bMap.Width.ToString() + "_" + bMap.Height.ToString() + "_.png";
            try
            {
                ImageSupport.SaveBitmapToFile(bMap, filePath);
            }
            catch (Exception ex)
            {
                Log.WriteLog("The logo could not be cached in [" + filePath + "]", ELogType.Warning);
                Log.WriteErrorLog(ex);
            }

            return bMap;
        }

        /// <summary>
        /// A portrait screen gives the logo 80% of its width, a landscape one 50%.
        /// </summary>
        private int GetLogoWidth()
        {
            SizePixels size = ViewSupport.GetScreenSizePixels(m_display);
            bool isPortrait = (m_orientation == ScreenOrientation.Portrait) || (m_orientation == ScreenOrientation.ReversePortrait);
            return (int)(size.Width * (isPortrait ? 0.8 : 0.5));
        }

        /// <summary>
        /// Lists the cached files of the given name (name_width_height_.png) in the files folder.
        /// </summary>
        public static List<CachedLogoFile> DetectExistingFiles(string name)
        {
            List<CachedLogoFile> files = new List<CachedLogoFile>();

            string folder = TSetupBase.Dirs.FilesFolder;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return files;
            }

            foreach (string path in Directory.GetFiles(folder, name + "_*_*_.png"))
            {
                // e.g. "job_180_180_.png" -> ["job", "180", "180", ".png"] once the name is cut off.
                string rest = System.IO.Path.GetFileName(path).Substring(name.Length + 1);
                string[] parts = rest.Split('_');
                int width;
                int height;
                if (parts.Length == 3 && int.TryParse(parts[0], out width) && int.TryParse(parts[1], out height))
                {
                    files.Add(new CachedLogoFile(path, width, height));
                }
            }

            return files;
        }

        /// <summary>
        /// Deletes every cached file whose name starts with the given name.
        /// </summary>
        public static void ClearCachedLogos(string name)
        {
            string folder = TSetupBase.Dirs.FilesFolder;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return;
            }

            foreach (string path in Directory.GetFiles(folder, name + "*_*_*_.png"))
            {
                Log.WriteLog("DeleteFile [" + path + "]", ELogType.Debug);
                File.Delete(path);
            }
        }

        public class CachedLogoFile
        {
            public CachedLogoFile(string path, int width, int height)
            {
                Path = path;
                Width = width;
                Height = height;
            }

            public string Path { get; private set; }
            public int Width { get; private set; }
            public int Height { get; private set; }
        }
    }
}
