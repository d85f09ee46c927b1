/*
 * Keeps one row of the notes table and converts it between XML, a DataRow and SQL statements run
 * against the system SQLite database. LoadFromXML and LoadFromDBRow build a Note field by field,
 * and any missing field keeps its default value. SaveToXML writes one child element per field.
 * SaveToDB first checks whether the recid is already in the table and then runs either an UPDATE
 * or an INSERT. Failures while loading from XML or saving to the database are reported through
 * AlertHandler instead of being thrown, so a caller can get back a partly filled note, or a save
 * that silently did not happen.
 */
using System;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using System.Data;
using System.Text;

namespace Aldator.Connect.JobLibrary.Notes
{
    public class Note
    {
        #region Instance Fields and Properties
        /// <summary>
        /// Key that SaveToDB uses to choose between update and insert. Notes added on the handheld
        /// get negative values from NotesManager.GetNextHHRecID, counting down.
        /// </summary>
        private int m_recID;
        private DateTime m_enteredDT;
        private string m_enteredby;
        private string m_customerID;
        private int m_projectID;
        private int m_jobID;
        private int m_jobRecID;
        /// <summary>
        /// Zero-based position of this chunk within a note that NotesManager.AddNote split into
        /// pieces of at most 254 characters.
        /// </summary>
        private int m_row;
        /// <summary>
        /// Set only on the first chunk: the chunk count when there is more than one, otherwise 0.
        /// ConsolidateForDisplay uses Rows &gt; 0 to join the chunks that follow.
        /// </summary>
        private int m_rows;
        private string m_noteText;

        public int RecID
        {
            get { return m_recID; }
            set { m_recID = value; }
        }

        public DateTime EnteredDT
        {
            get { return m_enteredDT; }
            set { m_enteredDT = value; }
        }

        public string Enteredby
        {
            get { return m_enteredby; }
            set { m_enteredby = value; }
        }

        public string CustomerID
        {
            get { return m_customerID; }
            set { m_customerID = value; }
        }

        public int ProjectID
        {
            get { return m_projectID; }
            set { m_projectID = value; }
        }

        public int JobID
        {
            get { return m_jobID; }
            set { m_jobID = value; }
        }

        public int JobRecID
        {
            get { return m_jobRecID; }
            set { m_jobRecID = value; }
        }

        public int Row
        {
            get { return m_row; }
            set { m_row = value; }
        }

        public int Rows
        {
            get { return m_rows; }
            set { m_rows = value; }
        }

        public string NoteText
        {
            get { return m_noteText; }
            set { m_noteText = value; }
        }

        #endregion

        /// <summary>
        /// Every child element is optional, and an absent one leaves its field at the default (0,
        /// DateTime.MinValue or null). One try block covers all the reads, so if a conversion
        /// throws part way, alert 6194 is sent and the note is returned with only the fields read
        /// before the failure.
        /// </summary>
        public static Note LoadFromXML(XmlNode childNode)
        {
            Note note = new Note();

            try
            {
                XmlNode node = XMLFuncs.FindNode("recid", childNode);
                if (node != null)
                {
                    note.RecID = TConverting.ToInt(node.InnerText);
                }

                node = XMLFuncs.FindNode("entereddt", childNode);
                if (node != null)
                {
                    note.EnteredDT = TConverting.ToDateTime(node.InnerText);
                }

                node = XMLFuncs.FindNode("enteredby", childNode);
                if (node != null)
                {
                    note.Enteredby = node.InnerText;
                }

                node = XMLFuncs.FindNode("customerid", childNode);
                if (node != null)
                {
                    note.CustomerID = node.InnerText;
                }

                node = XMLFuncs.FindNode("projectid", childNode);
                if (node != null)
                {
                    note.ProjectID = TConverting.ToInt(node.InnerText);
                }

                node = XMLFuncs.FindNode("jobid", childNode);
                if (node != null)
                {
                    note.JobID = TConverting.ToInt(node.InnerText);
                }

                node = XMLFuncs.FindNode("jobrecid", childNode);
                if (node != null)
                {
                    note.JobRecID = TConverting.ToInt(node.InnerText);
                }

                node = XMLFuncs.FindNode("row", childNode);
                if (node != null)
                {
                    note.Row = TConverting.ToInt(node.InnerText);
                }

                node = XMLFuncs.FindNode("rows", childNode);
                if (node != null)
                {
                    note.Rows = TConverting.ToInt(node.InnerText);
                }

                node = XMLFuncs.FindNode("note", childNode);
                if (node != null)
                {
                    note.NoteText = node.InnerText;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6194, "A problem occurred loading a note from XML.", ex, AlertHandler.AlertSign.ErrorSign);
            }

            return note;
        }

