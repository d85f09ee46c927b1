/*
 * A list of notes that can save each member to the notes table, load the rows for a job, and write
 * the members under one "notes" XML element. Loading goes from GetDataTable through
 * Note.LoadFromDBRow, one note per row.
 */
using System.Collections.Generic;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using System;
using System.Data;

namespace Aldator.Connect.JobLibrary.Notes
{
    public class NoteList : List<Note>
    {
        public NoteList() { }
        public NoteList(IEnumerable<Note> seedList) : base(seedList) { }

        /// <summary>
        /// Each Note.SaveToDB catches its own errors, so one failed note does not stop the rest.
        /// </summary>
        public void SaveToDB()
        {
            foreach (Note note in this)
            {
                note.SaveToDB();
            }
        }

        /// <summary>
        /// On a failure, alert 6200 is sent and the notes built so far are returned, which may be
        /// an empty list.
        /// </summary>
        public static NoteList LoadNotesForAJob(int jobId, int projectId)
        {
            NoteList noteList = new NoteList();
            try
            {
                DataTable dataTable = GetDataTable(jobId, projectId);
                foreach (DataRow row in dataTable.Rows)
                {
                    noteList.Add(Note.LoadFromDBRow(row));
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6200, "A problem occurred running LoadNotesForAJob", ex, AlertHandler.AlertSign.ErrorSign);
            }
            return noteList;
        }

        /// <summary>
        /// With projectId 0 only the job's own notes are selected. Any other value also brings in
        /// notes from every job with that projectid, which ConvertToJobSheetNotesObject marks as
        /// entered on another job.
        /// </summary>
        public static DataTable GetDataTable(int jobId, int projectId)
        {
            string jobQuery = "SELECT recid,entereddt,enteredby,customerid,projectid,jobid,jobrecid,ROW,ROWS,note FROM notes WHERE jobid = " + DatabaseSQLite.Sanitize(jobId);
            if (projectId != 0)
            {
                jobQuery += " OR projectid = " + DatabaseSQLite.Sanitize(projectId);
            }

            return DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, jobQuery);
        }

        public void SaveToXML(XmlDocument aXMLDoc, XmlNode aDataNode)
        {
            XmlNode xmlNotesNode = XMLFuncs.AddNode(aDataNode, aXMLDoc, "notes", "");

            foreach(Note note in this)
            {
                note.SaveToXML(aXMLDoc, xmlNotesNode);
            }
        }
    }
}
