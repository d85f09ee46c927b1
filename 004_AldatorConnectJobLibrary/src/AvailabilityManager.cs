using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using System.Xml;
using System.Data;

namespace Aldator.Connect.JobLibrary
{
    /// <summary>
    /// Manages the uploading and retrieval of the user's availability to the application
    /// </summary>
    public class AvailabilityManager
    {
        private static object m_threadLock = new object();

        /* the availability list is held in app storage but access
         * is wrapped up with getters and setters for easier use */
        public static List<Availability> Availability
        {
            get
            {
                // Same pattern as the diary note cache: anything that is not a list of
                // availabilities is replaced with a new cached empty list.
                object objStoredValue = AppStorage.GetAppStorageInstance().Availability.Availability;

                if (objStoredValue == null || objStoredValue as List<Availability> == null)
                {
                    // If not, then create a new list of notes
                    List<Availability> stuff2Return = new List<Availability>();

                    // Stash this in the cache so the next time the cache gets read, the object will be found in the cache and returned
                    AppStorage.GetAppStorageInstance().Availability.Availability = stuff2Return;

                    return stuff2Return;
                }
                else
                {
                    // Otherwise return the object found in the cache
                    return (List<Availability>)objStoredValue;
                }
            }

            set
            {
                AppStorage.GetAppStorageInstance().Availability.Availability = value;
            }
        }


        /// <summary>
        /// This returns a copy of the availability, instead of a reference.
        /// This will give a thread safe possibility for the calling thread to be able to use the list and loop over it
        /// without being affected by an update of the availability list outside of the calling thread
        /// </summary>
        /// <returns>A NEW list containing COPIES of all the items in the availability list</returns>
        public static List<Availability> CloneAvailability()
        {
            //ensures that the m_threadLock is never null
            if (m_threadLock == null)
            {
                m_threadLock = new object();
            }

            List<Availability> returnedAvailability;
            lock (m_threadLock)
            {
                // Only the list is new; the items are the same objects the master list holds.
                returnedAvailability = new List<Availability>(Availability);
            }

            return returnedAvailability;
        }

