/*
 * Keeps the survey task groups for one SurveyTaskList, so callers can find a group by name and
 * check whether every group is completed. The static GetAvailableGroupsFromDB reads the distinct
 * locn values from a company database table, and those values are the group names used to load
 * tasks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.TemplateProcessing.CustomControlDataStructures.TaskSurveyControl
{
	public class SurveyTaskGroupList : List<SurveyTaskGroup>
	{
		#region Fields (1)

		private SurveyTaskList m_surveyTaskList;

		#endregion Fields

		#region Properties (1)

		public SurveyTaskList SurveyTaskList
		{
			get { return m_surveyTaskList; }
			set { m_surveyTaskList = value; }
		}

		#endregion Properties

		#region Constructors (1)

		public SurveyTaskGroupList(SurveyTaskList surveyTaskList)
		{
			this.SurveyTaskList = surveyTaskList;	
		}

		#endregion Constructors

		#region Methods (3)

		/// <summary>
		/// Returns the first group whose name matches exactly, with case counted, or null if none
		/// does.
		/// </summary>
		public SurveyTaskGroup GetByName(string aGroupName)
		{
			foreach(SurveyTaskGroup group in this)
				if (group.GroupName == aGroupName)
					return group;

			return null;
		}

		/// <summary>
		/// Returns true for an empty list, since no group then fails the completed check.
		/// </summary>
		public bool AreAllFinished()
		{
			foreach(SurveyTaskGroup group in this)
				if (group.GroupStatus != EGroupStatus.completed)
					return false;

			return true;
		}

        public static List<string> GetAvailableGroupsFromDB(string tableName)
        {
            List<string> lRet = new List<string>();            
            try
            {          
                // The "SortRoomsAlphabetically" setting defaults to true when it is not
                // configured.
                var lSortByAlphabetical = Aldator.Connect.Common.Settings.GetSettings(
                    "GetAvailableGroupsFromDB").GetSettingValueBoolean(
                    "SortRoomsAlphabetically", true);

                string sql = "SELECT DISTINCT locn FROM " + tableName;
                if (lSortByAlphabetical)
                {
                    sql += " ORDER BY locn";
                }
                else
                {
                    // Orders each locn by the smallest rowid that carries it, so groups appear in
                    // the order they were first inserted.
                    sql += " GROUP BY locn ORDER BY min(rowid)";
                }

                DataTable result = Aldator.Connect.Common.DatabaseSQLite.ExecuteQuery(
                                                                TSetupBase.Database.CompanyDatabases.CompanyDBConnectionString(TSetupBase.User.CompanyID), sql);

                foreach (DataRow row in result.Rows)
                {
                    lRet.Add(row["locn"].ToString());
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(4536, "Unable to load data from '" + tableName +" table", e, 5);
            }
            // If the query fails, the alert is raised and the names read so far, possibly none,
            // are still returned.
            return lRet;
        }
		#endregion Methods
	}
}
