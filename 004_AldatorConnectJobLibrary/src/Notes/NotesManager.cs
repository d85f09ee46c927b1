using System.Xml;
using System.Collections.Generic;
using System;
using Aldator.Connect.Common;
using Aldator.Common;
using Aldator.Connect.JobLibrary.JobData;
using System.Linq;
using System.Text;
using Aldator.Connect.Common.ServerCommunication;
using System.Data;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Job;
using JobSheetBuilder;

namespace Aldator.Connect.JobLibrary.Notes
{
    public static class NotesManager
    {
        #region Getting Notes

        /// <summary>
        /// Reads only the direct &lt;note&gt; children of notesNode.
        /// </summary>
        public static NoteList LoadFromXML(XmlNode notesNode)
        {
            NoteList notes = new NoteList();

            IEnumerable<XmlNode> noteNodes = from n in XMLFuncs.FindNodesNonRecursive("note", notesNode) select n;
            foreach (XmlNode childNode in noteNodes)
            {
                Note note = Note.LoadFromXML(childNode);
                notes.Add(note);
            }

            return notes;
        }

        /// <summary>
        /// Notes created on the device take negative RecIDs so they stay clear of server-issued
        /// positive ones. Example: with MIN(recid) at -5 the next is -6, and with no negative rows
        /// it is -1.
        /// </summary>
        public static int GetNextHHRecID()
        {
            //Find Minimum negative number as ID
            string queryString = "SELECT MIN(recid) from notes";
            int nextRecID = DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, queryString);
            if (nextRecID >= 0)
            {
                return -1;
            }

            return nextRecID - 1;
        }

        #endregion

        #region Processing

        public static void ProcessJobUpdatedNotes(XmlNode nJobDetail, int jobID)
        {
            try
            {
                // A message with no recid element anywhere is taken to be the old format.
                if (IsOldNotesFormat(nJobDetail))
                {
                    ProcessJobUpdatedNotesOldFormat(nJobDetail, jobID);
                }
                else
                {
                    ProcessJobUpdatedNotesNewFormat(nJobDetail);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6196, "A problem occurred processing a notes update", ex, AlertHandler.AlertSign.ErrorSign);
            }
        }

        /// <summary>
        /// New format: URL is http://{ip}:{port}/notes/test12/new/1326408889/0
        /// AM:PM parameter is no longer sent from HH - It is sent in the note text. Example: 03/09/12 10:22 am Note.
        /// </summary>
        /// <param name="nJobDetail"></param>
        private static void ProcessJobUpdatedNotesNewFormat(XmlNode nJobDetail)
        {
            //Load the notes into a note list
            NoteList notes = LoadFromXML(nJobDetail);
            //Save the notes to the database
            notes.SaveToDB();
        }

        /// <summary>
        /// Old format: url is http://{ip}:{port}/new/notes/test12/1326408889/0/1/08-01-2012 - Only time notes where added to jobs was during QA
        /// </summary>
        /// <param name="nJobDetail"></param>
        /// <param name="jobID"></param>
        private static void ProcessJobUpdatedNotesOldFormat(XmlNode nJobDetail, int jobID)
        {
            // Unlike LoadFromXML, this search is recursive, so nested note elements are picked up
            // too.
            IEnumerable<XmlNode> noteNodes = from n in XMLFuncs.FindNodes("note", nJobDetail) select n;
            foreach (XmlNode noteNode in noteNodes)
            {
                string note = noteNode.InnerText;
                AddOldConnectNote(note, jobID);
            }
        }

        private static void AddOldConnectNote(string text, int jobID)
        {
            AddNote(text, jobID, TConverting.GetCurrentDT(), "oldserver", "", false);
        }

