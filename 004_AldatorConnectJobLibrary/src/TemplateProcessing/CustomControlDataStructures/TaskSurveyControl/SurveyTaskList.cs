/*
 * Holds the survey task groups of a task survey control, loads them from the job's custom XML or
 * from a linked template list view, and writes them back as XML. LoadDataFromJob reads the
 * metadata first: the another-visit flag, the initial source and the last-saved source. It then
 * uses those values and the list view's row count to choose a source. Both load paths order groups
 * as started, not started, then completed, and then add any group listed in the database table
 * that the source lacked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Xml;

using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Common.DataStorage;

namespace Aldator.Connect.JobLibrary.TemplateProcessing.CustomControlDataStructures.TaskSurveyControl
{
    public class SurveyTaskList
    {
        private TemplateQuery m_query;

        private AnotherSurveyVisitRequired m_anotherVisitRequired;
        private InitialSurveyDataSource m_initialDataSource;
        /// <summary>
        /// The source the survey was last saved to; when loading, it takes priority over
        /// InitialDataSource in choosing where groups are read from.
        /// </summary>
        private InitialSurveyDataSource m_lastSaved;

        /// <summary>
        /// Created in the constructor with a back-reference to this list and never replaced; Clear
        /// empties it in place.
        /// </summary>
        private SurveyTaskGroupList m_taskGroups;

        public SurveyTaskList(TemplateQuery query)
        {
            m_taskGroups = new SurveyTaskGroupList(this);

            Query = query;
        }

        /// <summary>
        /// Falls back to the fixed name "voidtasklist" when no query is set; GetDescription and
        /// CheckIfAllGroupExist use the result as a database table name.
        /// </summary>
        public string GetTableName()
        {
            if (Query == null)
                return "voidtasklist";

            return Query.GetTableName();
        }

        public TemplateQuery Query 
        {
            get { return m_query; }
            set { m_query = value; }
        }

        public AnotherSurveyVisitRequired AnotherVisitRequired
        {
            get { return m_anotherVisitRequired; }
            set { m_anotherVisitRequired = value; }
        }

        public InitialSurveyDataSource InitialDataSource
        {
            get { return m_initialDataSource; }
            set { m_initialDataSource = value; }
        }

        public InitialSurveyDataSource LastSaved
        {
            get { return m_lastSaved; }
            set { m_lastSaved = value; }
        }

        public SurveyTaskGroupList TaskGroups
        {
            get { return m_taskGroups; }
        }

        private void Clear()
        {
            TaskGroups.Clear();
        }

        /// <summary>
        /// Builds a survey element with type="customxml", initialsource and lastsaved children
        /// holding the enum names, and a tasks child carrying the surveycomplete attribute. Group
        /// elements are appended only when onlySaveMetaData is false, and a group whose SaveXML
        /// returns null is skipped. LoadMetaDataFromJobDataCustomXML and LoadData read this same
        /// layout back.
        /// </summary>
        public XmlElement SaveXML(XmlDocument aDoc, bool onlySaveMetaData)
        {
            XmlElement xmlSurvey = aDoc.CreateElement("survey");

            XMLFuncs.WriteNode(aDoc, xmlSurvey, "initialsource", InitialDataSource.ToString());
            XMLFuncs.WriteNode(aDoc, xmlSurvey, "lastsaved", LastSaved.ToString());
            XMLFuncs.WriteAttribute(aDoc, xmlSurvey, "type", "customxml");

            XmlNode xmlTasks = XMLFuncs.WriteNode(aDoc, xmlSurvey, "tasks", "");

            XMLFuncs.WriteAttribute(aDoc, xmlTasks, "surveycomplete", GetAnotherVisitXMLValue());

            if (TaskGroups.Count > 0 && !onlySaveMetaData)
            {
                foreach (SurveyTaskGroup group in TaskGroups)
                {
                    XmlElement xmlGroup = group.SaveXML(aDoc);

                    if (xmlGroup != null)
                        xmlTasks.AppendChild(xmlGroup);
                }
            }

            return xmlSurvey;
        }

        /// <summary>
        /// The attribute records whether the survey is complete, which is the inverse of needing
        /// another visit. Yes gives "N", No gives "Y", and NotSet gives an empty string, which
        /// loads back as NotSet.
        /// </summary>
        private string GetAnotherVisitXMLValue()
        {
            switch (AnotherVisitRequired)
            {
                case AnotherSurveyVisitRequired.Yes:
                    return "N";

                case AnotherSurveyVisitRequired.No:
                    return "Y";
            }

            return "";
        }

        /// <summary>
        /// Metadata is read first because LastSaved and InitialDataSource decide the source. A
        /// LastSaved of SurveyControl means XML and a LastSaved of ListView means the list view.
        /// Otherwise the list view is used when it has rows or when InitialDataSource is ListView.
        /// Example: with both values NotSet and a linked view holding 3 rows, loadFromListView is
        /// true and InitialDataSource becomes ListView.
        /// </summary>
        public void LoadDataFromJob(Aldator.Connect.JobLibrary.JobData.Job job, string linkedListViewName)
        {
            LoadMetaDataFromJobDataCustomXML(job.DataCustomXml);

            // Null when no name is given, no control matches, the control is not a list view, or
            // its display fields fail CheckDisplayFields.
            TemplateListView lView = GetLinkedTemplateListViewIfPresent(job, linkedListViewName);

            int listViewItemCount = 0;

            if (lView != null)
                listViewItemCount = lView.DataListCollection.Count();

            bool loadFromListView = false;

            if (LastSaved == InitialSurveyDataSource.SurveyControl)
                loadFromListView = false;
            else if (LastSaved == InitialSurveyDataSource.ListView)
                loadFromListView = true;
            else if (((listViewItemCount > 0 || InitialDataSource == InitialSurveyDataSource.ListView)))
                loadFromListView = true;
            else
                loadFromListView = false;

            if (loadFromListView && lView != null)
            {
                // lView is not null here. If LastSaved says ListView but the linked view is no
                // longer usable, the job XML is read instead.
                LoadDataFromListView(lView);

                if (InitialDataSource == InitialSurveyDataSource.NotSet)
                    InitialDataSource = InitialSurveyDataSource.ListView;

                // Task descriptions and units are filled from the database only on this path.
                GetDescription();
            }
            else
            {
                LoadDataFromJobDataCustomXML(job.DataCustomXml);

                // A source already set from the metadata is kept; only NotSet is replaced.
                if (InitialDataSource == InitialSurveyDataSource.NotSet)
                    InitialDataSource = InitialSurveyDataSource.SurveyControl;
            }
        }

        private void RemoveEmptyGroups()
        {
            for (int i = m_taskGroups.Count - 1; i >= 0; i--)
            {
                if (m_taskGroups[i].TaskItems.Where(t => t.Quantity != 0).Count() == 0)
                    m_taskGroups.RemoveAt(i);
            }
        }

        /// <summary>
        /// For each task, looks up descr by code in the company database table named by
        /// GetTableName. If no row is found, it reads description and uom from the system tasks
        /// table instead. UOM changes only on that fallback, and an item found in neither table
        /// keeps its current values. Codes pass through DatabaseSQLite.Sanitize before being placed
        /// in the SQL text.
        /// </summary>
        private void GetDescription()
        {
            string sqlString;

            string tblname = TaskGroups.SurveyTaskList.GetTableName();

            DataTable dt;

            foreach (SurveyTaskGroup group in TaskGroups)
            {
                foreach (SurveyTaskItem item in group.TaskItems)
                {
                    sqlString = "SELECT descr FROM " + tblname + " WHERE code =  '" + DatabaseSQLite.Sanitize(item.TaskCode) + "'";
                    dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.CompanyDatabases.CompanyDBConnectionString(TSetupBase.User.CompanyID), sqlString);

                    if (dt.Rows.Count > 0)
                    {
                        item.TaskDesc = dt.Rows[0]["descr"].ToString();
                    }
                    else
                    {
                        sqlString = "SELECT description, uom FROM tasks WHERE code = '" + DatabaseSQLite.Sanitize(item.TaskCode) + "'";
                        dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sqlString);

                        if (dt.Rows.Count > 0)
                        {
                            item.TaskDesc = dt.Rows[0]["description"].ToString();
                            item.UOM = dt.Rows[0]["uom"].ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rows are grouped by their groupname value, and each group's parent group name and status
        /// come from its first row. A status that does not parse falls back to notstarted. Single
        /// throws if a row lacks one of these details or has it twice. A group whose status is none
        /// of the three checked values is built but not added.
        /// </summary>
        private void LoadDataFromListView(TemplateListView lView)
        {
            Clear();

            Dictionary<string, List<TemplateControlDataListItem>> dictListViewData = DivideListViewDataIntoGroups(lView.DataListCollection);

            SurveyTaskGroupList completedGroups = new SurveyTaskGroupList(this);
            SurveyTaskGroupList notStartedGroups = new SurveyTaskGroupList(this);
            SurveyTaskGroupList startedGroups = new SurveyTaskGroupList(this);

            SurveyTaskGroup taskGroup;
            SurveyTaskItem taskItem;

            //Load the session data from the SurveyTasks list
            foreach (KeyValuePair<string, List<TemplateControlDataListItem>> taskGroupPair in dictListViewData)
            {
                string parentGroupName = taskGroupPair.Value[0].Detail.Single(s => s.Name == "parentgroupname").Value;

                taskGroup = new SurveyTaskGroup(taskGroupPair.Key, parentGroupName, this);

                EGroupStatus groupStatus = (EGroupStatus)Aldator.Common.TConverting.EnumParse(taskGroupPair.Value[0].Detail.Single(s => s.Name == "groupstatus").Value, EGroupStatus.notstarted, 6261);
                taskGroup.GroupStatus = groupStatus;

                if (groupStatus == EGroupStatus.completed)
                    completedGroups.Add(taskGroup);
                else if (groupStatus == EGroupStatus.notstarted)
                    notStartedGroups.Add(taskGroup);
                else if (groupStatus == EGroupStatus.started)
                    startedGroups.Add(taskGroup);

                foreach (TemplateControlDataListItem dataItem in taskGroupPair.Value)
                {
                    taskItem = SurveyTaskItem.LoadFromListView(dataItem, taskGroup);
                    taskGroup.TaskItems.Add(taskItem);
                }
            }

            // Started groups come first, then not started, then completed, the same order that
            // LoadData uses.
            TaskGroups.AddRange(startedGroups);
            TaskGroups.AddRange(notStartedGroups);
            TaskGroups.AddRange(completedGroups);

            // Passing true adds any database group missing from the view as completed and without
            // tasks, instead of loading its tasks.
            CheckIfAllGroupExist(true);
        }

        /// <summary>
        /// Keyed by each row's groupname, with rows kept in list order inside each group. Example:
        /// rows with group names A, B, A give A holding rows 1 and 3 and B holding row 2.
        /// </summary>
        private Dictionary<string, List<TemplateControlDataListItem>> DivideListViewDataIntoGroups(TemplateControlDataList dataList)
        {
            Dictionary<string, List<TemplateControlDataListItem>> dictListViewData = new Dictionary<string, List<TemplateControlDataListItem>>();

            TemplateControlDataListItem dataItem;
            string taskGroupName;

            for (int i = 0; i < dataList.Count(); i++)
            {
                dataItem = dataList.ElementAt(i);
                taskGroupName = dataItem.Detail.Single(s => s.Name == "groupname").Value;

                if (!dictListViewData.ContainsKey(taskGroupName))
                    dictListViewData.Add(taskGroupName, new List<TemplateControlDataListItem>());

                dictListViewData[taskGroupName].Add(dataItem);
            }

            return dictListViewData;
        }

        /// <summary>
        /// Reads only the metadata and leaves the task groups untouched. The surveycomplete
        /// attribute is compared in any letter case: "y" sets AnotherVisitRequired to No, "n" sets
        /// it to Yes, and anything else sets it to NotSet. InitialDataSource and LastSaved change
        /// only when their nodes exist, and text that does not parse becomes NotSet. Nothing
        /// changes when there is no survey element.
        /// </summary>
        public void LoadMetaDataFromJobDataCustomXML(List<XmlElement> jobDataCustomXML)
        {
            XmlNode xmlSurveyNode = GetSurveyNode(jobDataCustomXML);

            if (xmlSurveyNode != null)
            {
                XmlNode xmlTask = xmlSurveyNode.SelectSingleNode("tasks");

                string anotherVisitRequired = XMLFuncs.FindAttributeValue("surveycomplete", xmlTask, "");

                if (anotherVisitRequired.ToLower() == "y")
                    AnotherVisitRequired = AnotherSurveyVisitRequired.No;
                else if (anotherVisitRequired.ToLower() == "n")
                    AnotherVisitRequired = AnotherSurveyVisitRequired.Yes;
                else
                    AnotherVisitRequired = AnotherSurveyVisitRequired.NotSet;

                XmlNode xmlInitialSource = xmlSurveyNode.SelectSingleNode("initialsource");

                if (xmlInitialSource != null)
                    InitialDataSource = (InitialSurveyDataSource)Aldator.Common.TConverting.EnumParse(xmlInitialSource.InnerText, InitialSurveyDataSource.NotSet, 6260);

                XmlNode xmlLastSaved = xmlSurveyNode.SelectSingleNode("lastsaved");

                if (xmlLastSaved != null)
                    LastSaved = (InitialSurveyDataSource)Aldator.Common.TConverting.EnumParse(xmlLastSaved.InnerText, InitialSurveyDataSource.NotSet, 6262);
            }
        }

        private void LoadDataFromJobDataCustomXML(List<XmlElement> jobDataCustomXML)
        {
            Clear();

            XmlNode xmlSurveyNode = GetSurveyNode(jobDataCustomXML);

            LoadData(xmlSurveyNode);
        }

        /// <summary>
        /// Returns the first element named survey in any letter case, or null when the list has
        /// none.
        /// </summary>
        private XmlNode GetSurveyNode(List<XmlElement> jobDataCustomXML)
        {
            XmlNode survey = null;

            foreach (XmlElement dataItemXml in jobDataCustomXML)
            {
                if (dataItemXml.Name.ToLower() == "survey")
                {
                    survey = dataItemXml;
                    break;
                }
            }

            return survey;
        }

        /// <summary>
        /// A null node, or one without tasks or group children, yields no groups from XML.
        /// CheckIfAllGroupExist then adds every database group with its tasks loaded from the
        /// database.
        /// </summary>
        public void LoadData(XmlNode aSurveyXMLNode)
        {
            Clear();

            SurveyTaskGroupList completedGroups = new SurveyTaskGroupList(this);
            SurveyTaskGroupList notStartedGroups = new SurveyTaskGroupList(this);
            SurveyTaskGroupList startedGroups = new SurveyTaskGroupList(this);

            if (aSurveyXMLNode != null)
            {
                XmlNode xmlTasks = aSurveyXMLNode.SelectSingleNode("tasks");

                if (xmlTasks != null)
                {
                    XmlNodeList xmlGroups = xmlTasks.SelectNodes("group");

                    if (xmlGroups != null)
                    {
                        foreach (XmlNode xmlGroup in xmlGroups)
                        {
                            SurveyTaskGroup taskGroup = LoadGroup(xmlGroup);

                            if (taskGroup.GroupStatus == EGroupStatus.completed)
                                completedGroups.Add(taskGroup);
                            else if (taskGroup.GroupStatus == EGroupStatus.notstarted)
                                notStartedGroups.Add(taskGroup);
                            else if (taskGroup.GroupStatus == EGroupStatus.started)
                                startedGroups.Add(taskGroup);
                        }
                    }
                }
            }

            TaskGroups.AddRange(startedGroups);
            TaskGroups.AddRange(notStartedGroups);
            TaskGroups.AddRange(completedGroups);

            CheckIfAllGroupExist(false);
        }

        /// <summary>
        /// Adds each group name the database returns for this table that is not already present,
        /// appending it after the sorted groups; groups already present are left as they are.
        /// </summary>
        private void CheckIfAllGroupExist(bool isFromListView)
        {
            foreach (string groupName in SurveyTaskGroupList.GetAvailableGroupsFromDB(TaskGroups.SurveyTaskList.GetTableName()))
            {
                SurveyTaskGroup taskGroup = TaskGroups.GetByName(groupName);

                if (taskGroup == null)
                {
                    taskGroup = new SurveyTaskGroup(groupName, this);

                    if (!isFromListView)
                    {
                        taskGroup.LoadTasksFromDB();
                    }
                    else
                    {
                        taskGroup.GroupStatus = EGroupStatus.completed;
                    }

                    TaskGroups.Add(taskGroup);
                }
            }
        }

        /// <summary>
        /// A group with no task items that is not completed gets its tasks from the database; a
        /// completed empty group stays empty.
        /// </summary>
        private SurveyTaskGroup LoadGroup(XmlNode groupNode)
        {
            SurveyTaskGroup taskGroup = SurveyTaskGroup.LoadXML(groupNode, this);

            if (taskGroup.TaskItems.Count == 0 && taskGroup.GroupStatus != EGroupStatus.completed)
            {
                taskGroup.LoadTasksFromDB();
            }

            return taskGroup;
        }

        /// <summary>
        /// True when every group is completed, and also when there are no groups.
        /// </summary>
        public bool HaveAllGroupsBeenProcessed()
        {
            foreach (SurveyTaskGroup taskGroup in TaskGroups)
            {
                if (taskGroup.GroupStatus != EGroupStatus.completed)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Changes only the in-memory status of each group; nothing is saved here.
        /// </summary>
        public void CompleteAllGroups()
        {
            foreach (SurveyTaskGroup taskGroup in TaskGroups)
            {
                taskGroup.GroupStatus = EGroupStatus.completed;
            }
        }

        public bool AreRechargeTasksPresent(int jobID)
        {
            List<SurveyTaskItem> rechargeTasks = GetAllRechargeTasks(jobID);

            return (rechargeTasks.Count > 0);
        }

        /// <summary>
        /// Collects the tasks from every group that have Recharge set and a quantity above zero.
        /// </summary>
        public List<SurveyTaskItem> GetAllRechargeTasks(int jobID)
        {
            List<SurveyTaskItem> rechargeTasks = TaskGroups.SelectMany(t => t.TaskItems).ToList().Where(
                                                         t => t.Recharge == true && t.Quantity > 0).ToList();

            return rechargeTasks;
        }

        /// <summary>
        /// Each of the eight required names must match exactly one display field name, compared in
        /// lower case, and the first missing name returns false. SingleOrDefault throws if two
        /// fields match the same required name. An empty list returns false.
        /// </summary>
        public static bool CheckDisplayFields(List<CColumnHeaderDisplayField> list)
        {
            bool displayColumnsValid = true;

            foreach (string requiredField in new List<string> { "groupname" ,
                                                                "parentgroupname" ,
                                                                "code" , 
                                                                "notes" ,
                                                                "sequence" , 
                                                                "recharge" , 
                                                                "quantity" , 
                                                                "groupstatus" })
            {
                if (list.SingleOrDefault(l => l.CName.ToLower() == requiredField) == null)
                {
                    displayColumnsValid = false;
                    break;
                }
            }

            return displayColumnsValid;
        }

        /// <summary>
        /// Matches the control by exact name, and SingleOrDefault throws if two controls share that
        /// name. A list view with invalid display fields is logged as an error and treated as
        /// absent.
        /// </summary>
        public static TemplateListView GetLinkedTemplateListViewIfPresent(Job job, string linkedListViewName)
        {
            TemplateListView lView = null;

            if (linkedListViewName != null && linkedListViewName != "")
            {
                TemplateControl control = job.TemplateForm.GetAllTemplateControls().SingleOrDefault(c => c.Name == linkedListViewName);

                if (control != null)
                {
                    if (control is TemplateListView)
                    {
                        lView = (TemplateListView)control;

                        if (!CheckDisplayFields(lView.DisplayFields))
                        {
                            Log.WriteLog("The display fields are not valid for saving the survey control to the linked list view", ELogType.Error);
                            lView = null;
                        }

                    }
                }
            }

            return lView;
        }
    }

}
