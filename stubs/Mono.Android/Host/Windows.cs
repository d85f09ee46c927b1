// Stand-in for Android: the windows the phone shows on top of the activity (dialogs, pop-up
// windows, a spinner's drop-down list), newest on top. The device answers the top one.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    public static class Windows
    {
        private static readonly List<object> s_shown = new List<object>();

        internal static void Show(object window)
        {
            lock (s_shown)
            {
                s_shown.Remove(window);
                s_shown.Add(window);
            }
        }

        internal static void Remove(object window)
        {
            lock (s_shown)
            {
                s_shown.Remove(window);
            }
        }

        internal static object Top
        {
            get
            {
                lock (s_shown)
                {
                    return s_shown.LastOrDefault();
                }
            }
        }

        public static bool AnyShown
        {
            get { return Top != null; }
        }

        /// <summary>The view tree of the top window (a dialog's or pop-up's content), or null.</summary>
        public static View TopContent
        {
            get
            {
                object top = Top;
                if (top is Dialog)
                {
                    return ((Dialog)top).ContentView;
                }
                if (top is PopupWindow)
                {
                    return ((PopupWindow)top).ContentView;
                }
                return null;
            }
        }

        /// <summary>What the top window shows besides its content view: title, message, buttons, rows.</summary>
        public static List<string> DescribeTop()
        {
            object top = Top;
            var lines = new List<string>();
            var dialog = top as Dialog;
            if (dialog != null)
            {
                lines.Add("dialog" + (dialog.TitleText == null ? "" : ": " + dialog.TitleText));
                lines.AddRange(dialog.Describe());
            }
            else if (top is PopupWindow)
            {
                lines.Add("pop-up window");
            }
            else if (top is DropDown)
            {
                lines.Add("drop-down list");
                lines.AddRange(((DropDown)top).Describe());
            }
            return lines;
        }

        /// <summary>Answers the top window: a button, or a row number of a drop-down list.</summary>
        public static string Answer(string answer)
        {
            object top = Top;
            if (top is Dialog)
            {
                return ((Dialog)top).Answer(answer);
            }
            if (top is DropDown)
            {
                return ((DropDown)top).Pick(answer);
            }
            return top == null ? "no dialog" : "this window has no buttons";
        }

        /// <summary>The back key on the top window.</summary>
        public static void Back()
        {
            object top = Top;
            if (top is Dialog)
            {
                ((Dialog)top).OnBackPressed();
            }
            else if (top is PopupWindow)
            {
                ((PopupWindow)top).Dismiss();
            }
            else if (top != null)
            {
                Remove(top);
            }
        }

        internal static void ShowDropDown(Spinner spinner)
        {
            Show(new DropDown(spinner));
        }

        /// <summary>A spinner's list of rows (its adapter's drop-down views).</summary>
        private sealed class DropDown
        {
            private readonly Spinner m_spinner;

            public DropDown(Spinner spinner)
            {
                m_spinner = spinner;
            }

            public IEnumerable<string> Describe()
            {
                ISpinnerAdapter adapter = m_spinner.Adapter;
                var list = new FrameLayout(m_spinner.Context);
                for (int i = 0; i < adapter.Count; i++)
                {
                    View row = adapter.GetDropDownView(i, null, list);
                    yield return "[" + i + "] " + ScreenText.Of(row) + (i == m_spinner.SelectedItemPosition ? " (selected)" : "");
                }
            }

            public string Pick(string answer)
            {
                int row;
                if (!int.TryParse(answer, out row) || row < 0 || row >= m_spinner.Adapter.Count)
                {
                    return "no row " + answer;
                }
                var listAdapter = m_spinner.Adapter as IListAdapter;
                if (listAdapter != null && !listAdapter.IsEnabled(row))
                {
                    return "row " + row + " is disabled";
                }
                Remove(this);
                m_spinner.SetSelection(row);
                return null;
            }
        }
    }
}
