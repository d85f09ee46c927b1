// Stand-in for Android: Android.Webkit.WebView; it keeps the page it was given, and the screen
// shows the page's text.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
    public class WebView : Android.Widget.FrameLayout
    {
        private readonly WebSettings m_settings = new WebSettings();

        public WebView(Context context) : base(context)
        {
        }

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal string Html { get; private set; }

        public WebSettings Settings
        {
            get { return m_settings; }
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Html = data;
        }

        /// <summary>The page as a document to print.</summary>
        public Android.Print.PrintDocumentAdapter CreatePrintDocumentAdapter(string documentName)
        {
            return new Android.Print.PrintDocumentAdapter(documentName, Html);
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings()
        {
        }

        public bool BuiltInZoomControls { get; set; }
    }
}
