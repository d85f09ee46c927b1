/*
 * Holds one named group of settings. It can fill itself from a "group" XML element, or from the
 * database row that carries its group name followed by a query for that group's settings, and it
 * can write itself back as XML. Settings uses it for both the master file and the database copy.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Data;
using Aldator.Common;

namespace Aldator.Connect.Common
{
    public class SettingsGroup
    {
        #region Class Vars
        protected String m_groupName = "";
        protected List<Setting> m_settings = new List<Setting>(); 
        #endregion

        #region Public Properties
        public String GroupName
        {
            get { return m_groupName; }
            set { m_groupName = value; }
        }
        public List<Setting> Settings
        {
            get { return m_settings; }
            set { m_settings = value; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The name attribute is attached after the children. Null is returned when the group has
        /// no settings, and UpdateServer relies on this to skip empty groups.
        /// </summary>
        public XmlElement SaveXML(System.Xml.XmlDocument xDoc)
        {
            XmlElement eGroup = xDoc.CreateElement("group");
            XmlAttribute aGroupName = xDoc.CreateAttribute("name");
            aGroupName.Value = m_groupName;
            foreach (Setting item in m_settings)
            {
                XmlElement eSetting = item.SaveXML(xDoc);
                eGroup.AppendChild(eSetting);
            }
            eGroup.Attributes.Append(aGroupName);
            if (eGroup.ChildNodes.Count > 0)
            {
                return eGroup;
            }
            return null;
        }
        /// <summary>
        /// Requires a "name" attribute and reads only element children, so comments and whitespace
        /// nodes are skipped. Each Setting is handed the group name as it loads.
        /// </summary>
        public void LoadXML(XmlElement eSettingGroup)
        {
            m_groupName = eSettingGroup.Attributes["name"].Value;
            foreach (XmlNode eSetting in eSettingGroup.ChildNodes)
            {
                if (eSetting.NodeType == XmlNodeType.Element)
                {
                    Setting s = new Setting();
                    m_settings.Add(s);
                    s.LoadXML (eSetting,m_groupName);
                }
            }
        }
        /// <summary>
        /// The row is expected to come from Settings.ExtractGroups. It supplies the group name,
        /// which then selects that group's settings.
        /// </summary>
        public void OpenFields(DataRow dRow)
        {
            DataTable dt = GetDBRowsForGroup(dRow);
            this.ExtractFieldsFromRows(dt);
        }
        #endregion
        #region Private methods
            private DataTable GetDBRowsForGroup(DataRow dRow)
            {
                // A null row yields a null table, which ExtractFieldsFromRows treats as "no
                // settings".
                if (dRow == null)
                {
                    return null;
                }
                // A NULL group name leaves the name as "", and the query then runs with that
                // value.
                if (!(dRow["groupname"] is DBNull))
                {
                    m_groupName = (string)dRow["groupname"];
                }
                String str = "select * from settings where groupname = '{0}' order by settingname COLLATE NOCASE";
                return DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, string.Format(str, DatabaseSQLite.Sanitize(this.m_groupName)));
            }
            /// <summary>
            /// Adds one Setting per row, in the query's name order, with no check for duplicates.
            /// </summary>
            private void ExtractFieldsFromRows(DataTable dtSettings)
            {
                if (dtSettings != null)
                {
                    foreach (DataRow row in dtSettings.Rows)
                    {
                        Setting set = new Setting();
                        set.OpenFields(row);
                        this.m_settings.Add(set);
                    }
                }
            }
        #endregion
        public override string ToString()
        {
            return "Group - " + m_groupName + ", Setting Count - " + m_settings.Count;
        }
    }
}
