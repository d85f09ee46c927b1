/*
 * Shows the HTML from the intent's "html" extra in a WebView, titled by the "title" extra, and
 * returns Result.Ok when its button is pressed. A "disableback" extra of true makes the back key
 * do nothing, which leaves the button as the only way out. Otherwise back returns Result.Canceled.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Content.PM;
using Aldator.Common;
using System;
using Android.Webkit;

namespace Aldator.ConnectMobile4.Support
{
    [Activity(Label = "HTML Viewer")]
    public class SimpleHTMLViewer : BaseActivity
    {
        bool m_disableBackButton;

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                // Set before base.OnCreate so that the base setup sees it already false.
                CheckCache = false;
                base.OnCreate(bundle);

                SetContentView(Resource.Layout.generic_simple_html_viewer);

                WebView webView = FindViewById<WebView>(Resource.Id.webView1);

                Button button = FindViewById<Button>(Resource.Id.button);
                button.Click += new System.EventHandler(okButton_Click);

                string html = Intent.GetStringExtra("html");
                string title = Intent.GetStringExtra("title");
                m_disableBackButton = Intent.GetBooleanExtra("disableback", false);

                Title = title;
                // With a null base URL, relative links in the HTML have no base to resolve
                // against.
                webView.LoadDataWithBaseURL(null, html, "text/html", "UTF-8", null);
                webView.Settings.BuiltInZoomControls = true;
            }
            catch (Exception)
            {
            }
        }

        private void okButton_Click(object sender, System.EventArgs e)
        {
            // Return the value
            Intent intent = new Intent();
            SetResult(Result.Ok, intent);
            Finish();
        }

        public override void OnBackPressed()
        {
            // If OnCreate fails before the extra is read, the field stays false and back keeps
            // working.
            if (m_disableBackButton == false)
            {
                Intent intent = new Intent();
                SetResult(Result.Canceled, intent);
                base.OnBackPressed();
            }
        }
    }
}
