/*
 * Buffers GPS readings in the gps_readings table of the system SQLite database and hands them out
 * in batches for sending. AddGPSReading inserts a reading under GPSReadingsLock unless a row with
 * the same second already exists. SaveReadingsToXML reads up to 100 rows into a "gps" element and
 * remembers their timestamps in ReadingDuringSending; ClearReadings later deletes exactly those
 * timestamps, so readings added in between are kept. LockReadingContainer and
 * UnLockReadingContainer let a caller hold GPSReadingsLock around a save so that no insert runs
 * meanwhile. The most recent reading is also kept in memory under its own lock.
 */
using System.Collections.Generic;
using Aldator.Common;
using Aldator.Common.DataStorage;
using System.Data;
using System;
using System.Xml;
using System.Globalization;
using System.Threading;
using System.Diagnostics;
using System.Linq;

namespace Aldator.Connect.Common.GPS.Internal
{
    /// <summary>
    /// The GPS readings are stored in the local database before being sent to the server.
    /// </summary>
    public class TGPSReadingsStorage
    {
        /// <summary>
        /// Holds no state; it only builds and runs the SQL for one insert.
        /// </summary>
        private class TGPSReadingsContainer
        {

            /// <summary>
            /// Duplicates are found by the timestamp string alone, at one-second resolution: fixes
            /// at 10:00:05.2 and 10:00:05.9 give the same key, and the second is reported as a
            /// duplicate without being inserted. The count and the insert are separate statements,
            /// so AddGPSReading holds GPSReadingsLock to keep them together.
            /// </summary>
            public void AddNewReading(TGPSReading aNewReading,out bool wasDuplicateReading)
            {
                wasDuplicateReading = false;

                string checkForDuplicatesSQL = "SELECT COUNT(*) FROM gps_readings WHERE dtrecorded = '" + DateTimeToSQLString(aNewReading.ReadDT) + "'";

                if (DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, checkForDuplicatesSQL) == 0)
                {
                    string insertSQL = "INSERT INTO gps_readings" +
                                " (dtrecorded, longitude, latitude)" +
                                " VALUES ('" + DateTimeToSQLString(aNewReading.ReadDT) + "','" + LocationToSQLString(aNewReading.Longitude) + "','" + LocationToSQLString(aNewReading.Latitude) + "')";

                    // An insert failure is only logged; wasDuplicateReading stays false, so the
                    // caller cannot tell that the reading was not saved.
                    try
                    {
                        DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, insertSQL, true, ELogLevel.Level_3);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("Error saving gps reading (" + ex.ToString() + ")", ELogType.Error);
                    }
                }
                else
                {
                    wasDuplicateReading = true;

                    Log.WriteLog("Not saving gps reading - a reading at the same time already exists", ELogType.Debug);

                    // Only beta builds raise an alert for a duplicate; other builds just log it.
                    if (TSetupBase.GeneralInfo.IsBetaVersion)
                    {
                        AlertHandler.SendAlert(6014, "Duplicate GPS reading detected", AlertLevel.Lev3);
                    }
                }
            }


            /// <summary>
            /// Six decimal places in invariant culture, so -0.1234567 is stored as "-0.123457" with
            /// a dot whatever the device locale.
            /// </summary>
            private string LocationToSQLString(double aValue)
            {
                return DatabaseSQLite.Sanitize(aValue.ToString("0.000000", CultureInfo.InvariantCulture));
            }