        /// <summary>
        /// Splits the text, saves each chunk right away and returns them in Row order. For device
        /// notes the chunks take consecutive RecIDs counting down from the next free negative value.
        /// Example: next -6 and 3 chunks gives -6, -7, -8.
        /// </summary>
        private static NoteList AddNote(string text, int jobID, DateTime entereddt, string enteredby, string customerID, bool isHHAddedNote)
        {
            NoteList notesAdded = new NoteList();

            //Split the incoming text into 254 character chunks
            List<string> splitTextList = SplitTextIfRequired(text);
            int numberOfRows = splitTextList.Count;

            //If note is from HH, a recid is needed to mark the rows - Max length of notes table note = 255
            int highestHHRecID = 0;
            if (isHHAddedNote)
            {
                highestHHRecID = GetNextHHRecID();
            }

            for (int i = 0; i < splitTextList.Count; i++)
            {
                Note note = new Note();
                note.JobID = jobID;
                note.Enteredby = enteredby;
                note.EnteredDT = entereddt;
                note.NoteText = splitTextList[i];
                note.Row = i;
                note.CustomerID = customerID;
                if (i == 0)
                {
                    // Example: 600 characters gives chunks of 254, 254 and 92, so the first chunk
                    // stores Rows = 3 and the other two store 0.
                    note.Rows = numberOfRows == 1 ? 0 : numberOfRows;
                }
                else
                {
                    note.Rows = 0;
                }

                if (isHHAddedNote)
                {
                    note.RecID = highestHHRecID;
                    // The IDs go down, away from RecIDs that already exist, so each chunk is
                    // saved as an insert.
                    highestHHRecID--;
                }
                note.SaveToDB();
                notesAdded.Add(note);
            }
            return notesAdded;
        }

        /// <summary>
        /// Always returns at least one element. An empty string gives one empty chunk, and text of
        /// exactly 254 characters gives one chunk. A null text throws.
        /// </summary>
        private static List<string> SplitTextIfRequired(string text)
        {
            List<string> splitText = new List<string>();

            while (text.Length > 254)
            {
                string textSlice = text.Substring(0, 254);
                splitText.Add(textSlice);
                text = text.Substring(254);
            }

            //Because of a bug with Connect Server, it doesn't handle notes longer than 254 chars - If its a new format notes post, just add it
            splitText.Add(text);

            return splitText;
        }

        private static bool IsOldNotesFormat(XmlNode nJobDetail)
        {
            XmlNode recid = XMLFuncs.FindNode("recid", nJobDetail);
            return recid == null;
        }
        #endregion

        #region Transfer Notes

        /// <summary>
        /// Runs MoveNotesFromJobXML on every job. Each job handles its own errors, so one bad job
        /// does not stop the rest.
        /// </summary>
        public static void TransferNotesFromAllJobs()
        {
            string query = "SELECT id FROM jobs";
            DataTable dTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
            foreach (DataRow row in dTable.Rows)
            {
                MoveNotesFromJobXML(TConverting.ToInt(row[0].ToString()));
            }
        }

        /// <summary>
        /// New Notes functionality is stored in its own table. Server is not aware of the new notes feature, so all notes are stored
        /// in the jobxml blob. This function transfers those notes to the new format. Also RecID isnt decrimented until its needed
        /// </summary>
        /// <param name="jobID"></param>
        /// <param name="xmlString"></param>
        public static void MoveNotesFromJobXMLWithJobID(int jobID, string xmlString)
        {
            //Load jobxml param as an xml document
            XmlDocument nJobDetail = new XmlDocument();
            // Throws on malformed XML. MoveNotesFromJobXML catches it, but callers of this method
            // must catch it themselves.
            nJobDetail.InnerXml = xmlString;

            XmlNode nNode = XMLFuncs.FindNodeNonRecursive("job", nJobDetail.ChildNodes, true);
            if (nNode != null)
            {
                //Find node to the right depth (server vs device)
                XmlNode xmlNotesNode = XMLFuncs.FindNodeNonRecursive("data", nNode);
                // The notes sit under "data" in one layout and under "jobdata" in the other.
                if (xmlNotesNode == null)
                {
                    xmlNotesNode = XMLFuncs.FindNodeNonRecursive("jobdata", nNode);
                }

                if (xmlNotesNode != null)
                {
                    //Get the notes from the xml
                    XmlNode notesXMLNode = XMLFuncs.FindNodeNonRecursive("notes", xmlNotesNode);
                    // If there is no "notes" element, null is passed on to LoadFromXML.
                    NoteList notes = LoadFromXML(notesXMLNode);
                    notes.SaveToDB();
                }
            }
        }

        /// <summary>
        /// New Notes functionality is stored in its own table. Server is not aware of the new notes feature, so all notes are stored
        /// in the jobxml blob. This function transfers those notes to the new format. Also RecID isnt decrimented until its needed
        /// </summary>
        /// <param name="jobId"></param>
        public static void MoveNotesFromJobXML(int jobId)
        {
            try
            {
                DataTable jobXML = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT jobxml FROM jobs WHERE id = " + DatabaseSQLite.Sanitize(jobId));

                if (jobXML.Rows.Count > 0)
                {
                    MoveNotesFromJobXMLWithJobID(jobId, jobXML.Rows[0][0].ToString());
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6198, "A problem occurred running MoveNotesFromJobXML", ex, AlertHandler.AlertSign.ErrorSign);
            }

        }

