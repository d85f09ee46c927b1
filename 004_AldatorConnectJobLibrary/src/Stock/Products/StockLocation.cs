/*
 * Keeps stock locations in the stocklocations table of the system database. A StockLocation is
 * filled either from a server XML row (LoadFromXML) or from a local DataRow (LoadFromDataRow), and
 * is written back by SaveToDB. StockLocationList reads every row, or one row by id, through the
 * same DataRow loader. All three columns are handled as plain strings, and every query uses the
 * system database connection string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.Stock.Products
{
    /// <summary>
    /// A place stock is held: the user's van ("van") or a depot ("stores"). A row of the
    /// stocklocations table (id, description, locationtype).
    /// </summary>
    public class StockLocation
    {
        /// <summary>
        /// A location that is never loaded holds empty strings here rather than null.
        /// </summary>
        private string m_ID = "";
        private string m_LocationType = "";
        private string m_Description = "";

        public string ID { get { return m_ID; } set { m_ID = value; } }
        public string LocationType { get { return m_LocationType; } set { m_LocationType = value; } }
        public string Description { get { return m_Description; } set { m_Description = value; } }

        /// <summary>
        /// Reads a result row with id, locationtype and description children.
        /// </summary>
        public void LoadFromXML(XmlNode aRowNode)
        {
            // Each read passes "" as its default, so a row that lacks a child element leaves that
            // property blank instead of failing.
            ID = XMLFuncs.ReadSingleNodeValue(aRowNode, "id", "");
            LocationType = XMLFuncs.ReadSingleNodeValue(aRowNode, "locationtype", "");
            Description = XMLFuncs.ReadSingleNodeValue(aRowNode, "description", "");
        }

        public void LoadFromDataRow(DataRow aRow)
        {
            // These are the same three columns the XML loader reads, again with "" as the default,
            // so both sources give locations of the same shape.
            ID = DatabaseSQLite.GetFieldValue(aRow, "id", "");
            LocationType = DatabaseSQLite.GetFieldValue(aRow, "locationtype", "");
            Description = DatabaseSQLite.GetFieldValue(aRow, "description", "");
        }

        /// <summary>
        /// Stores the location, replacing any row with the same id.
        /// </summary>
        public void SaveToDB()
        {
            // One dictionary serves both statements: the DELETE uses only @id, and the two other
            // values are added before the INSERT. The delete runs first, so saving an id that is
            // already stored leaves one row for it, not two.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@id", ID);
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                "DELETE FROM stocklocations WHERE id = @id", parameters);
            parameters.Add("@description", Description);
            parameters.Add("@locationtype", LocationType);
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                "INSERT INTO stocklocations (id, description, locationtype) VALUES (@id, @description, @locationtype)", parameters);
        }
    }

    public class StockLocationList : List<StockLocation>
    {
        public static StockLocationList LoadFromDB()
        {
            StockLocationList locations = new StockLocationList();
            DataTable table = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                "SELECT id, description, locationtype FROM stocklocations");
            // An empty table gives an empty list, never null.
            foreach (DataRow row in table.Rows)
            {
                StockLocation location = new StockLocation();
                location.LoadFromDataRow(row);
                locations.Add(location);
            }
            return locations;
        }

        /// <summary>
        /// The location with that id, or null.
        /// </summary>
        public static StockLocation LoadLocationFromDB(string aID)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@id", aID);
            DataTable table = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                "SELECT id, description, locationtype FROM stocklocations WHERE id = @id", parameters);
            // When no row matches, this returns null and callers must check for it. If several
            // rows share the id, only the first is read.
            if (table.Rows.Count == 0)
                return null;
            StockLocation location = new StockLocation();
            location.LoadFromDataRow(table.Rows[0]);
            return location;
        }
    }
}
