using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using System.Xml;

namespace Aldator.Connect.JobLibrary
{
	/// <summary>
	/// Manages the diary notes but also connects them to the current job stored in the ConnectCommon Job library
	/// Normally only used by the JobClient Schedule function.
	/// Should not be used by any other clients
	/// </summary>
    public static class DiaryNotesManager
    {
        /// <summary>
        /// set the updateddt flag to the latest updateddt on the diarynotes table
        /// this is used in the server sync to get any diary note changes from the server
        /// Normally this should match the max(updateddt) of the diarynotes table from the JobBook
        /// However it can be seen that this is sometimes different from the diarynotes updateddt in the JobBook
        /// this could be caused by Aldator not setting the diarynotes updateddt properly
        /// </summary>
        public static void SetUpdateddtFlag()
        {
            // Any failure here is logged and swallowed, so the sync marker stays at its previous
            // value rather than aborting the caller.
            try
            {
                var dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                                    "SELECT MAX(updateddt) FROM diarynotes");

                DateTime updatedDT;
                // An empty table gives one row holding DBNull, which fails TryParse, so the marker
                // is left untouched when there are no notes.
                if (dt.Rows.Count > 0 && DateTime.TryParse(dt.Rows[0][0].ToString(), out updatedDT))
                { 
                    UpdatedDTManager.SetUpdatedDTInSysDir("diarynotes.serversync.dt", updatedDT);
                }
            }
            catch(Exception ex)
            {
                Log.WriteLog("An error occurred in SetUpdateddtFlag", ELogType.LOG_ERROR);
                Log.WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// This event is raised when the notes have changed.
        /// This could be from the server sync or from aldator
        /// </summary>
        public static event Action NotesChanged;

        /// <summary>
        /// Raise the NotesChanged event
        /// </summary>
        public static void OnNotesChanged()
        {
            try
            {
                // Handlers may be absent; an exception thrown by any handler is turned into an
                // alert instead of reaching the caller.
                if (NotesChanged != null)
                {
                    NotesChanged();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(4403, "Error during triggering OnNotesChanged event", ex, 3);
            }
        }

        public static List<DiaryNote> DiaryNotes
        {
            get
            {
                // See if there's anything the cache
                object objStoredValue = AppStorage.GetAppStorageInstance().DiaryCache.DiaryNotes;

                // The cache slot is typed as object, so anything that is not a list of notes is
                // treated as empty and replaced.
                if (objStoredValue == null || objStoredValue as List<DiaryNote> == null)
                {
                    // If not, then create a new list of notes
                    List<DiaryNote> stuff2Return = new List<DiaryNote>();

                    // Stash this in the cache so the next time the cache gets read, the object will be found in the cache and returned
                    AppStorage.GetAppStorageInstance().DiaryCache.DiaryNotes = stuff2Return;

                    // The new empty list is both cached and returned, so callers that add to it
                    // are adding to the cached list.
                    return stuff2Return;
                }
                else
                {
                    // Otherwise return the object found in the cache
                    return (List<DiaryNote>)objStoredValue;
                }
            }

            set
            {
                AppStorage.GetAppStorageInstance().DiaryCache.DiaryNotes = value;
            }
        }

        /// <summary>
        /// Return all diary notes associated with the provided date time
        /// </summary>
        public static List<DiaryNote> GetDiaryNotesAtGivenTime(DateTime dt)
        {
            lock (m_SyncRoot)
            {
                // Matches on the exact date and time, so a note at 09:00:30 is not returned for
                // 09:00:00.
                List<DiaryNote> dnotes = DiaryNotes.Where(n => n.DiaryDT == dt).ToList();
                return dnotes;
            }
        }

        /// <summary>
        /// Return all diary notes associated with the provided day
        /// </summary>
        public static List<DiaryNote> GetDiaryNotesForGivenDay(DateTime day)
        {
            lock (m_SyncRoot)
            {
                // Compares the date part only, so every note from midnight to 23:59:59 of that day
                // is returned.
                List<DiaryNote> dnotes = DiaryNotes.Where(n => n.DiaryDT.Date == day.Date).ToList();
                return dnotes;
            }
        }

        // Unique object to lock on
        static object m_SyncRoot
        {
            get
            {
                // The lock object comes from app storage, so every caller that shares that storage
                // instance also shares this lock.
                return AppStorage.GetAppStorageInstance().DiaryCache.SyncObject;
            }
        }

        public static event EventHandler RefreshDiaryNotesDisplay;

        public static void DoRefreshDiaryNotesDisplay()
        {
            if (RefreshDiaryNotesDisplay != null)
                RefreshDiaryNotesDisplay(null, new EventArgs());
        }

        public static void UpdateDiaryNotes(ConnectMessage cmResponse)
        {
            lock (m_SyncRoot)
            {
                try
                {
                    // Records whether any item arrived, so the reload and change event run only
                    // when the server actually sent notes.
                    bool gotSomeNotes = false;
                    var maxDT = default(DateTime);
                    var xmlDiaryNote = cmResponse.CData.XMLData;
                    // A message with no XML payload leaves the database, the cache and the marker
                    // unchanged and raises no refresh.
                    if (xmlDiaryNote == null) { return; }

                    foreach (XmlElement node in xmlDiaryNote.FirstChild.ChildNodes)
                    {
                        switch (node.Name)
                        {
                            case "items":
                                foreach (XmlElement e in node.ChildNodes)
                                {
                                    var diaryNote = new DiaryNote();
                                    diaryNote.LoadXML(e);

                                    // Tracks the newest updated time across deleted and saved
                                    // items alike, so deletions also advance the sync marker.
                                    if (diaryNote.UpdatedDT > maxDT)
                                    {
                                        maxDT = diaryNote.UpdatedDT;
                                    }

                                    // Deleted notes are removed one by one from the incoming list
                                    // rather than with a bulk delete.
                                    if(diaryNote.Deleted)
                                    {
                                        //only delete notes that have come through to avoid
                                        //locking the database for a long time
                                        diaryNote.DeleteFromDatabase();
                                    }
                                    else
                                    {
                                        diaryNote.SaveToDatabase();
                                    }

                                    gotSomeNotes = true;
                                }
                                break;
                        }
                    }

                    //fix for bug 1361 The updateddt in the diarynotes seems to be wrong sometimes
                    if (maxDT > UpdatedDTManager.GetUpdatedDTFromSysDir("diarynotes.serversync.dt"))
                    {
                        UpdatedDTManager.SetUpdatedDTInSysDir("diarynotes.serversync.dt", maxDT);
                    }

                    if (gotSomeNotes)
                    {
                        // Reloading from the database rebuilds the cached list from what was just
                        // written, dropping notes marked deleted.
                        OpenDiaryNotes();
                        OnNotesChanged();
                    }

                    // The display refresh runs even when no notes arrived, unlike the reload and
                    // the change event.
                    DoRefreshDiaryNotesDisplay();
                }
                catch (System.Exception err)
                {
                    AlertHandler.SendAlert(5462, "A problem occurred updating the diary notes", err, 10);
                }
            }
        }

        public static void ClearDatabase()
        {
            //this function is used when the connect server history is deleted which needs to follow
            //from there to here to allow to clear all the diary notes from the client
            string strSQL = string.Format("delete from diarynotes");
            // Every note is removed, including ones not yet marked deleted.
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, strSQL, true);

            //reset the date that flags the start of the diary notes from the client's point
            UpdatedDTManager.ResetSysDirRow("diarynotes.serversync.dt");

            //force the client to fetch all the diary notes again from the connect server
            OnNotesChanged();
        }

        /// <summary>
        /// Get the records from the diarynotes database table and load into the DiaryNotes list
        /// </summary>
        public static void OpenDiaryNotes()
        {
            lock (m_SyncRoot)
            {
                // The cache is replaced by a new list before reading, so a query failure leaves
                // the cache empty rather than stale.
                DiaryNotes = new List<DiaryNote>();

                // open library notes database
                const string strSQL = "SELECT * FROM diarynotes WHERE deleted='N'";
                var dataTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, strSQL, true);

                foreach (DataRow dataRow in dataTable.Rows)
                {
                    var note = new DiaryNote();
                    // The note is added before its fields are filled, so an exception in
                    // OpenFields leaves a partly filled note in the list.
                    DiaryNotes.Add(note);
                    note.OpenFields(dataRow);
                }
            }
        }
    }

