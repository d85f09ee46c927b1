/*
 * Represents one availability entry: id, from and to times, numeric type, deleted flag, weekday
 * and last-updated time. An instance is filled either from a server XML element (LoadXML) or from
 * a local SQLite row (OpenFields). SaveToDatabase writes it back to the local availability table,
 * choosing UPDATE or INSERT by checking whether the id is already stored. Static helpers look up a
 * stored entry's type and type name by id through the availability and availabilitytypes tables.
 * Lookup errors raise an alert and return an empty string instead of throwing.
 */
using System;
using System.Data;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using TSetupBase = Aldator.Connect.Common.TSetupBase;
using DatabaseSQLite = Aldator.Connect.Common.DatabaseSQLite;

using Aldator.Connect.JobLibrary;

namespace Aldator.Connect.JobLibrary
{
	public class Availability
	{
		/// <summary>
		/// Can only be set by LoadXML or OpenFields; it is written to the updateddt column on save,
		/// so an instance built by hand saves DateTime.MinValue.
		/// </summary>
		private DateTime m_UpdatedDT;

		public DateTime UpdatedDT {
			get {
				return m_UpdatedDT;
			}
		}

		public Availability ()
		{
		}
		protected int m_availabilityID;
		protected DateTime m_fromDT;
		protected DateTime m_toDT;
		protected int m_availabilityType;
		protected bool m_deleted;
		protected int m_weekday;

		/// <summary>
		/// Returns the type column of the matching row as text. It returns "" when no row matches
		/// or when the query fails, in which case alert 5558 is raised with a message box.
		/// </summary>
		public static string GetAvailabilityType(int availabilityId)
        {
			string availabilityTypeName = "";

			try
			{
				string sql = "Select type from availability where id = " + DatabaseSQLite.Sanitize(availabilityId);
				DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

				if (dt.Rows.Count > 0)
				{
					availabilityTypeName = dt.Rows[0][0].ToString();
				}
			}
			catch (Exception E)
			{
                AlertHandler.SendAlert(5558, "A problem occurred getting the availability type for availability id [" + availabilityId + "]",
                    E, erroracknowledgementbehaviours.SHOW_MESSAGEBOX);
			}
			return availabilityTypeName;
		}

        /// <summary>
        /// Takes two steps: first the entry's type number through GetAvailabilityType, then the
        /// typename whose id equals that number. Any failure raises alert 5559 and leaves the
        /// result "".
        /// </summary>
        public static string GetAvailabilityName(int availabilityId)
        {
            string availabilityName = "";

            try
            {
                var availability = GetAvailabilityType(availabilityId);
                // "" means no entry was found or the first lookup failed, so the second query is
                // skipped.
                if (availability != "")
                {
                    string sql = "Select typename from availabilitytypes where id = '" +
                        DatabaseSQLite.Sanitize(availability) + "'";
                    DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

                    if (dt.Rows.Count > 0)
                    {
                        availabilityName = dt.Rows[0][0].ToString();
                    }
                }
            }
            catch (Exception E)
            {
                AlertHandler.SendAlert(5559, "A problem occurred getting the availability name for availability id [" + availabilityId + "]",
                    E, erroracknowledgementbehaviours.SHOW_MESSAGEBOX);
            }
            return availabilityName;
        }

        #region Fields
        public int AvailabilityID
        {
            get
            {
                return m_availabilityID;
            }
            set
            {
                m_availabilityID = value;
            }
        }

        public DateTime FromDT
        {
            get
            {
                return m_fromDT;
            }
            set
            {
                m_fromDT = value;
            }
        }

        public DateTime ToDT
        {
            get
            {
                return m_toDT;
            }
            set
            {
                m_toDT = value;
            }
        }

        public int AvailabilityType
        {
            get
            {
                return m_availabilityType;
            }
            set
            {
                m_availabilityType = value;
            }
        }

        public bool Deleted
        {
            get
            {
                return m_deleted;
            }
            set
            {
                m_deleted = value;
            }
        }

        public int Weekday
        {
            get
            {
                return m_weekday;
            }
            set
            {
                m_weekday = value;
            }
        }

        public bool IsRecurring
        {
            get
            {
                // True only when the date part of FromDT is 1 January 2000, whatever the time of
                // day; ToDT and Weekday are not consulted.
                return FromDT.Date == new DateTime(2000, 1, 1);
            }
        }

        #endregion

        public override string ToString()
        {
            // Shows only the type number and the start time, e.g. "Availability = 3, From =
            // 05/Mar/2024 09:30".
            return "Availability = " + m_availabilityType.ToString()
            + ", From = " + m_fromDT.ToString("dd/MMM/yyyy HH:mm");
        }
        /// <summary>
        /// Unlike the static GetAvailabilityName, uses this instance's AvailabilityType number
        /// directly, with no lookup by id. It returns "" if no type row exists or if the query
        /// fails, which raises alert 5542.
        /// </summary>
        public string GetTypeName()
        {
            string availabilityTypeName = "";

            try
            {
                string sql = "SELECT typename from availabilitytypes where id = " + DatabaseSQLite.Sanitize(AvailabilityType);
                DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

                if (dt.Rows.Count > 0)
                {
                    availabilityTypeName = dt.Rows[0][0].ToString();
                }
            }
            catch (Exception E)
            {
                AlertHandler.SendAlert(5542, "A problem occurred getting the availabilitytype for id [" + AvailabilityID.ToString() + "]", E,
                    erroracknowledgementbehaviours.SHOW_MESSAGEBOX);
            }
            return availabilityTypeName;

        }

