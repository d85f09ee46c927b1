// Stand-in for Android: Android.Print. The phone's printer writes each printed document to
// <data folder>/printed/<job name>.html.
using System.IO;

namespace Android.Print
{
    /// <summary>
    /// Printing writes the adapter's HTML straight to a file, with no print dialog and no job
    /// state.
    /// </summary>
    public class PrintManager : Java.Lang.Object
    {
        internal PrintManager()
        {
        }

        public PrintJob Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            string folder = Android.Host.Phone.DataFolder + "/printed";
            Directory.CreateDirectory(folder);
            string name = string.Join("_", printJobName.Split(Path.GetInvalidFileNameChars()));
            File.WriteAllText(Path.Combine(folder, name + ".html"), documentAdapter.Html ?? "");
            Android.Host.Phone.Say("phone: printed '" + printJobName + "' to printed/" + name + ".html");
            return new PrintJob();
        }
    }

    public class PrintDocumentAdapter : Java.Lang.Object
    {
        internal PrintDocumentAdapter(string name, string html)
        {
            Html = html;
        }

        internal string Html { get; private set; }
    }

    public class PrintJob : Java.Lang.Object
    {
    }

    public sealed class PrintAttributes : Java.Lang.Object
    {
    }
}
