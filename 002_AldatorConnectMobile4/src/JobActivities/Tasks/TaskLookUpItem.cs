/*
 * Turns the rows of a task query into code and description pairs, which the task lookup list shows
 * and returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.JobActivities.Tasks
{
    public class TaskLookUpItem
    {
        private string m_code = "";
        private string m_description = "";

        public string Code => m_code;

        public string Description => m_description;

        public TaskLookUpItem(string code, string description)
        {
            m_code = code;
            m_description = description;
        }

        /// <summary>
        /// Reads the "_id" and "description" columns, so the query must alias its code column as
        /// _id. A DBNull cell becomes "". If any row throws, an alert is raised and the items built
        /// before it are returned, so callers get a partial or empty list rather than an exception.
        /// </summary>
        public static List<TaskLookUpItem> LoadListFromTable(DataTable dt)
        {
            List<TaskLookUpItem> TaskLookUpItems = new List<TaskLookUpItem>();
            try
            {
                foreach (DataRow dr in dt.Rows)
                {
                    string code = dr["_id"].ToString();
                    string description = dr["description"].ToString();
                    TaskLookUpItem i = new TaskLookUpItem(code, description);
                    TaskLookUpItems.Add(i);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert("A problem occurred creating a list of TaskLookUpItem from a datatable", ex, 3);
            }
            return TaskLookUpItems;
        }
    }

}