        public static void UpdateAvailability(ConnectMessage cmResponse)
        {
            //ensures that the m_threadLock is never null
            if (m_threadLock == null)
            {
                m_threadLock = new object();
            }

            lock (m_threadLock)
            {
                try
                {
                    var maxDT = default(DateTime);
                    XmlElement xmlAvailability = cmResponse.CData.XMLData;
                    if (xmlAvailability == null) { return; }
                    
                    // Both lists are emptied before parsing, so a section missing from the message
                    // leaves that list empty when saved.
                    Availability = new List<Availability>();
                    AvailabilityType = new List<AvailabilityType>();
                    foreach (XmlElement node in xmlAvailability.FirstChild.ChildNodes)
                    {
                        switch (node.Name)
                        {
                            case "items":
                                foreach (XmlElement e in node.ChildNodes)
                                {
                                    var availability = new Availability();
                                    availability.LoadXML(e);
                                    // maxDT is gathered here but used nowhere else in this method.
                                    if(availability.UpdatedDT > maxDT)
                                    {
                                        maxDT = availability.UpdatedDT;
                                    }
                                    Availability.Add(availability);
                                }
                                break;
                            case "types":
                                foreach (XmlElement e in node.ChildNodes)
                                {
                                    var availabilityType = new AvailabilityType();
                                    availabilityType.LoadXML(e);
                                    AvailabilityType.Add(availabilityType);
                                }
                                break;
                        }
                    }

                    //Make sure the tables are not empty
                    var sql = string.Format("select count(*) from availability");

                    // An empty table gets the full clear-and-insert path; otherwise items are
                    // saved one by one by id.
                    if (DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, sql, true) > 0)
                    {
                        // This path also saves every type, so the types are saved a second time by
                        // the type step below.
                        SaveAvailabilityToDatabase();
                    }
                    else
                    {
                        InsertAvailabilityIntoDatabase();
                    }

                    sql = string.Format("select count(*) from availabilitytypes");

                    if (DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, sql, true) > 0)
                    {
                        SaveAvailabilityTypeToDatabase();
                    }
                    else
                    {
                        InsertAvailabilityTypeIntoDatabase();
                    }

                    // Reloading from the database replaces the parsed lists with what is actually
                    // stored.
                    OpenAvailabilityNoThreadLock();

                    DoRefreshAvailabilityDisplay();
                }
                catch (System.Exception err)
                {
                    AlertHandler.SendAlert(5787, "A problem occurred updating the availability", err, 2);
                }
            }
        }

        /// <summary>
        /// Get all the availability entries and the types of availability from the database
        /// </summary>
        public static void OpenAvailability()
        {
            //ensures that the m_threadLock is never null
            if (m_threadLock == null)
            {
                m_threadLock = new object();
            }

            lock (m_threadLock)
            {
                OpenAvailabilityNoThreadLock();
            }
        }

        /// <summary>
        /// Return the availability from the master list
        /// </summary>
        public static Availability GetAvailability(int id)
        {
            //ensures that the m_threadLock is never null
            if (m_threadLock == null)
            {
                m_threadLock = new object();
            }

            lock (m_threadLock)
            {
                // SingleOrDefault throws if two entries share the id, and returns null if none
                // matches.
                return Availability.SingleOrDefault(a => a.AvailabilityID == id);
            }
        }

        /// <summary>
        /// Return all the user's availability associated with the given day
        /// </summary>
        public static List<Availability> GetAvailabilityForGivenDay(DateTime day)
        {
            List<Availability> availabilities = new List<Availability>();

            //ensures that the m_threadLock is never null
            if (m_threadLock == null)
            {
                m_threadLock = new object();
            }

            lock (m_threadLock)
            {
                foreach (var availability in Availability)
                {
                    // Entries whose date range covers the day are included by date only, whatever
                    // their times.
                    if(!availability.Deleted && day.Date >= availability.FromDT.Date)
                    {
                        if(day.Date <= availability.ToDT.Date)
                        {
                            availabilities.Add(availability);
                        }
                    }
                }
                // Recurring copies for this weekday are appended and the whole list is then sorted
                // by start time.
                CheckForRecurringAvailabilities(day, availabilities);
            }

            return availabilities;
        }

        /// <summary>
        /// Get all the user's availabilities that are marked as recurring
        /// </summary>
        private static List<Availability> GetAllRecurringAvailabilities()
        {
            // Deleted entries are excluded here, as they are in the date-range match above.
            return Availability.Where(a => !a.Deleted && a.IsRecurring == true).ToList();
        }

        /// <summary>
        /// clear the database tables from the old availability and re-insert
        /// </summary>
        private static void InsertAvailabilityIntoDatabase()
        {
            // ClearDatabase removes availability rows only; the types table is cleared separately.
            ClearDatabase();
            foreach (Availability availability in Availability)
            {
                availability.SaveToDatabase();
            }
        }

        /// <summary>
        /// Save the availability to the local database
        /// </summary>
        private static void SaveAvailabilityToDatabase()
        {
            foreach (Availability availability in Availability)
            {
                availability.SaveToDatabase();
            }
            foreach (AvailabilityType availabilityType in AvailabilityType)
            {
                availabilityType.SaveToDatabase();
            }
        }

        /// <summary>
        /// Get all the availability entries and the types of availability from the database
        /// THIS FUNCTION DOES NOT IMPLOCK THE THREAD!!! 
        /// CALL THIS FUNCTION WITHIN A LOCK STATEMENT
        /// </summary>
        private static void OpenAvailabilityNoThreadLock()
        {
            // The lists are replaced before the queries, so a failed query leaves them empty.
            Availability = new List<Availability>();
            AvailabilityType = new List<AvailabilityType>();

            string sql = "select * from availability";
            var dataTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql, true);

            foreach (DataRow dataRow in dataTable.Rows)
            {
                var availability = new Availability();
                Availability.Add(availability);
                availability.OpenFields(dataRow);
            }

            sql = "select * from availabilitytypes";
            dataTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql, true);

            foreach (DataRow dataRow in dataTable.Rows)
            {
                var availabilityType = new AvailabilityType();
                AvailabilityType.Add(availabilityType);
                availabilityType.OpenFields(dataRow);
            }
        }

        public static List<AvailabilityType> AvailabilityType
        {
            get
            {
                // See if there's anything the cache
                object objStoredValue = AppStorage.GetAppStorageInstance().Availability.AvailabilityType;

                if (objStoredValue == null || objStoredValue as List<AvailabilityType> == null)
                {
                    // If not, then create a new list of notes
                    List<AvailabilityType> stuff2Return = new List<AvailabilityType>();

                    // Stash this in the cache so the next time the cache gets read, the object will be found in the cache and returned
                    AppStorage.GetAppStorageInstance().Availability.AvailabilityType = stuff2Return;

                    return stuff2Return;
                }
                else
                {
                    // Otherwise return the object found in the cache
                    return (List<AvailabilityType>)objStoredValue;
                }
            }

            set
            {
                AppStorage.GetAppStorageInstance().Availability.AvailabilityType = value;
            }
        }

        private static void CheckForRecurringAvailabilities(DateTime day, List<Availability> availabilities)
        {
            var dayOfWeek = GetDayOfWeekInt(day.DayOfWeek);
            var recurringAvailabilities = GetAllRecurringAvailabilities();
            // Weekday uses 1 for Monday through 7 for Sunday, as produced by GetDayOfWeekInt.
            foreach(Availability potentialRecurringAvailability in recurringAvailabilities.Where(a => a.Weekday == dayOfWeek).ToList())
            {
                // Builds a copy for the requested day using the template's hour and minute;
                // seconds are dropped, so a 09:15:40 start becomes 09:15:00 on that date.
                var availability = new Availability()
                {
                    FromDT = day.Date.AddHours(potentialRecurringAvailability.FromDT.Hour).AddMinutes(potentialRecurringAvailability.FromDT.Minute),
                    ToDT = day.Date.AddHours(potentialRecurringAvailability.ToDT.Hour).AddMinutes(potentialRecurringAvailability.ToDT.Minute),
                    Deleted = false,
                    Weekday = dayOfWeek,
                    AvailabilityType = potentialRecurringAvailability.AvailabilityType
                };

                availabilities.Add(availability);
            }
            // Sorting goes into a new list that is copied back, because the caller keeps the same
            // list reference.
            var ordered = availabilities.OrderBy(o => o.FromDT).ToList();
            availabilities.Clear();
            availabilities.AddRange(ordered);
        }

        static int GetDayOfWeekInt(DayOfWeek dayOfWeek)
        {
            // Any value outside Monday to Sunday stays -1, which no weekday filter matches.
            int output = -1;
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday:
                    output = 1;
                    break;
                case DayOfWeek.Tuesday:
                    output = 2;
                    break;
                case DayOfWeek.Wednesday:
                    output = 3;
                    break;
                case DayOfWeek.Thursday:
                    output = 4;
                    break;
                case DayOfWeek.Friday:
                    output = 5;
                    break;
                case DayOfWeek.Saturday:
                    output = 6;
                    break;
                case DayOfWeek.Sunday:
                    output = 7;
                    break;
            }
            return output;
        }

        /// <summary>
        /// Return all the availability between the startDate and endDate
        /// </summary>
        public static List<Availability> GetAvailabilityForDays(DateTime startDay, DateTime endDay)
        {
            List<Availability> availabilities = new List<Availability>();
            // Both ends are inclusive; if startDay has a time part, an endDay at midnight of the
            // last day excludes that day.
            for (DateTime dt = startDay; dt <= endDay; dt = dt.AddDays(1))
            {
                availabilities.AddRange(GetAvailabilityForGivenDay(dt));
            }
            // Distinct compares by reference, so a dated entry spanning several days is kept once,
            // but recurring copies are new objects each day and are all kept.
            availabilities = availabilities.Distinct().ToList(); //remove dups

            return availabilities;
        }

        //It is not in this class to get a switch dynamic between the action "refresh all appointment" and
        //"refresh day view under the RefreshAppDisplay"
        public static event EventHandler RefreshAvailabilityDisplay;

        public static void DoRefreshAvailabilityDisplay()
        {
            if (RefreshAvailabilityDisplay != null)
                RefreshAvailabilityDisplay(null, new EventArgs());
        }


        public static void ClearDatabase()
        {
            string strSQL = string.Format("delete from availability");
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, strSQL, true);
        }

        public static void InsertAvailabilityTypeIntoDatabase()
        {
            string strSQL = string.Format("delete from availabilitytypes");
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, strSQL, true);

            foreach (AvailabilityType availabilityType in AvailabilityType)
            {
                availabilityType.InsertIntoDatabase();
            }
        }

        public static void SaveAvailabilityTypeToDatabase()
        {
            foreach (AvailabilityType availabilityType in AvailabilityType)
            {
                availabilityType.SaveToDatabase();
            }
        }

        /// <summary>
        /// For a given int id of the availability type return the description
        /// </summary>
        public static string GetAvailabilityDescription(int type)
        {
            foreach (var availabilityType in AvailabilityType)
            {
                // The first type with a matching id wins; an unknown id gives an empty
                // description.
                if (availabilityType.TypeID == type)
                {
                    return availabilityType.TypeName;
                }
            }
            return "";
        }

        /// <summary>
        /// for a given int in the availability type return the assigned android colour
        /// </summary>
        public static Color GetAvailabilityColour(int type)
        {
            foreach (var availabilityType in AvailabilityType)
            {
                if (availabilityType.TypeID == type)
                {
                    return availabilityType.TypeColour;
                }
            }
            // An unknown type id is drawn in white.
            return Color.White;
        }
    }
}
