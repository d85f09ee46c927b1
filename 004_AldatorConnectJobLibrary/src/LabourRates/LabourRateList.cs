/*
 * Turns rows of the system database's labourrates table into a list of labour rates and keeps one
 * shared copy in a static field. LabourRates loads that copy on first use through
 * LoadFromSystemDatabase, which fills the list row by row and then looks up the standard travel
 * and work rates. Load and save errors are reported through AlertHandler rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.LabourRates
{
    /// <summary>
    /// List of labour rates
    /// </summary>
    public class LabourRateList :
        List<LabourRate>
    {

        #region Static stuff

        /// <summary>
        /// Cache behind LabourRates; nothing here clears it, so later database changes are not
        /// reread.
        /// </summary>
        private static LabourRateList m_LabourRates;
        #endregion
        #region Converstion methods
        public static LabourRateList LoadLabourRatesFromDataTable(DataTable aTableWithRates)
        {
            LabourRateList rates = new LabourRateList();            
            // A null table yields an empty list, not null.
            if (aTableWithRates != null)
            {
                foreach (DataRow row in aTableWithRates.Rows)
                {
                    rates.Add(LabourRate.LoadFromDataRow(row));
                }
            }

            return rates;
        }
        public void SaveToSystemDatabase()
        {
            // The try wraps the whole loop, so the first rate that throws ends the save and the
            // rates after it are not saved.
            try
            {
                foreach (LabourRate rate in this)
                {
                    rate.SaveToSystemDatabase();
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(5002, "Error saving labout rate list",e, 1);
            }

        }
        public static LabourRateList LabourRates
        {
            get
            {
                // LoadFromSystemDatabase never returns null, so the query runs only on the first
                // access.
                return m_LabourRates ?? (m_LabourRates = LoadFromSystemDatabase());
            }

        }
        #endregion
        #region Utilities
        public static LabourRateList LoadFromSystemDatabase()
        {
            LabourRateList rates = null;
            try
            {
                DataTable dataTable =
                    DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                        "SELECT * FROM labourrates");
                if (dataTable != null)
                {
                    rates = LoadLabourRatesFromDataTable(dataTable);
                    // Its result is ignored; a list lacking a standard rate is still returned and
                    // cached.
                    rates.FindStandardTravelAndWork();
                }
                    
                else
                {
                    AlertHandler.SendAlert(5005, "labourrates table doesn't exist", 1);
                }

            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(5004, "Error loading labout rates from system database",e, 1);
            }

            // On a missing table or an exception the caller gets an empty list instead of null.
            return rates ?? new LabourRateList();

        }

        public bool FindStandardTravelAndWork()
        {
            // If travel is missing the method returns before searching for work, so StandardWork
            // keeps its previous value, null on a fresh list.
            StandardTravel = GetByStandardType(EStandardType.Travel);
            if (StandardTravel == null)
            {

                AlertHandler.SendAlert(5007, "Missing standard travel labour rate");
                return false;
            }

            StandardWork = GetByStandardType(EStandardType.Work);
            if (StandardWork == null)
            {

                AlertHandler.SendAlert(5008, "Missing standard work labour rate");
                return false;
            }

            return true;

        }

        public LabourRate StandardTravel { get; private set; }
        public LabourRate StandardWork { get; private set; }
        #endregion

        #region Search methods
        /// <summary>
        /// Get a labour rate by its description
        /// </summary>
        /// <param name="aDescription">Case sensitive search string, matches full description</param>
        /// <returns>Found labour rate</returns>
        public LabourRate GetByDescription(string aDescription)
        {
            // List.Find returns the first match, or null when none matches.
            return this.Find(x => x.Description == aDescription);
        }
        private LabourRate GetByStandardType(EStandardType aStandardType)
        {
            return Find(x => x.StandardType == aStandardType);
        }
        #endregion
    }
}
