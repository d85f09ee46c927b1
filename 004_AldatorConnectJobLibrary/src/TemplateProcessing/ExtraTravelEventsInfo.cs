/*
 * Finds the first company SQLite database, among those listed in the system database, that
 * contains the atr table, and loads that table's sysval column as strings. The constructor does
 * all of the work: FindRLCTable sets DBName and DoesRLCTableExist, and PopulateData runs only when
 * a table was found, reading from that DBName. Any exception is caught in the constructor, so an
 * instance can end up with the flag true but Data still null.
 */
using Aldator.Common;
using Aldator.Connect.Common;
using System;
using System.Collections.Generic;
using System.Data;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class ExtraTravelEventsInfo
    {
        public const string TABLE_NAME = "atr";

        private bool m_doesRLCTableExist;
        private string m_dbName;
        /// <summary>
        /// Stays null when no table is found or when loading fails, so callers must check for null
        /// before counting.
        /// </summary>
        private List<string> m_data;

        public bool DoesRLCTableExist
        {
            get { return m_doesRLCTableExist; }
            private set { m_doesRLCTableExist = value; }
        }

        public string DBName
        {
            get { return m_dbName; }
            private set { m_dbName = value; }
        }

        public List<string> Data
        {
            get { return m_data; }
            private set { m_data = value; }
        }

        #region Constructors
        public ExtraTravelEventsInfo()
        {
            try
            {
                FindRLCTable();

                if (DoesRLCTableExist)
                {
                    PopulateData();
                }
            }
            catch (Exception ex)
            {
                // The alert is skipped when the user's company name is empty or equals the
                // excluded test name.
                string companyName = TSetupBase.User.CompanyName;
                if (companyName != "wanzltest" && companyName != "")
                {
                    AlertHandler.SendAlert(AlertHandler.BASIC_WARNING_ALERT_ID + 4, "A problem occurred populating the extra travel events info", ex);
                }
            }
        }
        #endregion

        #region Load events
        private void PopulateData()
        {
            // Queries the database chosen by FindRLCTable, so this must run after it. Each row
            // adds one string, in the order the query returns the rows.
            DataTable RLCTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.CompanyDatabases.CompanyDBConnectionString(this.DBName), 
                "SELECT sysval FROM " + TABLE_NAME);
            Data = new List<string>();
            foreach (DataRow row in RLCTable.Rows)
            {
                Data.Add(row["sysval"].ToString());
            }
        }
        #endregion

        /// <summary>
        /// Finding the company SQLite database that holds the table
        /// </summary>
        private void FindRLCTable()
        {
            List<string> companyDBList = TSetupBase.Database.CompanyDatabases.GetListOfCompanyDatabaseNamesFromSystemDB();
            bool doesRLCTableExist = false;
            // Only the first database holding the table is used, and later ones are not checked.
            // With no match, DBName keeps its previous value and the flag is set to false.
            foreach (string companyDbName in companyDBList)
            {
                if (DatabaseSQLite.CheckTableExists(TSetupBase.Database.CompanyDatabases.CompanyDBConnectionString(companyDbName), 
                    ExtraTravelEventsInfo.TABLE_NAME))
                {
                    doesRLCTableExist = true;
                    this.DBName = companyDbName;
                    break;
                }
            }
            this.DoesRLCTableExist = doesRLCTableExist;
        }
    }
}
