/*
 * Reads and writes named string values in the local context table. LoadContextValue and
 * SaveContextValue lower-case the name before using it. Booleans are stored as "y" or "n". Saving
 * the registration or mileage entries also copies the value to connect.last_vehicle or
 * connect.last_mileage. The customer context is kept as serialised XML under the name "customer"
 * and rebuilt into a CustomerProperty when loaded.
 */
using System;
using Aldator.Common;
using Aldator.Connect.Common;
using System.Xml;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.Connect.JobLibrary
{

    public class ConnectContext
    {
        /// <summary>
        /// Returns aDefault and writes a database log line when the query returns null or DBNull;
        /// otherwise it returns the stored text as it is.
        /// </summary>
        public static string LoadContextValue(string aName, string aDefault)
        {
            aName = aName.ToLower();

            object value = DatabaseSQLite.ExecuteScalarString(TSetupBase.Database.SystemDatabase.ConnectionString,
                string.Format("select value from context where name = '{0}'", DatabaseSQLite.Sanitize(aName)));

            if (value != null && value != DBNull.Value)
            {
                return value.ToString();
            }
            else
            {
                Log.WriteLog("Context [" + aName + "] not found, default [" + aDefault + "] value used", ELogType.DATABASE);

                return aDefault;
            }
        }

        public static string LoadContextValue(string aName)
        {
            return LoadContextValue(aName, "");
        }

        public static StringList LoadContextList(string aNamespace)
        {
            {
                // The name is not lower-cased here. LIKE with the trailing % matches every name
                // starting with aNamespace, and any "_" in aNamespace acts as a one-character
                // wildcard.
                string query = "SELECT value FROM context WHERE name LIKE '" + DatabaseSQLite.Sanitize(aNamespace) + "%'";

                var list = new StringList();

                var dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query, true, ELogLevel.DETAIL);

                // No matches give an empty list, not null; the order of values is whatever the
                // query returns.
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow row in dt.Rows)
                    {
                        list.Add(row["value"].ToString());
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// The default is turned into "y" or "n" before the lookup. The result is true only when
        /// the stored text equals "y" ignoring case, so "yes" or "true" read as false.
        /// </summary>
        public static bool LoadContextValue(string aContextName, bool aDefaultValue)
        {
            string defaultBool;
            if (aDefaultValue)
                defaultBool = "y";
            else
                defaultBool = "n";

            return LoadContextValue(aContextName, defaultBool).ToLower() == "y" ? true : false;
        }

        public static void SaveContextValue(string aName, string aValue)
        {
            SaveContextValue(aName, aValue, true, ELogLevel.ALL);
        }

        /// <summary>
        /// Counts rows with the lower-cased name, then inserts when there are none and updates
        /// otherwise. After that it mirrors certain names into a second entry.
        /// </summary>
        public static void SaveContextValue(string aName, string aValue, bool aSave2Log, ELogLevel aLogLevel)
        {
            aName = aName.ToLower();

            string sql = string.Format("select count(*) from context where name = '{0}'", DatabaseSQLite.Sanitize(aName));
            int count = DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, sql, false, ELogLevel.DETAIL);

            if (count == 0)
            {
                // The name passed on here is already lower-cased, so later loads find it.
                AddContextValue(aName, aValue);
            }
            else
            {
                sql = "update context set value = '{0}' where name = '{1}'";
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                    string.Format(sql,
                        DatabaseSQLite.Sanitize(aValue), DatabaseSQLite.Sanitize(aName)), aSave2Log, aLogLevel);
            }

            if (aName.ToLower() == "registration")
            {
                // The mirrored name is neither "registration" nor "mileage", so this recursion
                // stops after one level.
                SaveContextValue("connect.last_vehicle", aValue, aSave2Log, aLogLevel);
            }
            else if (aName.ToLower() == "mileage")
            {
                int num;
                // Only a value that parses as a whole number of zero or more is mirrored, e.g.
                // "12500" is copied but "-5" or "12.5" is not; the mileage entry itself is saved
                // in every case.
                if (int.TryParse(aValue, out num) && num >= 0)
                    SaveContextValue("connect.last_mileage", aValue, aSave2Log, aLogLevel);
            }
        }

        /// <summary>
        /// Inserts without checking for an existing row and without lower-casing the name, unlike
        /// SaveContextValue, so names passed here directly keep their case.
        /// </summary>
        public static void AddContextValue(string aName, string aValue)
        {
            string sql = string.Format("insert into context (name, value) values ('{0}', '{1}')", DatabaseSQLite.Sanitize(aName), DatabaseSQLite.Sanitize(aValue));

            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql, true, ELogLevel.DETAIL);
        }

        /// <summary>
        /// An empty or whitespace-only stored value returns a CustomerProperty with its default
        /// contents.
        /// </summary>
        public static CustomerProperty LoadCustomerContext()
        {
            CustomerProperty cp = new CustomerProperty();

            string aCutomerContext = LoadContextValue("customer");
            aCutomerContext = aCutomerContext.Trim();
            if (aCutomerContext != "")
            {
                XmlDocument doc = new XmlDocument();
                XmlElement e = doc.CreateElement("data");
                // The stored XML is wrapped in a data element so its first child can be handed to
                // CustomerProperty.LoadXML; the stored text must therefore begin with an element
                // for the cast to succeed.
                e.InnerXml = aCutomerContext;
                cp.LoadXML(((XmlElement) e.FirstChild));
            }

            return cp;
        }

        public static void SaveCustomerContext(CustomerProperty aCustomerProperty)
        {
            // SaveXML is given a fresh XmlDocument, and only the OuterXml text is kept;
            // LoadCustomerContext reads that text back.
            string customerInfo = aCustomerProperty.SaveXML(new XmlDocument()).OuterXml;
            SaveContextValue("customer", customerInfo, true, ELogLevel.INFO);
        }
    }

}