    /// <summary>
    /// Represents a diary note that will be shown on the appointment scheduler for the Job Client
    /// </summary>
	public class DiaryNote
	{
		private string m_UpdatedUser = "";
		private string m_Note = "";
        private DateTime m_UpdatedDT;

        private int DiaryNoteID { get; set; }

        /// <summary>
        /// The datetime of the diary note
        /// </summary>
        public DateTime DiaryDT { get; set; }

        /// <summary>
        /// The user who last updated this note
        /// </summary>
        private string UpdatedUser
		{
			get
			{
				return m_UpdatedUser;
			}
			set
			{
				m_UpdatedUser = value;
			}
		}

        /// <summary>
        /// The text of the note
        /// </summary>
        public string Note
		{
			get
			{
				return m_Note;
			}
			set
			{
				m_Note = value;
			}
		}

        /// <summary>
        /// True if this note has been deleted
        /// </summary>
        public bool Deleted { get; private set; }

        /// <summary>
        /// The duration of the note in minutes
        /// </summary>
        public int Duration { get; set; }

		/// <summary>
		/// Initializes a new instance of the DiaryNote class
		/// </summary>
		public DiaryNote()
        {
            Duration = 0;
            Deleted = false;
            DiaryDT = default(DateTime);
            DiaryNoteID = 0;
		}

