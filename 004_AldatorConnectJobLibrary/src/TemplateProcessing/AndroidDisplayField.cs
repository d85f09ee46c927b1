/*
 * Reads per-field display settings from the child elements of a template XML node and groups the
 * loaded fields into ordered rows. AndroidDisplayField fills its properties by matching each child
 * element's name. GetFontSize prefers a named size over the numeric one. AndroidDisplayContainer
 * takes a list of these fields and builds one AndroidDisplayRow for each distinct LineNo. Rows run
 * in ascending line order, and the fields inside each row are sorted by OrderInLine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
	public class AndroidDisplayField
	{
		#region Private Data
		private string m_name;
		private string m_notesLinkName;
		private int m_lineNo;
		private int m_orderInLine;
		private string m_prefix;
		/// <summary>
		/// Default size, kept when the fontsize element is absent or empty. GetFontSize also falls
		/// back to it when FontSizeText is empty or not recognised.
		/// </summary>
		private float m_fontSize = 20.0f;
		/// <summary>
		/// Default colour, kept when the fontcolour element is absent or has empty text.
		/// </summary>
		private string m_fontColour = "#000000";
		private string m_fontSizeText;
		private string m_displayData;
        #endregion

        #region Public Properties
        public string Name
        {
			get { return m_name; }
			set { m_name = value; }
		}
		public string NoteLinkName
		{
			get { return m_notesLinkName; }
			set { m_notesLinkName = value; }
		}
		public int LineNo
		{
			get { return m_lineNo; }
			set { m_lineNo = value; }
		}
		public int OrderInLine
		{
			get { return m_orderInLine; }
			set { m_orderInLine = value; }
		}
        public string Prefix
        {
            get { return m_prefix; }
            set { m_prefix = value; }
        }
        private float FontSize
        {
			get { return m_fontSize; }
			set { m_fontSize = value;  }
		}
		private string FontSizeText
		{
			get { return m_fontSizeText; }
			set { m_fontSizeText = value; }
		}
        /// <summary>
        /// A named size in FontSizeText wins over the numeric FontSize, and the match is
        /// case-insensitive, so "Large" gives 0.4. Null or empty text returns FontSize, and so does
        /// an unknown name such as "huge"; that is 20 unless the XML set it.
        /// </summary>
        public float GetFontSize()
        {
			if (FontSizeText == null || FontSizeText == "")
            {
				return FontSize;
            }
			switch (FontSizeText.ToLower())
            {
				case "extrasmall":
					return 0.1f;
				case "small":
					return 0.2f;
				case "medium":
					return 0.3f;
				case "large":
					return 0.4f;
				case "extralarge":
					return 0.5f;
				default:
					return FontSize;
            }
        }
        public string FontColour
        {
            get { return m_fontColour; }
			set { m_fontColour = value; }
		}
        public string DisplayData
        {
            get { return m_displayData;  }
			set { m_displayData = value; }
		}
        #endregion

        #region Public Methods
        /// <summary>
        /// Child elements are matched by exact, case-sensitive name. An unknown name logs a warning
        /// and is skipped, so loading carries on. If the same element appears twice, the later
        /// value overwrites the earlier one.
        /// </summary>
        public void LoadTemplateXML(XmlNode node)
        {
			foreach (XmlNode child in node.ChildNodes)
            {
				switch(child.Name)
                {
					case "name":
						Name = child.InnerText;
						break;
					case "noteslinkname":
						NoteLinkName = child.InnerText;
						break;
					case "lineno":
						LineNo = (Aldator.Common.TConverting.ToInt(child.InnerText));
						break;
					case "orderinline":
						OrderInLine = (Aldator.Common.TConverting.ToInt(child.InnerText));
						break;
					case "prefix":
						Prefix = child.InnerText;
						break;
					case "fontsize":
						// Empty text leaves the default size in place instead of passing an empty
						// string to ToFloat.
						if (child.InnerText != "")
							FontSize = (Aldator.Common.TConverting.ToFloat(child.InnerText));
						break;
					case "fontsizetext":
						FontSizeText = child.InnerText;
						break;
					case "fontcolour":
						if (child.InnerText != "")
							FontColour = child.InnerText;
						break;
					default:
						Log.WriteLog("Unexpected XmlNode in AndroidDisplayField: [" + child.Name + "]", ELogType.Warning);
						break;
				}
            }
        }
		#endregion
	}

	/// <summary>
	/// Holds the fields of one display line. The container sets RowOrder to that line's LineNo.
	/// </summary>
	public class AndroidDisplayRow : AndroidDisplayFieldList
	{
		private int m_rowOrder;
		public AndroidDisplayRow () : base ()
		{
		}
		public AndroidDisplayRow (IEnumerable<AndroidDisplayField> list): base (list)
		{
        }
		public int RowOrder
        {
			get { return m_rowOrder;  }
			set { m_rowOrder = value; }
		}
    }
	public class AndroidDisplayContainer: List<AndroidDisplayRow>
    {
        #region Constructor
		/// <summary>
		/// Example: fields with LineNo 2, 1, 2 and OrderInLine 5, 0, 1 produce two rows. Row 1
		/// holds one field, and row 2 holds the fields ordered 1 then 5. Line numbers with no
		/// fields produce no row, so a row's position in this list can differ from its RowOrder.
		/// </summary>
		public AndroidDisplayContainer(AndroidDisplayFieldList list): base() 
        {
			List<int> rowids = list.Select(r => r.LineNo).Distinct().ToList();
			rowids.Sort();
			foreach (int row in rowids)
			{
				var r = new AndroidDisplayRow(list.Where(l => l.LineNo == row).OrderBy(o=>o.OrderInLine).ToList());
				r.RowOrder = row;
				this.Add(r);
			}
		}
        #endregion
    }
}
