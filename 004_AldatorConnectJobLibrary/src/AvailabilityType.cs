/*
 * Holds one availability type: id, display name and colour, with white as the default colour. It
 * is filled from a server XML element (the id comes from an attribute, name and colour from child
 * elements) or from a local SQLite row. It is stored in the availabilitytypes table with the
 * colour packed into an ARGB integer. SaveToDatabase replaces any row with the same id by deleting
 * it first; InsertIntoDatabase only inserts.
 */
using System;
using System.Data;
using System.Xml;
using Android.Graphics;
using Aldator.Common;
using Aldator.Connect.Common;
using TSetupBase = Aldator.Connect.Common.TSetupBase;
using DatabaseSQLite = Aldator.Connect.Common.DatabaseSQLite;

namespace Aldator.Connect.JobLibrary
{

	public class AvailabilityType
	{

		public AvailabilityType ()
		{
		}
		protected int m_TypeID;
		protected string m_TypeName = "";
		protected Color m_TypeColour = Color.White;

		#region Fields		

		public int TypeID
		{
			get
			{
				return m_TypeID;
			}
			set
			{
				m_TypeID = value;
			}
		}
		public string TypeName
		{
			get
			{
				return m_TypeName;
			}
			set
			{
				m_TypeName = value;
			}
		}
		public Color TypeColour
		{
			get
			{
				return m_TypeColour;
			}
			set
			{
				m_TypeColour = value;
			}
		}

		#endregion

		public void LoadXML(XmlElement eAvailabilityType)
		{
			XmlNamedNodeMap attrList = eAvailabilityType.Attributes;
			foreach (XmlAttribute attr in attrList)
			{
				// Only the id attribute is used; any other attribute is ignored.
				switch (attr.Name)
				{
					case "id":
						TypeID = TConverting.ToInt(attr.InnerText);
						break;
				}
			}

			XmlNodeList nodeList = eAvailabilityType.ChildNodes;
			foreach (XmlElement node in nodeList)
			{
				switch (node.Name)
				{
					case "name":
						TypeName = node.InnerText;
						break;
					case "colour":
						// The XML carries hex digits without the leading "#", e.g. "FF0000"
						// becomes opaque red. Text that Color.ParseColor cannot parse makes it
						// throw, and that stops the rest of the load.
						TypeColour = Color.ParseColor("#" + node.InnerText);
						break;
				}
			}
		}

        /// <summary>
        /// Deleting before inserting keeps one row per id even if the type was stored before.
        /// Unlike the insert, the delete is run with the helper's default logging arguments.
        /// </summary>
        public void SaveToDatabase()
        {
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                string.Format("delete from availabilitytypes where id = {0}", TypeID));
            // ToArgb packs the colour into one signed int, e.g. opaque red is -65536, and the
            // string format writes it inside quotes.
            string sqlInsert = string.Format("insert into availabilitytypes (id, typename, colour) values " +
                "({0}, '{1}', '{2}');", TypeID, DatabaseSQLite.Sanitize(TypeName), TypeColour.ToArgb());
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sqlInsert, true, ELogLevel.DETAIL);
        }

        public void InsertIntoDatabase()
        {
            string sqlInsert = string.Format("insert into availabilitytypes (id, typename, colour) values " +
                "({0}, '{1}', '{2}');", TypeID, DatabaseSQLite.Sanitize(TypeName), TypeColour.ToArgb());
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sqlInsert, true, ELogLevel.DETAIL);
        }

        public void OpenFields(DataRow dRow)
        {
            if (!(dRow["id"] is System.DBNull))
            {
                TypeID = (int)dRow["id"];
            }
            if (!(dRow["typename"] is System.DBNull))
            {
                TypeName = (string)dRow["typename"];
            }
            if (!(dRow["colour"] is System.DBNull))
            {
                // Rebuilds the colour from the stored int, copies R, G and B, and forces alpha to
                // 255, so any stored transparency is dropped; e.g. -65536 gives R 255, G 0, B 0, A
                // 255.
                Color c = new Color((int)dRow["colour"]);
                TypeColour = new Color();
                this.m_TypeColour.R = c.R;
                this.m_TypeColour.G = c.G;
                this.m_TypeColour.B = c.B;
                this.m_TypeColour.A = (byte)255;
            }
        }
    }

}
