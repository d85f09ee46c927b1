using System;
using System.Xml;

using Aldator.Common;
using Aldator.Common.Exceptions;



namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    /// <summary>
    /// Names the source query for an editable sources control, with an optional display name and a
    /// clear-or-append setting.
    /// </summary>
    public class SourceQuery
    {
        #region Local Variables
        // This is the name of the query
        // e.g. mysources
        private string m_QueryName = "";
        // This is a friendly name used for what ever its being used for
        // e.g. My Sources, Line Items, and so on
        // Creating this as a workaround since different controls
        // displayed the name of the query in different ways which
        // was just weird, so now the query can be named how every
        // you want and hopefully it lends to a better UX.
        private string m_QueryVisibleName = "";
        #endregion

        #region Accessors
        public String QueryName
        {
            get
            {
                return m_QueryName;
            }
            set
            {
                m_QueryName = value;
            }
        }

        public String QueryVisibleName
        {
            get
            {
                return m_QueryVisibleName;
            }
            set
            {
                m_QueryVisibleName = value;
            }
        }

        #endregion
        /// <summary>
        /// By default the control is cleared before new data is added.
        /// </summary>
        public SourceQuery() { ClearOnPopulate = true; }

        /// <summary>
        /// Whenever new data is brought into an editable sources control
        /// we need to know whether or not we should clear the control first
        /// or just add the new data to the already existing list of data
        /// </summary>
        public bool ClearOnPopulate { get; set; }
        /// <summary>
        /// Here's an example...
        /// #1 (what we should do): 
        /// 	<sourcequery name="mysources">SuppliedItems</sourcequery>
        /// #2 (previously supported):
        /// 	<sourcequery>SuppliedItems</sourcequery>
        /// </summary>
        /// <param name="eQuery"></param>
        public void LoadFromXML(XmlElement eQuery)
        {
            // The element text gives the query name; the "name" attribute sets only the visible
            // name.
            QueryName = eQuery.InnerText;
            foreach (XmlAttribute attribute in eQuery.Attributes)
            {
                String attributeName = attribute.Name;
                switch (attributeName)
                {
                    case "name":
                        m_QueryVisibleName = attribute.Value;
                        break;

                    case "clearonpopulate":
                        // Values that cannot be read as booleans fall back to true, which keeps
                        // clearing on.
                        ClearOnPopulate = TConverting.ToBoolean(attribute.Value, true);
                        break;
                    default: break;
                }
            }
        }
        #region Overrides
        /// <summary>
        /// Compares only with strings, against QueryName; comparing with any other object,
        /// including a SourceQuery, throws.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is String)
                return this.QueryName == (string)obj;
            throw new AldatorBaseException(3885, "Equals object is not a SourceQuery.");
        }

        public override int GetHashCode()
        {
            return this.QueryName.GetHashCode();
        }
        #endregion
    }

}
