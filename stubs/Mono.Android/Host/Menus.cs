// Stand-in for Android: the phone's menus. The options menu is built once an activity shows (it
// has an action bar); the device opens it, picks items by title or id name and opens the context
// menus registered for views.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;

namespace Android.Host
{
    public static class Menus
    {
        internal const int FeatureOptionsPanel = 0;
        internal const int FeatureContextMenu = 6;

        private static Activity s_activity;
        private static Menu s_open;
        private static Menu s_root;
        private static int s_feature;

        internal static void CreateOptionsMenu(Activity activity)
        {
            if (activity.OptionsMenu == null && activity.LifeState == Activity.State.Resumed)
            {
                var menu = new Menu();
                activity.OptionsMenu = menu;
                activity.OnCreateOptionsMenu(menu);
            }
        }

        /// <summary>Opens the top activity's options menu; false when it has none to show.</summary>
        public static bool OpenOptionsMenu()
        {
            Activity activity = ActivityStack.Top;
            if (activity == null)
            {
                return false;
            }
            CreateOptionsMenu(activity);
            var menu = (Menu)activity.OptionsMenu;
            if (menu == null || !activity.OnPrepareOptionsMenu(menu) || !menu.Items.Any(i => i.IsVisible))
            {
                return false;
            }
            activity.OnMenuOpened(FeatureOptionsPanel, menu);
            s_activity = activity;
            s_open = menu;
            s_root = menu;
            s_feature = FeatureOptionsPanel;
            return true;
        }

        internal static bool OpenContextMenu(Activity activity, View view, IContextMenuContextMenuInfo info)
        {
            var menu = new Menu { MenuInfo = info };
            activity.OnCreateContextMenu(menu, view, info);
            if (menu.Items.Count == 0)
            {
                return false;
            }
            s_activity = activity;
            s_open = menu;
            s_root = menu;
            s_feature = FeatureContextMenu;
            return true;
        }

        public static bool IsOpen
        {
            get { return s_open != null && s_activity == ActivityStack.Top; }
        }

        /// <summary>The open menu's visible items: title, id name and whether it is enabled or opens a submenu.</summary>
        public static List<string> OpenItems()
        {
            return IsOpen ? Describe(s_open) : new List<string>();
        }

        /// <summary>The top activity's options menu as it stands (the action bar's items).</summary>
        public static List<string> ActionBarItems()
        {
            Activity activity = ActivityStack.Top;
            var menu = activity == null ? null : activity.OptionsMenu as Menu;
            return menu == null ? new List<string>() : Describe(menu);
        }

        private static List<string> Describe(Menu menu)
        {
            return menu.Items.Where(i => i.IsVisible).Select(i =>
            {
                string name = ResourceTable.NameOf(i.ItemId);
                return (i.Title ?? "") + (name == null ? "" : " (" + name + ")") + (i.IsEnabled ? "" : " [disabled]")
                    + (i.Sub != null ? " >" : "");
            }).ToList();
        }

        /// <summary>
        /// Picks an item of the open menu (the options menu is opened first when none is) by its
        /// title, id name or number (from 0); "home" is the action bar's home button.
        /// </summary>
        public static string Select(string text)
        {
            Activity top = ActivityStack.Top;
            if (top == null)
            {
                return "no activity";
            }
            if (text == "home" && top.Window.ActionBar.HomeButtonEnabled)
            {
                Close();
                top.OnMenuItemSelected(FeatureOptionsPanel, new MenuItem(new Menu(), 0, Android.Resource.Id.Home, 0, "home"));
                return null;
            }
            if (!IsOpen && !OpenOptionsMenu())
            {
                return "no menu";
            }
            List<MenuItem> visible = s_open.Items.Where(i => i.IsVisible).ToList();
            int number;
            MenuItem item = visible.FirstOrDefault(i => i.Title == text)
                ?? visible.FirstOrDefault(i => string.Equals(i.Title, text, System.StringComparison.OrdinalIgnoreCase))
                ?? visible.FirstOrDefault(i => ResourceTable.NameOf(i.ItemId) == text)
                ?? (int.TryParse(text, out number) && number >= 0 && number < visible.Count ? visible[number] : null);
            if (item == null)
            {
                return "no menu item " + text;
            }
            if (!item.IsEnabled)
            {
                return "menu item " + text + " is disabled";
            }
            if (item.Sub != null)
            {
                s_open = item.Sub;
                return null;
            }
            Activity activity = s_activity;
            int feature = s_feature;
            Menu root = s_root;
            s_open = null;
            activity.OnMenuItemSelected(feature, item);
            if (feature == FeatureContextMenu)
            {
                activity.OnContextMenuClosed(root);
            }
            return null;
        }

        /// <summary>Closes the open menu (the back key).</summary>
        public static void Close()
        {
            if (s_open != null)
            {
                Menu root = s_root;
                s_open = null;
                if (s_feature == FeatureContextMenu && s_activity != null)
                {
                    s_activity.OnContextMenuClosed(root);
                }
            }
        }
    }
}
