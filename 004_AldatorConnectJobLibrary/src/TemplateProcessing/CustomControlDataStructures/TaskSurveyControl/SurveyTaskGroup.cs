/*
 * Holds one named group of survey tasks, with its status and task items, and moves it to and from
 * job XML and the company SQLite database. LoadXML builds a group and its items from a "group"
 * node and SaveXML writes the same attributes and "item" children back. LoadTasksFromDB pulls task
 * rows from the table named by the group's SurveyTaskList and adds them to TaskItems. Each item
 * keeps a reference to its owning group, and the item list shares the SurveyTaskList passed to the
 * constructor.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.Connect.JobLibrary.TemplateProcessing.CustomControlDataStructures.TaskSurveyControl
{
	/// <summary>
	/// Represents a group (to be presented as a row) of survey tasks.
	/// </summary>
	public class SurveyTaskGroup
	{
		#region Fields (4)

		private SurveyTaskList m_taskList;
		private EGroupStatus m_GroupStatus;
		private readonly SurveyTaskItemList m_TaskItems;
        private bool m_addedOnHH;

		#endregion Fields

		#region Properties (8)

        private string m_GroupName = "";

        public string GroupName
        {
            get { return m_GroupName; }
            private set { m_GroupName = value; }
        }

        private string m_ParentGroupName = "";

        public string ParentGroupName
        {
            get { return m_ParentGroupName; }
            private set { m_ParentGroupName = value; }
        }

		/// <summary>
		/// Replacing TaskList later does not change TaskItems.SurveyTaskList, which was fixed in
		/// the constructor and is the one LoadTasksFromDB uses for its table name.
		/// </summary>
		public SurveyTaskList TaskList
		{
			get { return m_taskList; }
			set { m_taskList = value; }
		}

		public EGroupStatus GroupStatus
		{
			get { return m_GroupStatus; }
			set { m_GroupStatus = value; }
		}

		public SurveyTaskItemList TaskItems
		{
			get { return m_TaskItems; }
		}

		#endregion Properties

		#region Constructors (2)

        public SurveyTaskGroup(string aGroupName, SurveyTaskList taskList)
		{
			GroupName = aGroupName;
            TaskList = taskList;
			// The item list is created once here and is readonly, so LoadXML and LoadTasksFromDB
			// add to this same instance.
			m_TaskItems = new SurveyTaskItemList(taskList);
		}

        public SurveyTaskGroup(string aGroupName, string parentGroupName, SurveyTaskList taskList) : this(aGroupName, taskList)
        {
            ParentGroupName = parentGroupName;
        }

		#endregion Constructors

		#region Methods (7)

        /// <summary>
        /// Parses a status name and passes notstarted as the default for EnumParse to use.
        /// </summary>
        public EGroupStatus GetEGroupStatus(string aValue)
        {
            return (EGroupStatus) TConverting.EnumParse(aValue, EGroupStatus.notstarted, 3371);
        }

        /// <summary>
        /// Counts only items with a positive Quantity; quantities 0, 2.5 and 1 give 2.
        /// </summary>
        public int GetNoOfTasksAdded()
        {
			int result = 0;
			foreach (SurveyTaskItem task in TaskItems)
            {
				if (task.Quantity > 0)
                {
					result++;
                }
            }
			return result;
        }

        /// <summary>
        /// Stored in XML as the "addedonhh" attribute, written as "Y" or "N".
        /// </summary>
        public bool AddedOnHH
        {
            get { return m_addedOnHH; }
            set { m_addedOnHH = value; }
        }

        /// <summary>
        /// Loads into this group and appends every matching row.
        /// </summary>
        public void LoadTasksFromDB()
        {
            try
            {
                LoadTasksFromDB(this, true);
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(4538, "Unable to load survey tasks data from db", e, 5);
            }
        }

        /// <summary>
        /// Builds each item with parentGroup as its Group but adds it to this group's TaskItems. On
        /// any exception it raises an alert and stops, so rows read before the failure stay in the
        /// list.
        /// </summary>
        public void LoadTasksFromDB(SurveyTaskGroup parentGroup, bool overwriteExistingTasks)
		{
	        string tableName = TaskItems.SurveyTaskList.GetTableName();
            try
            {
                // Rows are matched on the parent group's name when one is set: a group "Kitchen"
                // with parent "Ground floor" loads the rows whose locn is "Ground floor".
                string surveyGroup = parentGroup.ParentGroupName == ""
                    ? parentGroup.GroupName
                    : parentGroup.ParentGroupName;

                var sql = "SELECT * FROM " + tableName + " WHERE locn = '" + DatabaseSQLite.Sanitize(surveyGroup) + "'";

                DataTable result = Aldator.Connect.Common.DatabaseSQLite.ExecuteQuery(
                                                    TSetupBase.Database.CompanyDatabases.CompanyDBConnectionString(TSetupBase.User.CompanyID), sql);
 
                foreach (DataRow row in result.Rows)
                {
                    SurveyTaskItem newTask = new SurveyTaskItem(parentGroup);
                    newTask.OpenFields(row);
                    // With true, rows are appended even if an item with the same TaskCode is
                    // already present; with false, such rows are skipped.
                    if (overwriteExistingTasks)
                    {
                        TaskItems.Add(newTask);
                    } else if (TaskItems.Where(t => t.TaskCode == newTask.TaskCode).Count() == 0)
                    {
                        TaskItems.Add(newTask);
                    }
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(4538, "Unable to load data from table '" + tableName + "'", e, 5);
            }
        }

        public static SurveyTaskGroup LoadXML(XmlNode aGroupNode, SurveyTaskList taskList)
		{
			// Missing attributes fall back to an empty name, an empty parent name, notstarted and
			// "N".
			SurveyTaskGroup group = new SurveyTaskGroup(XMLFuncs.ReadAttribute(aGroupNode, "name", ""), taskList);
            group.ParentGroupName = XMLFuncs.ReadAttribute(aGroupNode, "parentname", "");
		    group.GroupStatus = (EGroupStatus)TConverting.EnumParse(XMLFuncs.ReadAttribute(aGroupNode, "status", EGroupStatus.notstarted.ToString()), EGroupStatus.notstarted, 4232);
            group.AddedOnHH = TConverting.ToBoolean(XMLFuncs.ReadAttribute(aGroupNode, "addedonhh", "N"));
            // Only direct "item" children become task items, in document order.
            foreach (XmlNode itemNode in aGroupNode.SelectNodes("item"))
		    {
     	        SurveyTaskItem item = new SurveyTaskItem(group);
                item.LoadXML(itemNode);
                group.TaskItems.Add(item);
			}

            return group;
		}

		public XmlElement SaveXML(XmlDocument doc)
		{
			XmlElement lGroupNode = doc.CreateElement("group");
            XmlAttribute lGroupName = doc.CreateAttribute("name");
            XmlAttribute lParentGroupName = doc.CreateAttribute("parentname");
            XmlAttribute lGroupStatus = doc.CreateAttribute("status");
            XmlAttribute lAddedOnHH = doc.CreateAttribute("addedonhh");

		    lGroupName.InnerText = GroupName;
            lParentGroupName.InnerText = ParentGroupName;
		    lGroupStatus.InnerText = GroupStatus.ToString();
            lAddedOnHH.InnerText = AddedOnHH ? "Y" : "N";

            foreach (SurveyTaskItem item in TaskItems)
			{
				// A completed group writes only items with a positive Quantity; any other status
				// writes all items, including those at zero.
				if (GroupStatus != EGroupStatus.completed || item.Quantity > 0)
				{
					XmlElement itemNode = item.SaveXML(doc);
					lGroupNode.AppendChild(itemNode);
				}
			}

            lGroupNode.Attributes.Append(lGroupName);
            lGroupNode.Attributes.Append(lParentGroupName);
		    lGroupNode.Attributes.Append(lGroupStatus);
            lGroupNode.Attributes.Append(lAddedOnHH);

			return lGroupNode;
		}

		#endregion Methods

		public override string ToString()
		{
			return GroupName;
		}
	}
}
