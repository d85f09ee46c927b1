// Stand-in for Android: Android.Views.MenuInflater. It fills a menu from the app's menu file
// (Resources/menu/<name>.xml, or Resources/layout/ for a Layout id): each <item> with its
// android:id and android:title; an item holding a <menu> is a submenu.
using System.Xml;
using Android.Content;
using Android.Host;

namespace Android.Views
{
    /// <summary>
    /// Items inside a group element are skipped here, and every item gets group 0 and order 0.
    /// Android reads groups and android:orderInCategory.
    /// </summary>
    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context)
        {
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            string file = ResourceTable.FileOf(menuRes, "menu", "layout");
            if (file == null)
            {
                throw new InflateException("no menu file for resource " + (ResourceTable.NameOf(menuRes) ?? "0x" + menuRes.ToString("x")));
            }
            var doc = new XmlDocument();
            doc.Load(file);
            Fill(doc.DocumentElement, menu);
        }

        private static void Fill(XmlElement menuElement, IMenu menu)
        {
            foreach (XmlNode node in menuElement.ChildNodes)
            {
                var item = node as XmlElement;
                if (item == null || item.Name != "item")
                {
                    continue;
                }
                string idText = item.GetAttribute("id", LayoutInflater.AndroidNamespace);
                int id = idText == "" ? 0 : ResourceTable.ParseIdReference(idText);
                string title = item.GetAttribute("title", LayoutInflater.AndroidNamespace);
                XmlElement sub = item["menu"];
                if (sub != null)
                {
                    Fill(sub, menu.AddSubMenu(0, id, 0, title));
                }
                else
                {
                    IMenuItem added = menu.Add(0, id, 0, title);
                    if (item.GetAttribute("visible", LayoutInflater.AndroidNamespace) == "false")
                    {
                        added.SetVisible(false);
                    }
                }
            }
        }
    }
}
