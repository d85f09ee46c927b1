// Stand-in for Android: Android.Net.Uri.
namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string m_text;

        private Uri(string text)
        {
            m_text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            // The path is not percent-encoded here, unlike Android, so characters such as spaces
            // stay literal.
            return new Uri("file://" + file.AbsolutePath);
        }

        /// <summary>The path part: "file:///a/b.jpg" gives "/a/b.jpg", "tel:123" gives null.</summary>
        public string Path
        {
            get
            {
                int scheme = m_text.IndexOf("://");
                if (scheme < 0)
                {
                    return m_text.StartsWith("/") ? m_text : null;
                }
                string rest = m_text.Substring(scheme + 3);
                int slash = rest.IndexOf('/');
                if (slash < 0)
                {
                    return "";
                }
                string path = rest.Substring(slash);
                int query = path.IndexOfAny(new[] { '?', '#' });
                return System.Uri.UnescapeDataString(query < 0 ? path : path.Substring(0, query));
            }
        }

        public override string ToString()
        {
            return m_text;
        }
    }
}
