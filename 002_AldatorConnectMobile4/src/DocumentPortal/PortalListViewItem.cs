/*
 * Plain row model for the portal list: its kind, shown name, an ID, and the directory or file
 * record behind it.
 */
using Android.Graphics;
using Android.Content.Res;

namespace Aldator.ConnectMobile4.DocumentPortal
{
    public class PortalListViewItem
    {
        public PortalItemType ItemType { get; set; }
        public string Name { get; set; }
        public int ID { get; set; }
        public object DBObject { get; set; }
    }
}
