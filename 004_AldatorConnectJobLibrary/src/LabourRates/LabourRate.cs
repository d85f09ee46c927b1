/*
 * Maps rows of the labourrates table in the system SQLite database to LabourRate objects and
 * writes them back. LoadFromDataRow builds an object from a row. LoadFromDatabase and
 * GetOtherLabourRate run a query and pass the first row through it. SaveToSystemDatabase chooses
 * UPDATE or INSERT by whether the ID is already stored. Equality, hashing and the == and !=
 * operators all go by ID alone, so two objects with the same ID but different fields compare
 * equal.
 */
using System;
using System.Data;
using System.Text;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.LabourRates
{
    public class LabourRate : IEquatable<LabourRate>
    {
        /// <summary>
        /// ID is the row key: it decides between insert and update on save and is the sole input to
        /// Equals and GetHashCode.
        /// </summary>
        public int ID { get; set; }
        public string AnalysisA { get; private set; }
        public string AnalysisB { get; private set; }
        public string AnalysisC { get; private set; }
        public string Description { get; protected set; }
        public EStandardType StandardType { get; private set; }
        public DateTime UpdatedDT { get; private set; }
        public string Mode  {get; private set; }

        /// <summary>
        /// Joins the parts with commas and leaves out Description and AnalysisA when they are empty
        /// strings. For example, Description "Day rate", StandardType Other and AnalysisA "X1" give
        /// "Day rate, Other, (X1)", and with both empty the result is just "Other".
        /// </summary>
        public string GetDescription()
        {
            StringBuilder sb = new StringBuilder();
            if (Description != "")
            {
                sb.Append(Description);
                sb.Append(", ");
            }
            sb.Append(StandardType.ToString());
            if (AnalysisA != "")
            {
                sb.Append(", (");
                sb.Append(AnalysisA);
                sb.Append(")");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Starts true; within this class only the placeholder built in GetOtherLabourRate sets it
        /// false, marking a rate that was not found in the table.
        /// </summary>
        private bool m_isValid = true;
        public bool IsValid
        {
            get
            {
                return m_isValid;
            }
            set
            {
                m_isValid = value;
            }
        }

        /// <summary>
        /// Reads each column by name through the DatabaseSQLite helpers, so the row must come from
        /// a query that selects these names. The standardtype text is parsed with
        /// EStandardType.Other passed as the fallback, and the callback raises alert 5006 with the
        /// raw value.
        /// </summary>
        public static LabourRate LoadFromDataRow(DataRow aDataRow)
        {
            LabourRate newLabourRate = new LabourRate
            {
                ID = DatabaseSQLite.LoadIntegerFromField(aDataRow, "id"),
                AnalysisA = DatabaseSQLite.LoadStringFromField(aDataRow, "analysisa"),
                AnalysisB = DatabaseSQLite.LoadStringFromField(aDataRow, "analysisb"),
                AnalysisC = DatabaseSQLite.LoadStringFromField(aDataRow, "analysisc"),
                Description = DatabaseSQLite.LoadStringFromField(aDataRow, "description"),
                Mode = DatabaseSQLite.LoadStringFromField(aDataRow, "mode"),
                StandardType = (EStandardType)(TConverting.EnumParse(DatabaseSQLite.LoadStringFromField(aDataRow, "standardtype"), EStandardType.Other, (ex, val) => 
                        AlertHandler.SendAlert(5006, "Unknown standardtype [" + val + "]"))),
                UpdatedDT = DatabaseSQLite.LoadDateTimeFromField(aDataRow, "updateddt")
            };

            return newLabourRate;
        }

        /// <summary>
        /// Takes the first row whose standardtype contains "other" and whose description contains
        /// "standard" but not "overtime" (SQLite LIKE ignores ASCII case), then reloads the full
        /// record by that ID. If nothing matches, an unsaved placeholder with ID -1 and IsValid
        /// false is returned. On an exception, alert 5549 is raised and lbr is returned as it
        /// stood.
        /// </summary>
        public static LabourRate GetOtherLabourRate()
        {
            LabourRate lbr = null;
            try
            {
                string query = "SELECT id from labourrates where standardtype like '%other%' and description like '%standard%' and description not like '%overtime%'";
                DataTable dataTable = DatabaseSQLite.ExecuteQuery(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, query, false, ELogLevel.elogDEBUG);
                if (dataTable.Rows.Count > 0)
                {
                    lbr = LabourRate.LoadFromDatabase(TConverting.ToInt(dataTable.Rows[0][0].ToString()));
                    // The LIKE filter accepts any standardtype containing "other", so the loaded
                    // type is overwritten with Other here.
                    lbr.StandardType = EStandardType.Other;
                }
                if (lbr == null)
                {
                    lbr = new LabourRate
                    {
                        ID = -1,
                        Description = "Other",
                        StandardType = EStandardType.Other,
                        IsValid = false
                    };
                }                
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5549, "A problem occurred getting the other labour rate", ex);
            }
            return lbr;
        }

        /// <summary>
        /// Returns null when no row has the id or when the query throws; the failure is reported as
        /// alert 5550 rather than rethrown.
        /// </summary>
        public static LabourRate LoadFromDatabase(int id)
        {
            LabourRate lbr = null;
            try
            {
                string query = "SELECT id,mode,analysisa,analysisb,analysisc,description,standardtype,updateddt FROM labourrates where id = " + DatabaseSQLite.Sanitize(id);
                DataTable labourTable = DatabaseSQLite.ExecuteQuery(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, query);
                if (labourTable.Rows.Count > 0)
                {
                    lbr = LoadFromDataRow(labourTable.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5550, "A problem occurred loading labour rate with id [" + id.ToString() + "] from the db", ex);
            }

            return lbr;
        }

        /// <summary>
        /// Because obj is typed as object, the == here compares references rather than calling the
        /// overloaded operator. The exact-type test means a subclass instance never equals a
        /// LabourRate. What remains goes to Equals(LabourRate), which compares ID.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (this == obj)
                return true;
            if(obj.GetType() != typeof(LabourRate))
                return false;

            return Equals((LabourRate)obj);
        }        

        /// <summary>
        /// A COUNT query decides between the UPDATE and INSERT built from the current property
        /// values. Errors are raised as critical alert 5001 and not rethrown, so the method gives
        /// callers no result to check.
        /// </summary>
        public void SaveToSystemDatabase()
        {
            try
            {
                if (IDExistsInDatabase(this.ID))
                {
                    string updateSQL = GetUpdateSQL();
                    DatabaseSQLite.ExecuteNonQuery(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, updateSQL);
                }
                else
                {
                    string insertSQL = GetInsertSQL();
                    DatabaseSQLite.ExecuteNonQuery(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, insertSQL);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5001, "Error saving labout rate", ex, ELogType.elogCRITICAL);
            }
        }

        private bool IDExistsInDatabase(int aLabourRateID)
        {
            string query = string.Format("SELECT COUNT(*) FROM labourrates WHERE id='{0}'", DatabaseSQLite.Sanitize(aLabourRateID));
            return DatabaseSQLite.ExecuteScalarInt(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, query) > 0;
        }

        private string GetUpdateSQL()
        {
            // The placeholders are not in order: {6} is the ID in the WHERE clause and {7} is
            // Mode, so the argument list must keep ID before Mode.
            return string.Format("UPDATE labourrates SET analysisa='{0}', analysisb='{1}', analysisc='{2}',mode = '{7}', description='{3}',standardtype='{4}',updateddt='{5}' WHERE id='{6}'",
                                    DatabaseSQLite.Sanitize(AnalysisA),
                                    DatabaseSQLite.Sanitize(AnalysisB),
                                    DatabaseSQLite.Sanitize(AnalysisC),                                    
                                    DatabaseSQLite.Sanitize(Description),
                                    DatabaseSQLite.Sanitize(StandardType.ToString()),
                                    DatabaseSQLite.Sanitize(this.UpdatedDT),
                                    DatabaseSQLite.Sanitize(this.ID),
                                    DatabaseSQLite.Sanitize(this.Mode));
        }

        private string GetInsertSQL()
        {
            // The ID is written explicitly, so the stored row takes the object's ID.
            return string.Format("INSERT INTO labourrates (id,analysisa, analysisb, analysisc, description,standardtype,updateddt,mode) VALUES('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}')",
                                    DatabaseSQLite.Sanitize(this.ID),
                                    DatabaseSQLite.Sanitize(this.AnalysisA),
                                    DatabaseSQLite.Sanitize(this.AnalysisB),
                                    DatabaseSQLite.Sanitize(this.AnalysisC),                                    
                                    DatabaseSQLite.Sanitize(this.Description),
                                    DatabaseSQLite.Sanitize(this.StandardType.ToString()),
                                    DatabaseSQLite.Sanitize(this.UpdatedDT),
                                    DatabaseSQLite.Sanitize(this.Mode));
        }

        #region overrides and implementation Equals

        public override string ToString()
        {
            return Description;
        }

        public bool Equals(LabourRate other)
        {
            if ((object)other == null)
                return false;
            if ((object)this == (object)other)
                return true;

            return other.ID == this.ID;
        }

        /// <summary>
        /// Consistent with Equals, which compares only ID, so equal objects share a hash code.
        /// </summary>
        public override int GetHashCode()
        {            
            return ID;
        }

        /// <summary>
        /// Object.Equals handles null on either side and otherwise calls the virtual Equals(object)
        /// override, so == follows the ID rule and two nulls compare equal.
        /// </summary>
        public static bool operator ==(LabourRate left, LabourRate right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(LabourRate left, LabourRate right)
        {
            return !Object.Equals(left, right);
        }
        #endregion

    }
}