        #endregion

        #region Notes Support Checks

        public static bool DoesServerSupportNewNotes()
        {
            System.Version minVersion = new System.Version(1, 1, 4, 1156);
            // Servers older than 1.1.4.1156 do not support the separate notes table.
            if (TSetupBase.IsFirstServerVersionLessThanSecond(TSetupBase.ConnectServerVersion, minVersion, false))
                return false;
            else
                return true;
        }

        public static bool DoesJobSupportNotes(int jobID)
        {
            return true;
        }

        public static bool DoesJobHaveAnyNotes(int jobID)
        {
            //If the current server supports new notes, all we need to know is if the job has notes in the database
            //because new notes are stored outside the jobxml field and old notes will have been transferred already.
            if (DoesServerSupportNewNotes())
            {
                return DoesJobHaveAnyNotesInDB(jobID);
            }

            return DoesJobSupportNotes(jobID) && DoesJobHaveAnyNotesInDB(jobID);
        }

        public static bool DoesJobHaveAnyNotesInDB(int jobID)
        {
            int result = DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT COUNT(*) FROM notes WHERE jobid = " + DatabaseSQLite.Sanitize(jobID));
            return result > 0;
        }

        #endregion

        #region Delete notes

        /// <summary>
        /// This function is used for the Skipping of Registration in BSW - We dont know if it is currently being used, but it was added
        /// because the notes register was being lost
        /// </summary>
        public static void DeleteAllNotes()
        {
            try
            {
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "DELETE FROM notes");
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6201, "A problem occurred deleting all the notes", ex, AlertHandler.AlertSign.ErrorSign);
            }
        }

        /// <summary>
        /// This function is used when a job is removed from the job list via Clear Jobs in job summary or on Server Communications screen
        /// </summary>
        public static void DeleteAllNotesForJob(int jobID)
        {
            try
            {
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "DELETE FROM notes WHERE jobid = " + DatabaseSQLite.Sanitize(jobID));
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6199, "A problem occurred deleting the notes for job [" + jobID + "]", ex, AlertHandler.AlertSign.ErrorSign);
            }
        }

        #endregion

        #region Loading From DB

        /// <summary>
        /// Used to load notes for a job with the given jobId
        /// </summary>
        public static NoteList LoadNotesForAJob(int jobId, int projectId)
        {
            return NoteList.LoadNotesForAJob(jobId, projectId);
        }

        #endregion

        #region Add HH Added Notes

        /// <summary>
        /// Used to add a new note to the selected job from the HH
        /// </summary>
        public static void ProcessHHAddedNote(string note, int jobId)
        {
            NoteList jobNotes = CreateHHAddedNoteObjects(note, jobId);
            // Chunks are saved locally with negative RecIDs but sent with RecID 0.
            jobNotes.ForEach(n => n.RecID = 0);

            NoteAdded request = new NoteAdded(jobNotes);
            request.SendMessage("Job note", false);
            // The local chunks with negative RecIDs are not removed here.
            BaseHttpFuncs.SynchronizeWithServer();
        }

        private static NoteList CreateHHAddedNoteObjects(string note, int jobId)
        {
            DateTime entereddt = TConverting.GetCurrentDT();
            string enteredby = TSetupBase.User.UserID;
            string customerID = "0";
            // The customer ID is "0" when the job or its property cannot be found.
            JobData.Job job = JobList.GetJobFromDatabase(jobId);
            if (job != null && job.Property != null)
            {
                customerID = job.Property.CustomerID;
            }

            return AddNote(note, jobId, entereddt, enteredby, customerID, true);
        }
        #endregion

        /// <summary>
        /// Because notes are longer than 254 chars, they are split up and stored in the database. This function will consolidate them back into one to display on the UI
        /// </summary>
        public static NoteList ConsolidateForDisplay(NoteList notes)
        {
            NoteList consolidatedNotes = new NoteList();
            foreach (Note note in notes)
            {
                if (note.Row <= 0)
                {
                    //If rows > 0 then multiple rows. If rows = zero but row = 0 then only one note.
                    if (note.Rows > 0)
                    {
                        // Changes the NoteText of the Note inside the input list itself, so
                        // consolidating the same list twice repeats the appended chunks.
                        consolidatedNotes.Add(GetConsolidatedNote(note, notes));
                    }
                    else
                    {
                        consolidatedNotes.Add(note);
                    }
                }
            }
            return consolidatedNotes;
        }

        private static Note GetConsolidatedNote(Note note, NoteList notes)
        {
            // IndexOf finds the first matching reference, so a Note that appears twice always
            // resolves to its first position.
            int noteIndex = notes.IndexOf(note);
            int row = 1;
            ++noteIndex;
            // Appends only rows directly after the first one whose Row goes up by one each time.
            // It stops at the first gap or out-of-order row and does not check the Rows count.
            while (noteIndex < notes.Count && notes[noteIndex].Row == row)
            {
                note.NoteText += notes[noteIndex].NoteText;
                ++noteIndex;
                ++row;
            }
            return note;
        }

        /// <summary>
        /// Deletes notes whose job is no longer in JobList.JobDetails, keeping those whose project
        /// is still listed. With no jobs listed, every note is deleted.
        /// </summary>
        public static void RemoveOrphanedNotes()
        {
            try
            {
                if (JobList.JobDetails != null)
                {

                    List<int> jobIDsList = (JobList.JobDetails.Select(j => j.JobID).Distinct()).ToList();
                    List<int> projectIDsList = (JobList.JobDetails.Select(p => p.ProjectID).Distinct()).Where(p => p != 0).ToList();

                    StringBuilder deleteQuery = new StringBuilder();
                    deleteQuery.Append("DELETE FROM notes");
                    if (jobIDsList.Count > 0)
                    {
                        deleteQuery.Append(" WHERE jobid NOT IN (");
                        for (int i = 0; i < jobIDsList.Count; i++)
                        {
                            deleteQuery.Append(DatabaseSQLite.Sanitize(jobIDsList[i]));
                            if (i == jobIDsList.Count - 1)
                            {
                                deleteQuery.Append(")");
                            }
                            else
                            {
                                deleteQuery.Append(",");
                            }
                        }

                        if (projectIDsList.Count > 0)
                        {
                            deleteQuery.Append(" AND (projectid = 0");
                            deleteQuery.Append(" OR projectid NOT IN (");
                            for (int i = 0; i < projectIDsList.Count; i++)
                            {
                                deleteQuery.Append(DatabaseSQLite.Sanitize(projectIDsList[i]));
                                if (i == projectIDsList.Count - 1)
                                {
                                    deleteQuery.Append("))");
                                }
                                else
                                {
                                    deleteQuery.Append(",");
                                }
                            }
                        }
                    }

                    // Runs a DELETE through ExecuteQuery, so no result rows are expected.
                    DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, deleteQuery.ToString());
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6204, "A problem occurred running RemoveOrphanedNotes", ex, AlertHandler.AlertSign.ErrorSign);
            }
        }

        public static DataTable GetJobNotesTable(int jobID, int projectId)
        {
            return NoteList.GetDataTable(jobID, projectId);
        }

        public static NotesObjectList GetJobNotesForJobSheet(int jobID, int projectID)
        {
            return ConvertToJobSheetNotesObject(ConsolidateForDisplay(LoadNotesForAJob(jobID, projectID)), jobID);
        }

        private static NotesObjectList ConvertToJobSheetNotesObject(NoteList notes, int openingJobID)
        {
            NotesObjectList sheetList = new NotesObjectList();

            // If the user cache is empty it is loaded once. An unknown user falls back to the raw
            // user ID.
            ConnectUserList users = ConnectUsersManager.ConnectUsers;
            if (users == null || users.Count == 0)
            {
                ConnectUsersManager.LoadFromDatabase();
                users = ConnectUsersManager.ConnectUsers;
            }

            foreach (Note note in notes)
            {
                sheetList.Add(new NotesObject()
                {
                    EnteredBy = note.Enteredby,
                    EnteredByFullName = GetFullName(users, note.Enteredby),
                    EnteredDT = note.EnteredDT,
                    Note = note.NoteText,
                    EnteredOnOtherJob = !(note.JobID == openingJobID)
                });
            }

            return sheetList;
        }

        private static string GetFullName(ConnectUserList users, string userID)
        {
            // SingleOrDefault throws if two users share a UserID. The exception is not caught
            // here.
            ConnectUser user = users.SingleOrDefault(u => u.UserID == userID);
            if (user != null)
            {
                return user.FullName;
            }
            return userID;
        }
    }
}
