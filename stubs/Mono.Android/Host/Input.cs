// Stand-in for Android: the phone's touch screen and keys. The device finds a view by its id name
// (or its text) on the top window and taps, types into, picks a row of or long-presses it, as a
// finger would; the back key goes to the top window, menu or activity.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    public static class Input
    {
        /// <summary>The view on screen with this id name (app or Android id) or, failing that, this text (or image, or kind).</summary>
        public static View Find(string nameOrText)
        {
            var roots = new List<View>();
            View top = Windows.TopContent;
            if (top != null)
            {
                roots.Add(top);
            }
            if (!Windows.AnyShown && ActivityStack.Top != null)
            {
                roots.Add(ActivityStack.Top.Window.DecorView);
            }
            // "name[N]" is the Nth such view on the screen, counting from 0 (views may share an id or text).
            int skip = 0;
            var numbered = System.Text.RegularExpressions.Regex.Match(nameOrText, @"^(.+)\[(\d+)\]$");
            if (numbered.Success)
            {
                nameOrText = numbered.Groups[1].Value;
                skip = int.Parse(numbered.Groups[2].Value);
            }
            int id = ResourceTable.Find("Id", nameOrText);
            if (id == 0)
            {
                id = ResourceTable.Find("AndroidId", nameOrText);
            }
            // A view whose id the code set itself is printed as #id.
            if (id == 0 && nameOrText.StartsWith("#") && !int.TryParse(nameOrText.Substring(1), out id))
            {
                id = 0;
            }
            foreach (View root in roots)
            {
                View found = id == 0 ? null : Shown(root).Where(v => v.Id == id).Skip(skip).FirstOrDefault();
                if (found != null)
                {
                    return found;
                }
                // A spinner shows the text of its selected row.
                found = Shown(root).OfType<AbsSpinner>().Where(s => ScreenText.Of(s.SelectedView) == nameOrText).Skip(skip).FirstOrDefault();
                if (found != null)
                {
                    return found;
                }
                found = Shown(root).OfType<TextView>().Where(v => v.Text == nameOrText || v.Text == nameOrText.Replace("\\n", "\n")).Skip(skip).FirstOrDefault();
                if (found != null)
                {
                    return found;
                }
                // An image without an id is known by the name of the picture it shows.
                found = Shown(root).OfType<ImageView>().Where(v => v.ImageResource != 0 && ResourceTable.NameOf(v.ImageResource) == nameOrText).Skip(skip).FirstOrDefault();
                if (found != null)
                {
                    return found;
                }
                // Failing all that, a view by its kind as the screen prints it (EditText, Spinner...).
                found = Shown(root).Where(v => v.GetType().Name == nameOrText).Skip(skip).FirstOrDefault();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>The views shown under a root (visible, in visible parents).</summary>
        private static IEnumerable<View> Shown(View view)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                yield break;
            }
            var adapterView = view as AdapterView;
            if (adapterView != null && adapterView.LayoutPending)
            {
                adapterView.Layout();
            }
            yield return view;
            var group = view as ViewGroup;
            if (group != null)
            {
                foreach (View child in group.Children)
                {
                    foreach (View shown in Shown(child))
                    {
                        yield return shown;
                    }
                }
            }
        }

        private static string Usable(View view)
        {
            return view.Enabled ? null : "the view is disabled";
        }

        /// <summary>A tap: a finger down and up on the middle of the view; a view that takes no touches itself is clicked.</summary>
        public static string Tap(View view)
        {
            string problem = Usable(view);
            if (problem != null)
            {
                return problem;
            }
            Focus(view);
            if (view.HandlesTouches)
            {
                float x = view.Width / 2f;
                float y = view.Height / 2f;
                bool down = Touch(view, MotionEventActions.Down, x, y, null);
                bool up = Touch(view, MotionEventActions.Up, x, y, null);
                if (down || up)
                {
                    return null;
                }
            }
            // A touch on a view that takes no clicks goes to the parent that does (a list row's
            // view to its list).
            for (View target = view; target != null; target = target.ParentGroup)
            {
                var list = target.ParentGroup as AdapterView;
                if (target.HasClickHandler || target is CompoundButton || target is Spinner || (list == null && target.ParentGroup == null))
                {
                    target.PerformClick();
                    return null;
                }
                if (list != null && !(list is AbsSpinner))
                {
                    return Pick(list, list.IndexOfChild(target));
                }
            }
            return null;
        }

        /// <summary>A touch event for a view, offered first to each parent that may take it (OnInterceptTouchEvent).</summary>
        private static bool Touch(View view, MotionEventActions action, float x, float y, List<System.Tuple<float, float>> history)
        {
            int[] location = new int[2];
            view.GetLocationOnScreen(location);
            var e = new MotionEvent(action, x, y, location[0] + x, location[1] + y, history);
            var parents = new List<ViewGroup>();
            for (ViewGroup parent = view.ParentGroup; parent != null; parent = parent.ParentGroup)
            {
                parents.Insert(0, parent);
            }
            foreach (ViewGroup parent in parents)
            {
                if (parent.OnInterceptTouchEvent(e))
                {
                    return parent.DispatchTouchEvent(e);
                }
            }
            return view.DispatchTouchEvent(e);
        }

        /// <summary>A finger drawn over the view through the points given (view coordinates).</summary>
        public static string Draw(View view, List<System.Tuple<float, float>> points)
        {
            // As on Android, the finger touches the innermost view under its first point.
            float dx = 0;
            float dy = 0;
            for (var group = view as ViewGroup; group != null && points.Count > 0; group = view as ViewGroup)
            {
                float x = points[0].Item1 - dx + group.ScrollX;
                float y = points[0].Item2 - dy + group.ScrollY;
                View child = group.Children.LastOrDefault(c => c.Visibility == ViewStates.Visible
                    && x >= c.Left && x < c.Left + c.Width && y >= c.Top && y < c.Top + c.Height);
                if (child == null)
                {
                    break;
                }
                dx += child.Left - group.ScrollX;
                dy += child.Top - group.ScrollY;
                view = child;
            }
            return Stroke(view, points.Select(p => System.Tuple.Create(p.Item1 - dx, p.Item2 - dy)).ToList());
        }

        private static string Stroke(View view, List<System.Tuple<float, float>> points)
        {
            string problem = Usable(view);
            if (problem != null || points.Count == 0)
            {
                return problem ?? "no points";
            }
            Touch(view, MotionEventActions.Down, points[0].Item1, points[0].Item2, null);
            var history = new List<System.Tuple<float, float>>();
            for (int i = 1; i < points.Count; i++)
            {
                Touch(view, MotionEventActions.Move, points[i].Item1, points[i].Item2, new List<System.Tuple<float, float>>(history));
                history.Add(points[i]);
            }
            var last = points[points.Count - 1];
            Touch(view, MotionEventActions.Up, last.Item1, last.Item2, null);
            return null;
        }

        /// <summary>A quick swipe across the view, to the left or right (or up or down).</summary>
        public static string Swipe(View view, string direction)
        {
            float dx = direction == "left" ? -1 : direction == "right" ? 1 : 0;
            float dy = direction == "up" ? -1 : direction == "down" ? 1 : 0;
            if (dx == 0 && dy == 0)
            {
                return "swipe left, right, up or down";
            }
            float x = view.Width / 2f;
            float y = view.Height / 2f;
            var points = new List<System.Tuple<float, float>>();
            for (int step = 0; step <= 5; step++)
            {
                points.Add(System.Tuple.Create(x + dx * 60 * step, y + dy * 60 * step));
            }
            return Stroke(view, points);
        }

        /// <summary>Typing: the view gets the focus and its text is replaced.</summary>
        public static string Type(View view, string text)
        {
            var textView = view as TextView;
            if (textView == null)
            {
                return "not a text view";
            }
            string problem = Usable(view);
            if (problem != null)
            {
                return problem;
            }
            Focus(view);
            textView.Text = text;
            return null;
        }

        private static void Focus(View view)
        {
            Window window = view.RootWindow;
            if (window == null || !(view is EditText) || window.Focus == view)
            {
                return;
            }
            View previous = window.Focus;
            window.Focus = view;
            if (previous != null)
            {
                previous.SetFocused(false);
            }
            view.SetFocused(true);
        }

        /// <summary>Picks a row of a list or spinner, or a tab of a tab host.</summary>
        public static string Pick(View view, int row)
        {
            string problem = Usable(view);
            if (problem != null)
            {
                return problem;
            }
            var tabs = view as TabHost ?? (view is TabWidget ? FindTabHost(view) : null);
            if (tabs != null)
            {
                if (row < 0 || row >= tabs.TabWidget.TabCount)
                {
                    return "no tab " + row;
                }
                tabs.CurrentTab = row;
                return null;
            }
            var adapterView = view as AdapterView;
            if (adapterView == null)
            {
                return "not a list";
            }
            if (adapterView.LayoutPending)
            {
                adapterView.Layout();
            }
            IAdapter adapter = adapterView.RawAdapter;
            var expandable = view as ExpandableListView;
            int count = expandable != null ? expandable.RowPositions.Count : adapter == null ? 0 : adapter.Count;
            if (row < 0 || row >= count)
            {
                return "no row " + row;
            }
            if (expandable != null)
            {
                expandable.ClickRow(row);
                return null;
            }
            var listAdapter = adapter as IListAdapter;
            if (listAdapter != null && !listAdapter.IsEnabled(row))
            {
                return "row " + row + " is disabled";
            }
            var spinner = view as AbsSpinner;
            if (spinner != null)
            {
                spinner.SetSelection(row);
                return null;
            }
            adapterView.PerformItemClick(adapterView.GetChildAt(row), row, adapter.GetItemId(row));
            return null;
        }

        private static TabHost FindTabHost(View view)
        {
            for (View parent = view.ParentGroup; parent != null; parent = parent.ParentGroup)
            {
                if (parent is TabHost)
                {
                    return (TabHost)parent;
                }
            }
            return null;
        }

        /// <summary>A long press on a view, or on a row of a list.</summary>
        public static string LongTap(View view, int? row, System.Tuple<float, float> point = null)
        {
            string problem = Usable(view);
            if (problem != null)
            {
                return problem;
            }
            if (row == null)
            {
                if (view.HandlesTouches)
                {
                    // The finger stays down for 600 ms: a gesture detector sees a long press
                    // (on the middle of the view, or on the point given).
                    float x = point == null ? view.Width / 2f : point.Item1;
                    float y = point == null ? view.Height / 2f : point.Item2;
                    Touch(view, MotionEventActions.Down, x, y, null);
                    Android.OS.Looper.MainLooper.Enqueue(() => Touch(view, MotionEventActions.Up, x, y, null), 600, null);
                    return null;
                }
                return view.PerformLongClick() ? null : "nothing happens on a long press there";
            }
            var adapterView = view as AdapterView;
            if (adapterView == null)
            {
                return "not a list";
            }
            if (adapterView.LayoutPending)
            {
                adapterView.Layout();
            }
            if (row < 0 || row >= adapterView.ChildCount)
            {
                return "no row " + row;
            }
            var expandable = view as ExpandableListView;
            long id = expandable != null ? 0 : adapterView.RawAdapter.GetItemId(row.Value);
            return adapterView.PerformItemLongClick(adapterView.GetChildAt(row.Value), row.Value, id) ? null : "nothing happens on a long press there";
        }

        /// <summary>The back key: the top window, else the open menu, else another app, else the activity.</summary>
        public static string Back()
        {
            if (Windows.AnyShown)
            {
                Windows.Back();
            }
            else if (Menus.IsOpen)
            {
                Menus.Close();
            }
            else if (ExternalApps.Current != null)
            {
                ExternalApps.Back();
            }
            else if (ActivityStack.Top != null)
            {
                ActivityStack.Top.OnBackPressed();
            }
            else
            {
                return "nothing to go back from";
            }
            return null;
        }
    }
}
