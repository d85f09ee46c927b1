/*
 * Holds a background colour and a display text for each of four status kinds: Added, Current,
 * Historical and Removed. The constructor creates one item per kind up front, so GetOption always
 * finds these four keys. LoadFromXML then fills each item from its own pair of child elements of
 * the given node. An element that is missing leaves that value unchanged, which is null for a
 * fresh instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
	public class StatusDisplayOptions
	{
		#region Private Data
		/// <summary>
		/// Keyed by status kind and filled in the constructor, so each key has exactly one item
		/// that all later loads update in place.
		/// </summary>
		private Dictionary<DisplayOptionType, StatusDisplayOptionItem> m_options = new Dictionary<DisplayOptionType, StatusDisplayOptionItem>();
        #endregion

        #region Constructor
		public StatusDisplayOptions()
        {
			m_options.Add(DisplayOptionType.Added, new StatusDisplayOptionItem(DisplayOptionType.Added));
			m_options.Add(DisplayOptionType.Current, new StatusDisplayOptionItem(DisplayOptionType.Current));
			m_options.Add(DisplayOptionType.Historical, new StatusDisplayOptionItem(DisplayOptionType.Historical));
			m_options.Add(DisplayOptionType.Removed, new StatusDisplayOptionItem(DisplayOptionType.Removed));
        }
        #endregion

        #region Public Methods

		public void LoadFromXML(XmlNode node)
        {
			LoadField(GetOption(DisplayOptionType.Added), node, EXmlNodeText.addedbackgroundcolour, EXmlNodeText.addeddisplaytext);
			LoadField(GetOption(DisplayOptionType.Current), node, EXmlNodeText.currentbackgroundcolour, EXmlNodeText.currentdisplaytext);
			LoadField(GetOption(DisplayOptionType.Historical), node, EXmlNodeText.historicalbackgroundcolour, EXmlNodeText.historicaldisplaytext);
			LoadField(GetOption(DisplayOptionType.Removed), node, EXmlNodeText.removedbackgroundcolour, EXmlNodeText.removeddisplaytext);
        }

		/// <summary>
		/// The two lookups are independent, and only direct children are searched. A missing
		/// element leaves that property as it was, so a second LoadFromXML call overwrites only the
		/// values its node supplies.
		/// </summary>
		private void LoadField(StatusDisplayOptionItem item, XmlNode node, string backgroundColourNodeName, string displayTextNodeName)
        {
			XmlNode child = XMLFuncs.FindNodeNonRecursive(backgroundColourNodeName, node);

			if (child != null)
			{
				item.BackGroundColour = child.InnerText;
			}

			child = XMLFuncs.FindNodeNonRecursive(displayTextNodeName, node);

			if (child != null)
            {
				item.DisplayText = child.InnerText;
            }
		}

        /// <summary>
        /// Get a StatusDisplayOption item from the stored dictionary based on its type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public StatusDisplayOptionItem GetOption(DisplayOptionType type)
        {
            // The dictionary indexer throws KeyNotFoundException for any DisplayOptionType value
            // other than the four added in the constructor.
            return m_options[type];
        }
        #endregion
    }

	/// <summary>
	/// Starts with a null colour and a null display text. The kind is given at construction, but
	/// its setter is public.
	/// </summary>
	public class StatusDisplayOptionItem
    {
		#region Private Data
		private string m_backgroundColour;
		private string m_displayText;
		private DisplayOptionType m_displayOptionType;
        #endregion

        #region Public Properties
		public string BackGroundColour
        {
			get { return m_backgroundColour; }
			set { m_backgroundColour = value; }
        }

		public string DisplayText
        {
			get { return m_displayText; }
			set { m_displayText = value; }
        }

		public DisplayOptionType DisplayOptionType
        {
			get { return m_displayOptionType; }
			set { m_displayOptionType = value; }
        }
        #endregion

        #region Constructor
		public StatusDisplayOptionItem(DisplayOptionType type)
        {
			this.DisplayOptionType = type;
        }

        #endregion
    }

}