        /// <summary>
        /// Appends a "note" element under aNotesNode and writes every field as its own child
        /// element, whether or not the field was set.
        /// </summary>
        public void SaveToXML(XmlDocument aXMLDoc, XmlNode aNotesNode)
        {
            XmlNode noteNode = XMLFuncs.AddNode(aNotesNode, aXMLDoc, "note", "");
            XMLFuncs.AddNode(noteNode, aXMLDoc, "recid", RecID.ToString());
            // The date is written with seconds and without a time zone, so any offset is lost.
            XMLFuncs.AddNode(noteNode, aXMLDoc, "entereddt", EnteredDT.ToString("yyyy-MM-ddTHH:mm:ss"));
            XMLFuncs.AddNode(noteNode, aXMLDoc, "enteredby", Enteredby);
            XMLFuncs.AddNode(noteNode, aXMLDoc, "customerid", CustomerID);
            XMLFuncs.AddNode(noteNode, aXMLDoc, "projectid", ProjectID.ToString());
            XMLFuncs.AddNode(noteNode, aXMLDoc, "jobid", JobID.ToString());
            XMLFuncs.AddNode(noteNode, aXMLDoc, "jobrecid", JobRecID.ToString());
            XMLFuncs.AddNode(noteNode, aXMLDoc, "row", Row.ToString());
            XMLFuncs.AddNode(noteNode, aXMLDoc, "rows", Rows.ToString());
            XMLFuncs.AddNode(noteNode, aXMLDoc, "note", NoteText);
        }

        /// <summary>
        /// Works as an upsert keyed on RecID. Errors from the lookup or the write are reported as
        /// alert 6195 and not rethrown, so NoteList.SaveToDB goes on to the next note.
        /// </summary>
        public void SaveToDB()
        {
            try
            {
                if (DoesNoteExistInDatabase())
                {
                    UpdateNoteInDB();
                }
                else
                {
                    InsertNoteIntoDB();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6195, "A problem occurred saving a note to the database", ex, AlertHandler.AlertSign.ErrorSign);
            }
        }

        /// <summary>
        /// Every value, integers included, goes in as a quoted literal after Sanitize. The column
        /// list and the order of the appended values must stay in step.
        /// </summary>
        private void InsertNoteIntoDB()
        {
            StringBuilder str = new StringBuilder();
            str.Append("INSERT INTO notes (recid,entereddt,enteredby,customerid,projectid,jobid,jobrecid,ROW,ROWS,note) VALUES (");
            str.Append("'" + DatabaseSQLite.Sanitize(RecID) + "',");
            str.Append("'" + DatabaseSQLite.Sanitize(EnteredDT) + "',");
            str.Append("'" + DatabaseSQLite.Sanitize(Enteredby) + "',");
            str.Append("'" + DatabaseSQLite.Sanitize(CustomerID) + "',");
            str.Append("'" + DatabaseSQLite.Sanitize(ProjectID) + "',");
            str.Append("'" + DatabaseSQLite.Sanitize(JobID) + "',");
            str.Append("'" + DatabaseSQLite.Sanitize(JobRecID) + "',");
            str.Append("'" + DatabaseSQLite.Sanitize(Row) + "',");
            str.Append("'" + DatabaseSQLite.Sanitize(Rows) + "',");
            str.Append("'" + DatabaseSQLite.Sanitize(NoteText) + "')");

            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, str.ToString());
        }

