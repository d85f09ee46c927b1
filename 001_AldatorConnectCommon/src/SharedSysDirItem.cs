/*
 * Holds one shared sysdir entry: a key, its value and its description. Items are built either from
 * a database row or from an XML node. SharedSysDirManager uses the row form when reading the table
 * and the XML form when replacing the table from server data.
 */
using System;
using System.Xml;
using System.Data;
using Aldator.Common;

namespace Aldator.Connect.Common
{
    public class SharedSysDirItem
    {
        public String SysKey { get; set; }
        public String SysVal { get; set; }
        public String SysDescr { get; set; }

        /// <summary>
        /// The key comes from the name argument, not from the row. A DBNull sysval or sysdescr
        /// leaves that property null, and the row must contain both columns or the DataRow indexer
        /// throws.
        /// </summary>
        public static SharedSysDirItem LoadFromDBRow(DataRow dataRow, string name)
        {
            SharedSysDirItem item = new SharedSysDirItem();

            item.SysKey = name;

            object Temp = dataRow["sysval"];
            if (Temp != null && !(Temp is System.DBNull))
            {
                item.SysVal = Temp.ToString();
            }

            Temp = dataRow["sysdescr"];
            if (Temp != null && !(Temp is System.DBNull))
            {
                item.SysDescr = Temp.ToString();
            }

            return item;
        }

        /// <summary>
        /// Each child element is optional. An absent one leaves its property null, so a node with
        /// none of them gives an item whose fields are all null.
        /// </summary>
        public static SharedSysDirItem LoadFromXML(XmlNode xml)
        {
            SharedSysDirItem item = new SharedSysDirItem();

            XmlNode node = XMLFuncs.FindNodeNonRecursive("syskey", xml);

            if (node != null)
            {
                item.SysKey = node.InnerText;
            }

            node = XMLFuncs.FindNodeNonRecursive("sysval", xml);

            if (node != null)
            {
                item.SysVal = node.InnerText;
            }

            node = XMLFuncs.FindNodeNonRecursive("sysdescr", xml);

            if (node != null)
            {
                item.SysDescr = node.InnerText;
            }

            return item;

        }

    }
}