            /// <summary>
            /// Second resolution; the duplicate check compares rows against this exact string.
            /// </summary>
            private string DateTimeToSQLString(DateTime aValue)
            {
                return DatabaseSQLite.Sanitize(aValue.ToString("yyyy-MM-dd HH:mm:ss"));
            }

        }

        // ** MemberData

        private TGPSReadingsStorage()
        {
        }

        /// <summary>
        /// The single instance lives in the app cache's GPSSettingsCache slot. A missing or wrongly
        /// typed value is replaced with a new instance, which starts with an empty
        /// ReadingDuringSending and no last reading.
        /// </summary>
        public static TGPSReadingsStorage Instance
        {
            get
            {
                AppStorage cache = AppStorage.GetAppStorageInstance();

                object oStorage = cache.GPSSettingsCache.TGPSReadingsStorageInstance;

                if (oStorage == null || !(oStorage is TGPSReadingsStorage))
                {
                    TGPSReadingsStorage tempStorage = new TGPSReadingsStorage();

                    cache.GPSSettingsCache.TGPSReadingsStorageInstance = tempStorage;

                    return (tempStorage);
                }
                else
                {
                    return (TGPSReadingsStorage)oStorage;
                }
            }
        }

        /// <summary>
        /// Clears all readings sent to the server
        /// </summary>
        public void ClearReadings()
        {
            // Only the timestamps collected by the last SaveReadingsToXML are deleted, so readings
            // stored after that save survive. The list is not emptied here, so a second call
            // issues the same deletes again.
            if (this.ReadingDuringSending != null && this.ReadingDuringSending.Count>0)
            {
                Log.WriteLog("Deleting " + this.ReadingDuringSending.Count + " gps readings from the system database", ELogType.Debug);

                List<string> deleteSQLs = new List<string>();
                foreach (DateTime readDT in this.ReadingDuringSending)
                {
                    deleteSQLs.Add("DELETE FROM gps_readings WHERE dtrecorded ='" + DatabaseSQLite.Sanitize(readDT)+"'");
                }

                DatabaseSQLite.ExecuteBulk(TSetupBase.Database.SystemDatabase.ConnectionString, deleteSQLs, true, ELogLevel.Level_3);
            }
        }

        private TGPSReading m_lastReading;

        private bool m_IsStorageInitiated;

        private readonly int MAX_READING_PER_XML_MESSAGE = 100;

        private TGPSReadingsContainer m_GPSReadings = new TGPSReadingsContainer();

        /// <summary>
        /// GPSReadingsLock guards inserts and any save done between LockReadingContainer and
        /// UnLockReadingContainer. m_lastReadingLock is separate, so reading the last fix never
        /// waits for a database write.
        /// </summary>
        private readonly object GPSReadingsLock = new object();
        private object m_lastReadingLock = new object();

        private List<DateTime> m_ReadingDuringSending = new List<DateTime>();
        /// <summary>
        /// Returns the live list, not a copy; SaveReadingsToXML refills it and ClearReadings reads
        /// it.
        /// </summary>
        public List<DateTime> ReadingDuringSending
        {
            get { return (m_ReadingDuringSending); }
        }

        /// <summary>
        /// Returns the total number of GPS readings stored in local database
        /// </summary>
        public int GetNoGPSReadingsInDB()
        {
            string selectSQL = "SELECT COUNT(*) FROM gps_readings";

            return (TConverting.ToInt(DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, selectSQL).Rows[0][0].ToString()));
        }

        /// <summary>
        /// Saves readings to XML. If there are more readings to send than the MAX_READING_PER_XML_MESSAGE then the gps message
        /// container wont be returned because it shouldnt be considered as part of the full message - and will be re-sent
        /// in the next batch of messages
        /// </summary>
        /// <param name="xDoc"></param>
        /// <returns></returns>
        public XmlElement SaveReadingsToXML(XmlDocument xDoc)
        {
            // SQLite's LIMIT offset,count form. There is no ORDER BY, so which rows come back is
            // SQLite's choice; the rest stay for later calls.
            string selectSQL = "SELECT dtrecorded,longitude,latitude FROM gps_readings " +
                "LIMIT 0," + MAX_READING_PER_XML_MESSAGE.ToString();

            DataTable dataReadings = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, selectSQL);

            if (dataReadings != null)
            {
                if (dataReadings.Rows.Count > 0)
                {
                    int noReadings = this.GetNoGPSReadingsInDB();
                    Log.WriteLog("Saving " + dataReadings.Rows.Count.ToString() +" gps readings of "+noReadings+" to xml", ELogType.Debug);

                    // Cleared only when rows were read. If the table is empty, null is returned
                    // and the previous timestamps remain for ClearReadings.
                    ReadingDuringSending.Clear();

                    XmlElement eGPS = xDoc.CreateElement("gps");

                    foreach (DataRow dr in dataReadings.Rows)
                    {
                        DateTime readDT = DatabaseSQLite.LoadDateTimeFromField(dr, "dtrecorded");
                        double longitude = DatabaseSQLite.LoadDoubleFromField(dr, "longitude");
                        double latitude = DatabaseSQLite.LoadDoubleFromField(dr, "latitude");

                        // Latitude comes before longitude here, the reverse of the insert's column
                        // order. A row at 51.5, -0.12 gives "...,51.500000,-0.120000,," with two
                        // empty trailing fields.
                        string readingString = readDT.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)
                            + "," + latitude.ToString("0.000000", CultureInfo.InvariantCulture)
                            + "," + longitude.ToString("0.000000", CultureInfo.InvariantCulture)
                            + ",,";

                        XMLFuncs.WriteNode(xDoc, eGPS, "raw", readingString);

                        ReadingDuringSending.Add(readDT);    

                    }
                    // Returned whenever at least one row was read, whatever the total in the
                    // table.
                    return (eGPS);
                }
            }

            return (null);
        }

        /// <summary>
        /// Typically using at the end of an xml save of readings - the container must
        /// be locked at the same time that the message is saving as that determines
        /// what readings get sent to the server, so no new readings are added to the
        /// container during the reading save
        /// </summary>
        public void LockReadingContainer()
        {
            // Monitor is re-entrant and tied to a thread, so UnLockReadingContainer must be called
            // on the same thread, once per lock. The holding thread can still call AddGPSReading.
            Monitor.Enter(GPSReadingsLock);
        }

        /// <summary>
        /// Releases the lock on the GPS readings sent using SaveReadingsToXML
        /// </summary>
        public void UnLockReadingContainer()
        {
            Monitor.Exit(GPSReadingsLock);
        }

        private TGPSReadingsContainer GPSReadings
        {
            get { return m_GPSReadings; }
        }

        /// <summary>
        /// Locks the container before adding a new GPS reading - this reading
        /// will be attached to the next message
        /// </summary>
        /// <param name="aNewGPSReading"></param>
        public void AddGPSReading(TGPSReading aNewGPSReading,out bool wasDuplicateReading)
        {
            // lockTaken makes the finally block release the monitor only if Enter actually
            // acquired it.
            bool lockTaken = false;

            try
            {
                Monitor.Enter(GPSReadingsLock, ref lockTaken);
                GPSReadings.AddNewReading(aNewGPSReading,out wasDuplicateReading);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(GPSReadingsLock); 
            }
         }

        public TGPSReading GetLastGPSReading()
        {
            bool lockTaken = false;

            try
            {
                Monitor.Enter(m_lastReadingLock, ref lockTaken);

                return (this.m_lastReading);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(m_lastReadingLock);
            }
        }

        public void SetLastGPSReading(TGPSReading reading)
        {
            bool lockTaken = false;

            try
            {
                Monitor.Enter(m_lastReadingLock, ref lockTaken);

                this.m_lastReading = reading;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(m_lastReadingLock);
            }
        }

        private bool IsStorageInitiated
        {
            get { return m_IsStorageInitiated; }
        }
    }
}
