/*
 * A static registry of barcode list views, keyed by the pair of list view name and template name.
 * Its list is kept in the application storage's JobCache rather than in a static field, so its
 * contents live as long as that cache entry. The m_data getter creates and stores an empty list
 * whenever the cached value is missing or of another type. Add keeps the first view registered for
 * a pair, and Get returns null when no pair matches.
 */
using System.Collections.Generic;
using System.Linq;
using Aldator.Common;
using Aldator.Common.DataStorage;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
	public static class TemplateBarcodeListViewCollection
    {
		private static TemplateBarcodeListViewItemList m_data
		{
			get
			{
				var item = AppStorage.GetAppStorageInstance().JobCache.TemplateBarcodeViewCollectionData;
				// A null cached value, or one of another type, is replaced by a new empty list,
				// and the previous value is discarded.
				if (item == null || !(item is TemplateBarcodeListViewItemList))
				{
					TemplateBarcodeListViewItemList list = new TemplateBarcodeListViewItemList();
					AppStorage.GetAppStorageInstance().JobCache.TemplateBarcodeViewCollectionData = list;
					return list;
				}
				else
				{
					return (TemplateBarcodeListViewItemList)item;
				}
			}
			set
			{
				AppStorage.GetAppStorageInstance().JobCache.TemplateBarcodeViewCollectionData = value;
			}
		}
		public static void Reset()
		{
			// Clears the cached list in place.
			m_data.Clear();
		}
		public static void Add(string name, string templateName, TemplateBarcodeListView item)
		{
			// If the pair is already present, the new view is ignored rather than swapped in, so
			// the first registration wins. Because this method never adds a second entry for a
			// pair, the SingleOrDefault lookups find at most one match for entries added here.
			if (m_data.SingleOrDefault(i => i.ListViewName == name && i.TemplateName == templateName) == null)
				m_data.Add(new TemplateBarcodeListViewItem(name, templateName, item));
		}
		public static TemplateBarcodeListView Get(string name, string templateName)
		{
			return m_data.GetItem(name, templateName);
		}

	}
	/// <summary>
	/// One registry entry. Its setters are private, so an entry cannot change after construction.
	/// </summary>
	public class TemplateBarcodeListViewItem
	{
		private string m_listViewName;
		private string m_templateName;
		private TemplateBarcodeListView m_listView;

		public string ListViewName
		{
			get { return m_listViewName; }
			private set { m_listViewName = value; }
		}
		public string TemplateName
		{
			get { return m_templateName; }
			private set { m_templateName = value; }
		}
		public TemplateBarcodeListView ListView
		{
			get { return m_listView; }
			private set { m_listView = value; }
		}
		public TemplateBarcodeListViewItem(string listViewName, string templateName, TemplateBarcodeListView listView)
		{
			this.ListViewName = listViewName;
			this.TemplateName = templateName;
			this.ListView = listView;
		}
	}
	public class TemplateBarcodeListViewItemList : List<TemplateBarcodeListViewItem>
	{
		public TemplateBarcodeListViewItemList() : base() { }
		public TemplateBarcodeListViewItemList(IEnumerable<TemplateBarcodeListViewItem> seedList) : base(seedList) { }

		/// <summary>
		/// Both names are compared with ordinary string equality. The method returns null when
		/// nothing matches, and SingleOrDefault throws InvalidOperationException if more than one
		/// entry matches.
		/// </summary>
		public TemplateBarcodeListView GetItem(string name, string templateName)
		{
			var item = this.SingleOrDefault(i => i.ListViewName == name && i.TemplateName == templateName);
			if (item != null)
			{
				return item.ListView;
			}
			return null;
		}
	}
}
