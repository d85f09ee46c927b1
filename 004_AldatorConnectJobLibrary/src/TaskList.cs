/*
 * Loads tasks from the local SQLite tasks table into this list by searching for a code or
 * description fragment plus a skillset pattern. It also lists the distinct skillsets. Each query
 * narrows to one contract only when Task.IsContractFilterEnabled allows it, and every caller value
 * passes through DatabaseSQLite.Sanitize before being placed in the SQL text. The loaders append
 * without clearing the list, so calling one twice keeps the earlier results.
 */
using System.Collections.Generic;
using System.Data;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary
{
    public class TaskList : List<Task>
    {
        /// <summary>
        /// Get the list of tasks from the database
        /// </summary>
        public void GetTaskListFromDBCode(string aTaskCode, string aSkillSet, string aContract)
        {
            // The code fragment is wrapped in %, so it matches anywhere: AB finds XAB1. The
            // skillset gets no wildcards and matches whole unless the caller passes % or _. Here
            // the contract test has COLLATE NOCASE, unlike the description search below.
            string lQuery = "SELECT code, description, contract, uom, skillset, smv, labour, material, custval1, custval2, custval3 FROM tasks WHERE ";
            if (Task.IsContractFilterEnabled(aContract))
                lQuery += string.Format("code LIKE '%{0}%' AND skillset LIKE '{1}' AND contract='{2}' COLLATE NOCASE ORDER BY code", DatabaseSQLite.Sanitize(aTaskCode), DatabaseSQLite.Sanitize(aSkillSet), DatabaseSQLite.Sanitize(aContract));
            else
                lQuery += string.Format("code LIKE '%{0}%' AND skillset LIKE '{1}' ORDER BY code", DatabaseSQLite.Sanitize(aTaskCode), DatabaseSQLite.Sanitize(aSkillSet));

            DataTable lDataTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, lQuery);

            foreach (DataRow lRow in lDataTable.Rows)
            {
                Task lTask = new Task();
                // The task is added before OpenFields fills it, so if OpenFields throws, a partly
                // filled task stays in the list.
                Add(lTask);
                lTask.OpenFields(lRow);
            }
        }

        public void GetTaskListFromDBDesc(string aTaskDesc, string aSkillSet, string aContract)
        {
            string lQuery;

            // Uses SELECT *, so OpenFields receives every column rather than the eleven named in
            // the code search.
            if (Task.IsContractFilterEnabled(aContract))
                lQuery = string.Format("SELECT * FROM tasks WHERE description LIKE '%{0}%' AND skillset LIKE '{1}' AND contract='{2}' ORDER BY description", DatabaseSQLite.Sanitize(aTaskDesc), DatabaseSQLite.Sanitize(aSkillSet), DatabaseSQLite.Sanitize(aContract));
            else
                lQuery = string.Format("SELECT * FROM tasks WHERE description LIKE '%{0}%' AND skillset LIKE '{1}' ORDER BY description", DatabaseSQLite.Sanitize(aTaskDesc), DatabaseSQLite.Sanitize(aSkillSet));

            DataTable lDataTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, lQuery);

            foreach (DataRow lRow in lDataTable.Rows)
            {
                Task lTask = new Task();
                Add(lTask);
                lTask.OpenFields(lRow);
            }
        }

        /// <summary>
        /// GROUP BY returns each distinct skillset once, optionally within one contract. A NULL
        /// skillset comes back as an empty string through DBNull.ToString.
        /// </summary>
        public static IEnumerable<string> GetSkillSetsList(string aContract)
        {
            StringList result = new StringList();
            string lQuery;
            if (Task.IsContractFilterEnabled(aContract))
                lQuery = string.Format("SELECT skillset FROM tasks WHERE contract='{0}' GROUP BY skillset", DatabaseSQLite.Sanitize(aContract));
            else
                lQuery = "SELECT skillset FROM tasks GROUP BY skillset";

            DataTable lDataTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, lQuery);

            foreach (DataRow lRow in lDataTable.Rows)
            {
                result.Add(lRow["skillset"].ToString());
            }

            return result;
        }

    }
}
