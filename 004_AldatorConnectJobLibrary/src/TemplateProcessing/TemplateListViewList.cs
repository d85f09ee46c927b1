/*
 * Pairs a TemplateListView with its list view name and template name, and provides a list that
 * finds a view by both names. Entries cannot change after construction because their setters are
 * private.
 */
using System.Collections.Generic;
using System.Linq;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
	public class TemplateListViewItem
	{
		private string m_listViewName;
		private string m_templateName;
		private TemplateListView m_listView;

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
		public TemplateListView ListView
		{
			get { return m_listView; }
			private set { m_listView = value; }
		}
		public TemplateListViewItem(string listViewName, string templateName, TemplateListView listView)
		{
			this.ListViewName = listViewName;
			this.TemplateName = templateName;
			this.ListView = listView;
		}
	}
	public class TemplateListViewList : List<TemplateListViewItem>
    {
		public TemplateListViewList () : base() { }
		public TemplateListViewList(IEnumerable<TemplateListViewItem> seedList) : base(seedList) { }

		/// <summary>
		/// Returns null when no entry matches both names. Plain List.Add does not block duplicates,
		/// and if two entries match, SingleOrDefault throws InvalidOperationException.
		/// </summary>
		public TemplateListView GetItem(string name, string templateName)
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
