// Stand-in for Android: reading the screen. Writes a view tree as the lines the device prints:
// each shown view with its id name, kind, text and state; list rows as numbered lines.
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    /// <summary>
    /// Turns a view tree into the device's screen lines: Describe walks visible views depth first,
    /// Line writes each as id name (or "-"), class name, quoted text and bracketed states, and
    /// children are indented two spaces deeper. A view with no id name, text or state gives no
    /// line, so its children stay at its depth. An adapter view is laid out first if its layout is
    /// pending, then lists its children as numbered rows, each row's texts joined by Of; a spinner
    /// shows only its selected view. Web views show their page text with tags, styles and scripts
    /// removed.
    /// </summary>
    public static class ScreenText
    {
        /// <summary>The texts a view shows, joined (a list row, a spinner's selection).</summary>
        internal static string Of(View view)
        {
            var texts = new List<string>();
            Collect(view, texts);
            return string.Join(" | ", texts);
        }

        private static void Collect(View view, List<string> texts)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                return;
            }
            var text = view as TextView;
            if (text != null)
            {
                string state = view is CompoundButton ? (((CompoundButton)view).Checked ? "[x] " : "[ ] ") : "";
                if (text.Text != "" || state != "")
                {
                    texts.Add(state + text.Text);
                }
                return;
            }
            var group = view as ViewGroup;
            if (group != null)
            {
                foreach (View child in group.Children)
                {
                    Collect(child, texts);
                }
            }
        }

        /// <summary>The lines describing what an activity shows (its content, below the action bar).</summary>
        public static List<string> DescribeActivity(Android.App.Activity activity)
        {
            var lines = new List<string>();
            foreach (View child in activity.Window.ContentParent.Children)
            {
                Describe(child, 0, lines);
            }
            return lines;
        }

        /// <summary>The lines describing a view tree; lists ask their adapters for their rows first.</summary>
        public static List<string> Describe(View root)
        {
            var lines = new List<string>();
            Describe(root, 0, lines);
            return lines;
        }

        private static void Describe(View view, int depth, List<string> lines)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }
            var adapterView = view as AdapterView;
            if (adapterView != null && adapterView.LayoutPending)
            {
                adapterView.Layout();
            }
            string name = view.Id > 0 ? ResourceTable.NameOf(view.Id) ?? "#" + view.Id : null;
            string line = Line(view, name);
            int childDepth = depth;
            if (line != null)
            {
                lines.Add(new string(' ', 2 * depth) + line);
                childDepth = depth + 1;
            }
            if (adapterView is AbsSpinner)
            {
                return;
            }
            if (adapterView != null)
            {
                int row = 0;
                foreach (View child in adapterView.Children)
                {
                    lines.Add(new string(' ', 2 * childDepth) + "[" + row + "] " + Of(child));
                    row++;
                }
                return;
            }
            if (view is TextView)
            {
                return;
            }
            var group = view as ViewGroup;
            if (group != null)
            {
                foreach (View child in group.Children)
                {
                    Describe(child, childDepth, lines);
                }
            }
        }

        /// <summary>The text a web page shows: its tags, styles and scripts dropped, white space run together.</summary>
        private static string PageText(string html)
        {
            string text = System.Text.RegularExpressions.Regex.Replace(html, "<(style|script)[^>]*>.*?</\\1>", " ",
                System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            text = System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", " ");
            text = System.Net.WebUtility.HtmlDecode(text);
            return System.Text.RegularExpressions.Regex.Replace(text, "\\s+", " ").Trim();
        }

        /// <summary>One view's line, or null for an unnamed container (its children are shown in its place).</summary>
        private static string Line(View view, string name)
        {
            string kind = view.GetType().Name;
            var states = new List<string>();
            if (!view.Enabled)
            {
                states.Add("disabled");
            }
            var compound = view as CompoundButton;
            if (compound != null)
            {
                states.Add(compound.Checked ? "checked" : "unchecked");
            }
            var spinner = view as AbsSpinner;
            if (spinner != null)
            {
                states.Add("selected " + spinner.SelectedItemPosition);
                return (name ?? "-") + ": " + kind + " '" + Of(spinner.SelectedView) + "'" + " [" + string.Join(", ", states) + "]";
            }
            var tabs = view as TabHost;
            if (tabs != null)
            {
                states.Add("tab " + tabs.CurrentTab + (tabs.CurrentTabTag == null ? "" : " '" + tabs.CurrentTabTag + "'"));
            }
            string state = states.Count == 0 ? "" : " [" + string.Join(", ", states) + "]";
            var web = view as Android.Webkit.WebView;
            if (web != null && !string.IsNullOrEmpty(web.Html))
            {
                return (name ?? "-") + ": " + kind + " '" + PageText(web.Html) + "'" + state;
            }
            var text = view as TextView;
            if (text != null)
            {
                return (name ?? "-") + ": " + kind + " '" + text.Text.Replace("\n", "\\n") + "'" + state;
            }
            if (name != null || view is AdapterView || state != "")
            {
                return (name ?? "-") + ": " + kind + state;
            }
            var image = view as ImageView;
            if (image != null && image.ImageResource != 0)
            {
                return "-: " + kind + " " + (ResourceTable.NameOf(image.ImageResource) ?? "image");
            }
            return null;
        }
    }
}