        /// <summary>
        /// Get the updated DT of the diary note
        /// </summary>
        public DateTime UpdatedDT
        {
            get
            {
                return m_UpdatedDT;
            }
        }

		public override string ToString()
		{
			return "Diary Note, user = " + UpdatedUser + ", Note = " + Note;
		}

        /// <summary>
        /// Read from the xml received from the connect table containing the diary notes
        /// </summary>
        /// <param name="eDiaryNote"></param>
        public void LoadXML(XmlElement eDiaryNote)
        {
            var updatedDTattr = eDiaryNote.Attributes.GetNamedItem("updateddt");

            // A missing updateddt attribute leaves the time at DateTime.MinValue, which never
            // raises the sync marker.
            m_UpdatedDT = (updatedDTattr != null) ? TConverting.ToDateTime(updatedDTattr.InnerText) : default(DateTime); 

            // Child elements not listed below keep their constructor defaults, so an absent
            // deleted element means the note is kept.
            foreach (XmlElement e in eDiaryNote.ChildNodes)
            {
                switch (e.Name)
                {
                    case "id":
                        DiaryNoteID = TConverting.ToInt(e.InnerText);
                        break;
                    case "diarydate":
                        DiaryDT = TConverting.ToDateTime(e.InnerText);
                        break;
                    case "updateduser":
                        UpdatedUser = e.InnerText;
                        break;
                    case "note":
                        Note = e.InnerText;
                        break;
                    case "duration":
                        Duration = TConverting.ToInt(e.InnerText);
                        break;
                    case "deleted":
                        Deleted = TConverting.ToBoolean(e.InnerText);
                        break;
                    default:
                        // Unknown elements are ignored silently except in beta builds, where each
                        // one raises an alert.
                        if (TSetupBase.GeneralInfo.IsBetaVersion)
                        {
                            AlertHandler.SendAlert(4402, "Unknown XML node [" + e.Name + "] value [" + e.InnerText + "]");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// delete the diary note from the database
        /// </summary>
        public void DeleteFromDatabase()
        {
            try
            {
                // Deleting a note that was never stored is a no-op and writes nothing to the log.
                if(ExistsInDatabase())
                {
                    string sql = "DELETE FROM diarynotes WHERE id = " + DatabaseSQLite.Sanitize(DiaryNoteID.ToString());
                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql, false);

                    Log.WriteLog("Diary note [" + DiaryNoteID.ToString() + "] deleted from database", ELogType.LOG_INFO);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5453, "A problem occurred deleting diary note [" + DiaryNoteID.ToString() + "] from the database", ex, 3);
            }
        }

        /// <summary>
        /// Save the diary notes to the database
        /// </summary>
        public void SaveToDatabase()
		{
			try
			{
                // Chooses update or insert by id, so receiving the same note twice updates the
                // existing row rather than duplicating it.
                string sql = ExistsInDatabase() ? GetUpdateSql() : GetInsertSql();
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql, false);
			}
			catch (Exception ex)
			{
                AlertHandler.SendAlert(4586, "Error saving diary notes", ex, 2);
                throw;
            }
		}
        
        /// <summary>
        /// From the id determine if this note exists in the database
        /// </summary>
        /// <returns></returns>
        private bool ExistsInDatabase()
        {
            string sql = string.Format("SELECT COUNT(*) FROM diarynotes WHERE id='{0}'", DiaryNoteID);
            return (DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, sql, false) > 0);
        }

        private string GetInsertSql()
        {
            // Dates are written as yyyy-MM-dd HH:mm:ss, for example 2020-03-05 14:30:00; deleted
            // is stored as Y or N to match the deleted='N' filter used when loading.
            return string.Format("INSERT INTO diarynotes (id, diarydate, updateduser, note, duration, deleted, updateddt) VALUES ({0}, '{1}', '{2}', '{3}', {4}, '{5}', '{6}');",
                    DatabaseSQLite.Sanitize(DiaryNoteID.ToString()),
                    DiaryDT.ToString("yyyy-MM-dd HH:mm:ss"),
                    DatabaseSQLite.Sanitize(UpdatedUser),
                    DatabaseSQLite.Sanitize(Note),
                    DatabaseSQLite.Sanitize(Duration.ToString()),
                    (Deleted ? "Y" : "N"),
                    UpdatedDT.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        private string GetUpdateSql()
        {
            return string.Format(
               "UPDATE diarynotes SET diarydate='{0}', updateduser='{1}', note='{2}', duration='{3}', deleted='{4}', updateddt='{5}' WHERE id='{6}'",
            DatabaseSQLite.Sanitize(DiaryDT),
            DatabaseSQLite.Sanitize(UpdatedUser),
            DatabaseSQLite.Sanitize(Note),
            DatabaseSQLite.Sanitize(Duration),
            (Deleted ? "Y" : "N"),
            DatabaseSQLite.Sanitize(UpdatedDT),
            DatabaseSQLite.Sanitize(DiaryNoteID));
        }

        /// <summary>
        /// Populates object from a supplied dataRow
        /// </summary>
        /// <param name="dRow"></param>
        public void OpenFields(DataRow dRow)
		{

			if (!(dRow["id"] is DBNull))
            {
				// Direct casts assume the provider returns int and DateTime for these columns; any
				// other type throws InvalidCastException.
				DiaryNoteID = (int)dRow["id"];
            }
			if (!(dRow["diarydate"] is DBNull))
            {
				DiaryDT = (DateTime)dRow["diarydate"];
            }
			if (!(dRow["updateduser"] is DBNull))
            {
				UpdatedUser = (string)dRow["updateduser"];
            }
			if (!(dRow["note"] is DBNull))
            {
				Note = (string)dRow["note"];
            }
            if (!(dRow["duration"] is DBNull))
            {
                Duration = (int)dRow["duration"];
            }
            if (!(dRow["deleted"] is DBNull))
            {
                Deleted = TConverting.ToBoolean((string)dRow["deleted"]);
            }

            if (!(dRow["updateddt"] is DBNull))
            {
                // The updated time goes through its text form, so it is read whether the column
                // comes back as text or as a date.
                m_UpdatedDT = TConverting.ToDateTime(dRow["updateddt"].ToString());
            } 
		}
    }
}