        /// <summary>
        /// RecID is not in the SET list because it is the WHERE key. Every other column is
        /// overwritten with the current property values.
        /// </summary>
        private void UpdateNoteInDB()
        {
            StringBuilder str = new StringBuilder();
            str.Append("UPDATE notes SET ");
            str.Append("entereddt = '" + DatabaseSQLite.Sanitize(EnteredDT) + "',");
            str.Append("enteredby = '" + DatabaseSQLite.Sanitize(Enteredby) + "',");
            str.Append("customerid = '" + DatabaseSQLite.Sanitize(CustomerID) + "',");
            str.Append("projectid = '" + DatabaseSQLite.Sanitize(ProjectID) + "',");
            str.Append("jobid = '" + DatabaseSQLite.Sanitize(JobID) + "',");
            str.Append("jobrecid = '" + DatabaseSQLite.Sanitize(JobRecID) + "',");
            str.Append("ROW = '" + DatabaseSQLite.Sanitize(Row) + "',");
            str.Append("ROWS = '" + DatabaseSQLite.Sanitize(Rows) + "',");
            str.Append("note = '" + DatabaseSQLite.Sanitize(NoteText) + "' ");
            str.Append("WHERE recid = '" + DatabaseSQLite.Sanitize(RecID) + "'");

            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, str.ToString());
        }

        private bool DoesNoteExistInDatabase()
        {
            //Because of a bug on Connect Server, some notes aren't added correctly. They all have their recid set to 0
            if (Enteredby == "oldserver" && RecID == 0)
            {
                // Returning false forces an insert, so each such note gets its own row instead of
                // overwriting the first existing row that has recid 0.
                return false;
            }

            string query = "SELECT COUNT(*) FROM notes WHERE recid = " + DatabaseSQLite.Sanitize(RecID);
            int result = DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, query);
            // Any matching row, even a duplicate recid, makes SaveToDB take the update path.
            return result > 0;
        }

        /// <summary>
        /// The column names must match those selected in NoteList.GetDataTable. A DBNull column
        /// leaves the field at its default, and every value is passed through ToString before it is
        /// converted.
        /// </summary>
        public static Note LoadFromDBRow(DataRow row)
        {
            Note note = new Note();

            object obj = row["recid"];
            if (obj != null && !(obj is DBNull))
            {
                note.RecID = TConverting.ToInt(obj.ToString());
            }

            obj = row["entereddt"];
            if (obj != null && !(obj is DBNull))
            {
                note.EnteredDT = TConverting.ToDateTime(obj.ToString());
            }

            obj = row["enteredby"];
            if (obj != null && !(obj is DBNull))
            {
                note.Enteredby = obj.ToString();
            }

            obj = row["customerid"];
            if (obj != null && !(obj is DBNull))
            {
                note.CustomerID = obj.ToString();
            }

            obj = row["projectid"];
            if (obj != null && !(obj is DBNull))
            {
                note.ProjectID = TConverting.ToInt(obj.ToString());
            }

            obj = row["jobid"];
            if (obj != null && !(obj is DBNull))
            {
                note.JobID = TConverting.ToInt(obj.ToString());
            }

            obj = row["jobrecid"];
            if (obj != null && !(obj is DBNull))
            {
                note.JobRecID = TConverting.ToInt(obj.ToString());
            }

            // The uppercase ROW and ROWS match the column names used in the SELECT, INSERT and
            // UPDATE statements.
            obj = row["ROW"];
            if (obj != null && !(obj is DBNull))
            {
                note.Row = TConverting.ToInt(obj.ToString());
            }

            obj = row["ROWS"];
            if (obj != null && !(obj is DBNull))
            {
                note.Rows = TConverting.ToInt(obj.ToString());
            }

            obj = row["note"];
            if (obj != null && !(obj is DBNull))
            {
                //Replace \nlf with <br /> 
                note.NoteText = FormatNoteText(obj.ToString());
            }

            return note;
        }

        private static string FormatNoteText(string text)
        {
            // "\r\n" is replaced before "\n" so a Windows line ending gives a single tag. For
            // example, "a\r\nb" becomes "a<br />b". In the other order, "a\r<br />b" would be
            // left.
            text = text.Replace("\r\n", "<br />").Replace("\n", "<br />");
            //Replace the marker (65533) with a quote - This replacement is done because the Bluetooth Printer and the SQLite.NET lib can't accept
            //qoutes in the parameters that are being passed into them. So if a quote is entered by HH, it is entered as 65533 into the DB
            //and replaced with a quote when loaded into Connect and passed to another method.
            return TextFuncs.ReplaceCharInString(text, 65533, "\"");
        }
    }
}
