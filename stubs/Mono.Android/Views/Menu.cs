// Stand-in for Android: Android.Views menus (options, sub- and context menus) and their items.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Java.Lang;

namespace Android.Views
{
    /// <summary>
    /// Only part of Android's menu interfaces is declared. The internal Menu and MenuItem classes
    /// keep items in plain lists ordered by their order value.
    /// </summary>
    public interface IMenu : IJavaObject
    {
        IMenuItem Add(string title);

        IMenuItem Add(int groupId, int itemId, int order, string title);

        IMenuItem Add(int groupId, int itemId, int order, ICharSequence title);

        ISubMenu AddSubMenu(string title);

        ISubMenu AddSubMenu(int groupId, int itemId, int order, string title);

        IMenuItem FindItem(int id);

        void RemoveItem(int id);

        void Clear();
    }

    public interface ISubMenu : IMenu
    {
    }

    public interface IContextMenu : IMenu
    {
    }

    public interface IContextMenuContextMenuInfo : IJavaObject
    {
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }

        int GroupId { get; }

        ICharSequence TitleFormatted { get; }

        ICharSequence TitleCondensedFormatted { get; }

        bool HasSubMenu { get; }

        ISubMenu SubMenu { get; }

        IContextMenuContextMenuInfo MenuInfo { get; }

        IMenuItem SetTitle(string title);

        IMenuItem SetVisible(bool visible);

        IMenuItem SetEnabled(bool enabled);

        void SetShowAsAction(ShowAsAction actionEnum);

        IMenuItem SetShowAsActionFlags(ShowAsAction actionEnum);
    }

    [Flags]
    public enum ShowAsAction
    {
        Never = 0,
        IfRoom = 1,
        Always = 2,
        WithText = 4,
    }

    /// <summary>The menu the phone builds for the app (options menu, submenu or context menu).</summary>
    internal class Menu : Java.Lang.Object, IContextMenu, ISubMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();
        internal IContextMenuContextMenuInfo MenuInfo;

        public IMenuItem Add(string title)
        {
            return Add(0, 0, 0, title);
        }

        public IMenuItem Add(int groupId, int itemId, int order, ICharSequence title)
        {
            return Add(groupId, itemId, order, title == null ? null : title.ToString());
        }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(this, groupId, itemId, order, title);
            // Items keep the order given; equal orders keep the order they were added in.
            int index = Items.FindIndex(i => i.Order > order);
            Items.Insert(index < 0 ? Items.Count : index, item);
            return item;
        }

        public ISubMenu AddSubMenu(string title)
        {
            return AddSubMenu(0, 0, 0, title);
        }

        public ISubMenu AddSubMenu(int groupId, int itemId, int order, string title)
        {
            var item = (MenuItem)Add(groupId, itemId, order, title);
            item.Sub = new Menu { MenuInfo = MenuInfo };
            return item.Sub;
        }

        public IMenuItem FindItem(int id)
        {
            foreach (MenuItem item in Items)
            {
                if (item.ItemId == id)
                {
                    return item;
                }
                if (item.Sub != null)
                {
                    IMenuItem found = item.Sub.FindItem(id);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        public void RemoveItem(int id)
        {
            // Every item with the id is removed here; Android removes only the first match.
            Items.RemoveAll(i => i.ItemId == id);
        }

        public void Clear()
        {
            Items.Clear();
        }

    }

    internal class MenuItem : Java.Lang.Object, IMenuItem
    {
        private readonly Menu m_menu;
        internal Menu Sub;
        internal string Title;
        internal ShowAsAction ShowAs;

        internal MenuItem(Menu menu, int groupId, int itemId, int order, string title)
        {
            m_menu = menu;
            GroupId = groupId;
            ItemId = itemId;
            Order = order;
            Title = title;
            IsVisible = true;
            IsEnabled = true;
        }

        internal int Order { get; private set; }

        public int ItemId { get; private set; }

        public int GroupId { get; private set; }

        public ICharSequence TitleFormatted
        {
            get { return Title == null ? null : new Java.Lang.String(Title); }
        }

        public ICharSequence TitleCondensedFormatted
        {
            get { return TitleFormatted; }
        }

        public bool HasSubMenu
        {
            get { return Sub != null; }
        }

        public ISubMenu SubMenu
        {
            get { return Sub; }
        }

        internal bool IsVisible { get; private set; }

        internal bool IsEnabled { get; private set; }

        public IContextMenuContextMenuInfo MenuInfo
        {
            get { return m_menu.MenuInfo; }
        }

        public IMenuItem SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }

        public IMenuItem SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
            return this;
        }

        /// <summary>
        /// Nothing checks here that Never, IfRoom and Always exclude each other; Android throws
        /// IllegalArgumentException when more than one is set.
        /// </summary>
        public void SetShowAsAction(ShowAsAction actionEnum)
        {
            ShowAs = actionEnum;
        }

        public IMenuItem SetShowAsActionFlags(ShowAsAction actionEnum)
        {
            ShowAs = actionEnum;
            return this;
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
