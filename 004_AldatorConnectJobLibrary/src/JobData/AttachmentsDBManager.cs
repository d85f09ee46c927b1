/*
 * Stores and reads job attachment records in the attachments table of the system SQLite database,
 * where rows are found by filename or grouped by jobid, and removes the matching files when
 * deleting. GetAttachment and GetAttachmentsForJob both turn rows into Attachment objects through
 * LoadFromRow. SaveAttachment counts rows with the same filename and then either updates that row
 * or inserts a new one. Every statement is built as SQL text, with each value passed through
 * DatabaseSQLite.Sanitize, and runs against the system database connection string. Several public
 * methods catch exceptions and raise a warning alert instead of throwing, so their callers get an
 * empty result or no change. SaveSignatureControlItems reads a job's signature attachments back
 * and writes them into the job's XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.JobData
{
    public static class AttachmentsDBManager
    {
        #region Delete

        /// <summary>
        /// Deletes each attachment's file first and then all of the job's rows in one statement;
        /// when the job has no attachments, nothing is touched. GetAttachmentsForJob returns an
        /// empty list rather than throwing when its query fails, so a failed read leads to nothing
        /// being deleted here.
        /// </summary>
        public static void DeleteAttachmentsAndFilesForJob(int jobID)
        {
            try
            {
                AttachmentList attachments = GetAttachmentsForJob(jobID);
                if (attachments.Count > 0)
                {
                    foreach (Attachment attachment in attachments)
                    {
                        attachment.DeleteFile();
                    }
                    // Rows are removed only after every file delete has returned; if any
                    // DeleteFile throws, control jumps to the catch and no rows are deleted.
                    DeleteAttachmentsForJob(jobID);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6312, "A problem occurred in DeleteAttachmentsAndFilesForJob", ex, ConnectEnums.AlertType.Warning);
            }
        }

        /// <summary>
        /// Removes each attachment's file and then its row by filename. Exceptions from DeleteFile
        /// are not caught here and stop the loop. A failed row delete is reported inside
        /// DeleteAttachment, and the loop continues.
        /// </summary>
        public static void DeleteAttachmentsAndFiles(List<Attachment> attachments)
        {
            foreach (Attachment attachment in attachments)
            {
                attachment.DeleteFile();
                DeleteAttachment(attachment.FileName);
            }
        }

        /// <summary>
        /// Removes every attachments row for the job without touching files. jobid is compared
        /// unquoted, as a number.
        /// </summary>
        public static void DeleteAttachmentsForJob(int jobID)
        {
            try
            {
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "DELETE FROM attachments WHERE jobid = " +
                                               Common.DatabaseSQLite.Sanitize(jobID));
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6317, "A problem occurred in DeleteAttachmentsForJob", ex, ConnectEnums.AlertType.Warning);
            }
        }

        /// <summary>
        /// Deletes rows by exact filename match; SaveAttachment uses the same key to choose between
        /// update and insert.
        /// </summary>
        public static void DeleteAttachment(string filename)
        {
            try
            {
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "DELETE FROM attachments WHERE filename = '" +
                                               DatabaseSQLite.Sanitize(filename) + "'");
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6316, "A problem occurred in DeleteAttachment", ex, ConnectEnums.AlertType.Warning);
            }
        }
        #endregion

        /// <summary>
        /// Returns null when no row has the filename; if several rows share it, only the first is
        /// loaded. Query failures are not caught here and reach the caller.
        /// </summary>
        public static Attachment GetAttachment(string filePath)
        {
            DataTable table =
                DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                                            "SELECT * FROM attachments WHERE filename = '" +
                                            DatabaseSQLite.Sanitize(filePath) + "'");
            Attachment attachment = null;
            if (table.Rows.Count > 0)
            {
                attachment = LoadFromRow(table.Rows[0]);
            }
            return attachment;
        }

        /// <summary>
        /// If the query or a row load fails, the alert is raised and the list is returned with only
        /// the rows added before the failure, so an empty list can mean either no attachments or an
        /// error.
        /// </summary>
        public static AttachmentList GetAttachmentsForJob(int jobID)
        {
            AttachmentList attachments = new AttachmentList();
            try
            {
                DataTable attachmentsTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                                                                    "SELECT * FROM attachments WHERE jobid = " +
                                                                    DatabaseSQLite.Sanitize(jobID));
                foreach (DataRow row in attachmentsTable.Rows)
                {
                    attachments.Add(LoadFromRow(row));
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6315, "A problem occurred in GetAttachmentsForJob", ex, ConnectEnums.AlertType.Warning);
            }
            return attachments;
        }

        private static Attachment LoadFromRow(DataRow row)
        {
            Attachment attachment = new Attachment();
            object oFileName = row["filename"];
            if (oFileName != null)
            {
                attachment.FileName = oFileName.ToString();
            }
            object oControlName = row["controlname"];
            if (oControlName != null)
            {
                attachment.ControlName = oControlName.ToString();
            }
            object oParentItem = row["parentitem"];
            if (oParentItem != null)
            {
                attachment.ParentItem = oParentItem.ToString();
            }
            object oDT = row["dt"];
            if (oDT != null)
            {
                attachment.DT = oDT.ToString().ToDateTime();
            }
            object oIsSketch = row["issketch"];
            if (oIsSketch != null)
            {
                attachment.IsSketch = oIsSketch.ToString().ToBoolean();
            }
            object oSendToServer = row["sendtoserver"];
            if (oSendToServer != null)
            {
                attachment.SendToServer = oSendToServer.ToString().ToBoolean();
            }
            object oDisplayInBaseListView = row["displayinbaselistview"];
            if (oDisplayInBaseListView != null)
            {
                attachment.DisplayInBaseListView = oDisplayInBaseListView.ToString().ToBoolean();
            }
            object oServerFileId = row["serverfileid"];
            if (oServerFileId != null)
            {
                attachment.ServerFileId = oServerFileId.ToString().ToInt();
            }
            object oFileNotes = row["filenotes"];
            if (oFileNotes != null)
            {
                attachment.FileNotes = oFileNotes.ToString();
            }
            object oIsSignature = row["issignature"];
            if (oIsSignature != null)
            {
                attachment.IsSignature = oIsSignature.ToString().ToBoolean();
            }
            object oNoSigReason = row["nosigreason"];
            if (oNoSigReason != null)
            {
                attachment.NoSigReason = oNoSigReason.ToString();
            }

            //GPS attributes
            object oGPSdt = row["gpsdt"];
            object oGPSLat = row["latitude"];
            object oGPSLon = row["longitude"];
            // A GPS reading is attached only when the time, latitude and longitude columns all
            // hold values. Otherwise GPSReading keeps its default, which fits the GPS columns that
            // InsertAttachment and UpdateAttachment write only when GPSReading is set.
            if (AreGPSDBColumnsValid(oGPSdt, oGPSLat, oGPSLon))
            {
                attachment.GPSReading = new Common.GPS.TGPSReading();
                attachment.GPSReading.ReadDT = oGPSdt.ToString().ToDateTime();
                attachment.GPSReading.Latitude = oGPSLat.ToString().ToDouble();
                attachment.GPSReading.Longitude = oGPSLon.ToString().ToDouble();
            }

            return attachment;
        }

        /// <summary>
        /// True only when all three values are neither null nor DBNull; one missing column drops
        /// the whole reading.
        /// </summary>
        private static bool AreGPSDBColumnsValid(object oGPSDT, object oGPSLat, object oGPSLon)
        {
            if (oGPSDT != null && !(oGPSDT is DBNull) &&
                oGPSLat != null && !(oGPSLat is DBNull) &&
                oGPSLon != null && !(oGPSLon is DBNull))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works as an upsert by filename. A row with the same filename is updated, which also
        /// moves it to the given jobID; otherwise a new row is inserted. Failures in the existence
        /// check or in the write are reported as a warning and not rethrown.
        /// </summary>
        public static void SaveAttachment(Attachment attachment, int jobID)
        {
            try
            {
                if (DoesAttachmentExistInDB(attachment.FileName))
                {
                    UpdateAttachment(attachment, jobID);
                }
                else
                {
                    InsertAttachment(attachment, jobID);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6314, "A problem occurred in SaveAttachment", ex, ConnectEnums.AlertType.Warning);
            }
        }

        /// <summary>
        /// Builds one UPDATE keyed on filename, with every value quoted as text, including the job
        /// ID and the flags. The GPS columns are set only when a reading is present, so an update
        /// without a reading keeps whatever GPS values the row already held.
        /// </summary>
        private static void UpdateAttachment(Attachment attachment, int jobID)
        {
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append("UPDATE attachments SET ");
            sqlQuery.Append("jobid = '" + DatabaseSQLite.Sanitize(jobID) + "',");
            sqlQuery.Append("controlname = '" + DatabaseSQLite.Sanitize(attachment.ControlName) + "',");
            sqlQuery.Append("parentitem = '" + DatabaseSQLite.Sanitize(attachment.ParentItem) + "',");
            sqlQuery.Append("dt = '" + DatabaseSQLite.Sanitize(attachment.DT) + "',");
            sqlQuery.Append("issketch = '" + DatabaseSQLite.Sanitize(attachment.IsSketch) + "',");
            sqlQuery.Append("issignature = '" + DatabaseSQLite.Sanitize(attachment.IsSignature) + "',");
            sqlQuery.Append("nosigreason = '" + DatabaseSQLite.Sanitize(attachment.NoSigReason) + "',");
            sqlQuery.Append("sendtoserver = '" + DatabaseSQLite.Sanitize(attachment.SendToServer) + "',");
            sqlQuery.Append("displayinbaselistview = '" + DatabaseSQLite.Sanitize(attachment.DisplayInBaseListView) + "',");
            sqlQuery.Append("serverfileid = '" + DatabaseSQLite.Sanitize(attachment.ServerFileId) + "',");
            // The trailing space instead of a comma after filenotes lets the WHERE clause follow
            // directly, or lets the GPS block add its own leading comma.
            sqlQuery.Append("filenotes = '" + DatabaseSQLite.Sanitize(attachment.FileNotes) + "' ");
            if (attachment.GPSReading != null)
            {
                sqlQuery.Append(",");
                sqlQuery.Append("gpsdt = '" + DatabaseSQLite.Sanitize(attachment.GPSReading.ReadDT) + "',");
                sqlQuery.Append("longitude = '" + DatabaseSQLite.Sanitize(attachment.GPSReading.Longitude) + "',");
                sqlQuery.Append("latitude = '" + DatabaseSQLite.Sanitize(attachment.GPSReading.Latitude) + "' ");
            }
            sqlQuery.Append("WHERE filename = '" + DatabaseSQLite.Sanitize(attachment.FileName) + "';");
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sqlQuery.ToString());
        }

        /// <summary>
        /// The column list and the VALUES list are built in the same order, so both GPS blocks must
        /// stay in step as gpsdt, longitude, latitude. Without a reading, those columns are left
        /// out of the insert.
        /// </summary>
        private static void InsertAttachment(Attachment attachment, int jobID)
        {
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append("INSERT INTO attachments (filename,jobid,controlname,parentitem,dt,issketch,sendtoserver,displayinbaselistview,serverfileid,filenotes,issignature,nosigreason");
            if (attachment.GPSReading != null)
            {
                sqlQuery.Append(",gpsdt,longitude,latitude");
            }
            sqlQuery.Append(") VALUES (");
            sqlQuery.Append("'" + DatabaseSQLite.Sanitize(attachment.FileName) + "',");
            sqlQuery.Append("'" + DatabaseSQLite.Sanitize(jobID) + "',");
            sqlQuery.Append("'" + DatabaseSQLite.Sanitize(attachment.ControlName) + "',");
            sqlQuery.Append("'" + DatabaseSQLite.Sanitize(attachment.ParentItem) + "',");
            sqlQuery.Append("'" + DatabaseSQLite.Sanitize(attachment.DT) + "',");
            sqlQuery.Append("'" + DatabaseSQLite.Sanitize(attachment.IsSketch) + "',");
            sqlQuery.Append("'" + DatabaseSQLite.Sanitize(attachment.SendToServer) + "',");
            sqlQuery.Append("'" + DatabaseSQLite.Sanitize(attachment.DisplayInBaseListView) + "',");
            sqlQuery.Append("'" + DatabaseSQLite.Sanitize(attachment.ServerFileId) + "',");
            sqlQuery.Append("'" + DatabaseSQLite.Sanitize(attachment.FileNotes) + "',");
            sqlQuery.Append("'" + DatabaseSQLite.Sanitize(attachment.IsSignature) + "',");
            sqlQuery.Append("'" + DatabaseSQLite.Sanitize(attachment.NoSigReason) + "'");
            if (attachment.GPSReading != null)
            {
                sqlQuery.Append(",");
                sqlQuery.Append("'" + DatabaseSQLite.Sanitize(attachment.GPSReading.ReadDT) + "',");
                sqlQuery.Append("'" + DatabaseSQLite.Sanitize(attachment.GPSReading.Longitude) + "',");
                sqlQuery.Append("'" + DatabaseSQLite.Sanitize(attachment.GPSReading.Latitude) + "'");
            }
            sqlQuery.Append(")");
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sqlQuery.ToString());
        }

        /// <summary>
        /// True when COUNT(*) for the filename is above zero; SaveAttachment uses this to pick
        /// update or insert.
        /// </summary>
        private static bool DoesAttachmentExistInDB(string filename)
        {
            return DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT COUNT(*) FROM attachments WHERE filename = '" + DatabaseSQLite.Sanitize(filename) + "'") > 0;
        }

        /// <summary>
        /// Saves each attachment under the same jobID, in list order. SaveAttachment catches its
        /// own errors, so one failed item does not stop the rest; the outer catch covers failures
        /// in the enumeration itself.
        /// </summary>
        public static void SaveAttachments(AttachmentList attachments, int jobID)
        {
            try
            {
                foreach (Attachment attachment in attachments)
                {
                    SaveAttachment(attachment, jobID);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6313, "A problem occurred in SaveAttachments", ex, ConnectEnums.AlertType.Warning);
            }
        }

        /// <summary>
        /// Deletes rows whose jobid is not among the given IDs, using a comma-separated NOT IN
        /// list. Example: IDs 4, 9 and 12 give DELETE FROM attachments WHERE jobid NOT IN (4,9,12).
        /// Files on disk are not removed, and exceptions are not caught here.
        /// </summary>
        public static void RemoveOrphanedRows(List<int> jobIDsCurrentlyInDB)
        {
            //First tot up a list of Job IDs that don't exist any more and delete all attachments linked to those IDs
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append("DELETE FROM attachments WHERE jobid NOT IN (");
            for (int count = 0; count < jobIDsCurrentlyInDB.Count; count++)
            {
                sqlQuery.Append(DatabaseSQLite.Sanitize(jobIDsCurrentlyInDB[count]));
                // A comma follows each ID except the last, so the list ends without a separator.
                if (count != jobIDsCurrentlyInDB.Count - 1)
                {
                    sqlQuery.Append(",");
                }
            }
            sqlQuery.Append(")");
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sqlQuery.ToString());
        }

        /// <summary>
        /// Empties the attachments table but leaves the attachment files in place.
        /// </summary>
        public static void ClearTable()
        {
            DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "DELETE FROM attachments");
        }

        /// <summary>
        /// Adds a signaturecontrols element under eJob, with one node for each signature attachment
        /// of the job; when the job has none, nothing is appended. Each node is built from the
        /// signature rebuilt from the attachment, with its filename set and its bitmap cleared
        /// before SaveXML. The control name and parent item are written into the same node.
        /// </summary>
        public static void SaveSignatureControlItems(XmlElement eJob, XmlDocument doc, int jobID)
        {
            List<Attachment> signatures = GetAttachmentsForJob(jobID).Where(t => t.IsSignature).ToList();
            if (signatures.Count > 0)
            {
                XmlElement sigControlsNode = doc.CreateElement("signaturecontrols");
                foreach (Attachment s in signatures)
                {
                    Signature sigData = JobLibrary.TemplateProcessing.TemplateSignature.GetSignatureFromAttachment(s);
                    sigData.FileName = s.FileName;
                    sigData.BitmapSignature = null;
                    XmlElement sigNode = sigData.SaveXML(doc);
                    XMLFuncs.WriteNode(doc, sigNode, "ctrlname", s.ControlName);
                    XMLFuncs.WriteNode(doc, sigNode, "parentitem", s.ParentItem);

                    sigControlsNode.AppendChild(sigNode);
                }
                eJob.AppendChild(sigControlsNode);
            }
            
        }
    }
}