        /// <summary>
        /// Reads updateddt from an attribute and the other fields from child elements matched by
        /// exact name. Unknown element names are ignored, and a missing element leaves its field
        /// unchanged. The foreach casts every child to XmlElement, so the element is expected to
        /// have element children only.
        /// </summary>
        public void LoadXML(XmlElement eAvailability)
        {
            XmlNode x = eAvailability.Attributes.GetNamedItem("updateddt");
            // A missing updateddt attribute resets the value to DateTime.MinValue rather than
            // keeping the earlier one.
            m_UpdatedDT = x != null ? m_UpdatedDT = TConverting.ToDateTime(x.InnerText) : DateTime.MinValue;
            XmlNodeList nodeList = eAvailability.ChildNodes;
            foreach (XmlElement node in nodeList)
            {
                switch (node.Name)
                {
                    case "id":
                        m_availabilityID = TConverting.ToInt(node.InnerText);
                        break;
                    case "fromdt":
                        m_fromDT = TConverting.ToDateTime(node.InnerText);
                        break;
                    case "todt":
                        m_toDT = TConverting.ToDateTime(node.InnerText);
                        break;
                    case "type":
                        m_availabilityType = TConverting.ToInt(node.InnerText);
                        break;
                    case "deleted":
                        m_deleted = TConverting.ToBoolean(node.InnerText);
                        break;
                    case "weekday":
                        m_weekday = TConverting.ToInt(node.InnerText);
                        break;
                }
            }
        }

        /// <summary>
        /// The existence check and the write are separate statements. Any exception is reported
        /// only by e-mail alert 4585 and is not rethrown, so the caller cannot tell that the save
        /// failed.
        /// </summary>
        public void SaveToDatabase()
        {
            try
            {
                string sqlCommand = "";
                if (ExistsInDatabase())
                {
                    sqlCommand = GetUpdateSQL();
                }
                else
                {
                    sqlCommand = GetInsertSQL();
                }
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sqlCommand, true, ELogLevel.DETAIL);

            }
            catch (Exception pEx)
            {
                AlertHandler.SendAlert(4585, "Error saving availability", pEx, erroracknowledgementbehaviours.REPORT_EMAIL_ONLY);
            }
        }
        /// <summary>
        /// Any count above zero sends the save down the UPDATE path.
        /// </summary>
        private bool ExistsInDatabase()
        {
            string Sql = string.Format("SELECT COUNT(*) FROM availability WHERE id='{0}'",
            AvailabilityID);

            return DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, Sql) > 0;
        }
        /// <summary>
        /// Dates are written as yyyy-MM-dd HH:mm:ss text and the flag as "Y" or "N", e.g. fromdt
        /// '2024-03-05 09:30:00', deleted 'N'.
        /// </summary>
        private string GetInsertSQL()
        {
            string Sql = string.Format("insert into availability (id, fromdt, todt, type, deleted, weekday, updateddt) values " +
            "({0}, '{1}', '{2}', {3}, '{4}', {5}, '{6}');", AvailabilityID, FromDT.ToString("yyyy-MM-dd HH:mm:ss"),
            ToDT.ToString("yyyy-MM-dd HH:mm:ss"), AvailabilityType, Deleted ? "Y" : "N", DatabaseSQLite.Sanitize(Weekday.ToString()),
            UpdatedDT.ToString("yyyy-MM-dd HH:mm:ss"));

            return Sql;
        }

        /// <summary>
        /// Here the DateTime values pass through DatabaseSQLite.Sanitize, not the explicit format
        /// GetInsertSQL uses, so their stored text depends on that helper. The id is the only key,
        /// and all columns except id are overwritten.
        /// </summary>
        private string GetUpdateSQL()
        {
            string Sql = string.Format("UPDATE availability SET fromdt='{1}', todt='{2}', type='{3}', " +
            "deleted='{4}', weekday='{5}', updateddt='{6}' WHERE id='{0}'",
            DatabaseSQLite.Sanitize(AvailabilityID), DatabaseSQLite.Sanitize(FromDT), DatabaseSQLite.Sanitize(ToDT),
            DatabaseSQLite.Sanitize(AvailabilityType), Deleted ? "Y" : "N", DatabaseSQLite.Sanitize(Weekday),
            DatabaseSQLite.Sanitize(UpdatedDT));

            return Sql;
        }

        /// <summary>
        /// Each column is read only when it is not DBNull; a null column leaves the field with its
        /// previous value. The direct casts require the row to hold Int32 for id, type and weekday
        /// and DateTime for fromdt and todt, or they throw InvalidCastException.
        /// </summary>
        public void OpenFields(DataRow dRow)
        {
            if (!(dRow["id"] is System.DBNull))
                m_availabilityID = (System.Int32)dRow["id"];
            if (!(dRow["fromdt"] is System.DBNull))
                m_fromDT = (System.DateTime)dRow["fromdt"];
            if (!(dRow["todt"] is System.DBNull))
                m_toDT = (System.DateTime)dRow["todt"];
            if (!(dRow["type"] is System.DBNull))
                m_availabilityType = (System.Int32)dRow["type"];
            // The column holds the "Y"/"N" text written by the save SQL and is turned back into a
            // bool by TConverting.ToBoolean.
            if (!(dRow["deleted"] is System.DBNull))
                m_deleted = TConverting.ToBoolean((string)dRow["deleted"]);
            if (!(dRow["weekday"] is System.DBNull))
                m_weekday = (System.Int32)dRow["weekday"];
            if (!(dRow["updateddt"] is System.DBNull))
                m_UpdatedDT = TConverting.ToDateTime((string)dRow["updateddt"].ToString());
        }

    }

}
