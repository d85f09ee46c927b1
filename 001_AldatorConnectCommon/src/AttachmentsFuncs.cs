/*
 * Manages attachment files on disk and hands them to the server upload queue. A source file is
 * copied into the attachments folder under a unique name, built from its cleaned name plus a GUID.
 * Paths travel as comma-separated lists, which the two ConvertFilesList overloads split and join.
 * Sending walks each AttachmentObject, prefixes bare names with the attachments folder, and queues
 * each existing file in the database file queue with its job id and description; deletion resolves
 * names the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.Common
{
	public class AttachmentsFuncs
	{
		/// <summary>
		/// Function for sending attachments after job entry 
		/// </summary>
		/// <param name="sFileToSend"></param>
		/// <param name="aJobId"></param>
		public static void SendAttachments(IEnumerable<AttachmentObject> sFileToSend, int aJobId, bool areFilesCompressed)
		{
			// Any exception is alerted at level 3 and swallowed, so callers never see a failure.
			// Because the whole loop runs inside this one try, a failure on one file also skips
			// the files after it.
			try
			{
				SendAttachmentsToServer(sFileToSend, aJobId, areFilesCompressed);
			}
			catch (Exception ex)
			{
				String statement = string.Format("Error during sending attachments");
				AlertHandler.SendAlert(AlertLevel.Lev3, Alerts.FILEMANAGER_ALERT, statement, ex);
			}
		}

		/// <summary>
		/// Each file has its own try, so a failed delete is logged and the remaining files are
		/// still attempted.
		/// </summary>
		public static void DeleteAttachments(List<string> sFilesToDelete)
		{
			foreach (var sFileToDelete in sFilesToDelete)
			{
				try
				{
					string fullPath = sFileToDelete;

					if (!fullPath.Contains(TSetupBase.Dirs.AttachmentsFolder_))
					{
						// A name that does not already contain the attachments folder string is
						// joined to it directly, with no separator added: 'a.jpg' becomes
						// AttachmentsFolder_ + 'a.jpg'.
						fullPath = TSetupBase.Dirs.AttachmentsFolder_ + fullPath;
					}

					File.Delete(fullPath);
				}
				catch (Exception ex)
				{
					Log.WriteLog("Could not delete attachment [" + sFileToDelete + ". Details: " + ex.Message, ELogType.AlertLog);
				}
			}
		}

		/// <summary>
		/// Splits on commas and drops empty entries, so 'a,,b,' gives [a, b]; a null string makes
		/// Split throw.
		/// </summary>
		public static List<string> ConvertFilesList(string aFilesList)
		{
			var sFilesToSend = new List<string>();
			string[] filesToSend = aFilesList.Split(',');
			foreach (string fileToSend in filesToSend)
			{
				if (fileToSend != "")
				{
					sFilesToSend.Add(fileToSend);
				}
			}
			return sFilesToSend;
		}

		/// <summary>
		/// Joins names with commas, and null gives an empty string. A comma is added only once ret
		/// is non-empty, so leading empty names vanish (["", "b"] gives "b") while inner ones
		/// remain (["a", "", "b"] gives "a,,b"); the string overload then drops them when
		/// splitting.
		/// </summary>
		public static string ConvertFilesList(IEnumerable<string> aFilesList)
		{
			if (aFilesList == null)
			{
				return "";
			}

			string ret = string.Empty;
			foreach (var s in aFilesList)
			{
				if (ret != "")
				{
					ret += ",";
				}
				ret += s;
			}
			return ret;
		}

		/// <summary>
		/// Builds a full path in the attachments folder. Parentheses and spaces in the base name
		/// become underscores, followed by an underscore, a new GUID and the original extension.
		/// Example: 'My (1).jpg' gives AttachmentsFolder_ + 'My__1__' + GUID + '.jpg'.
		/// </summary>
		public static String GetNameForAttachmentFile(String aOriginalName)
		{
			var extension = Path.GetExtension(aOriginalName);
			String ret = TSetupBase.Dirs.AttachmentsFolder_ +
						Path.GetFileNameWithoutExtension(aOriginalName).Replace("(", "_").Replace(")", "_").Replace(" ", "_") + "_" +
						Guid.NewGuid() + extension;

			return ret;
		}

		/// <summary>
		/// Picks an unused name in the attachments folder, copies the file there and returns the
		/// new path through the out parameter. A new name is generated while a file with the
		/// current one exists, and the counter throws TConnectException once it has passed 1000. A
		/// false result from CopyFileSafe also becomes a TConnectException.
		/// </summary>
		public static void CopyFileToAttachmentFolder(string originalPath, out String attachmentFolderFilePath)
		{
			attachmentFolderFilePath = GetNameForAttachmentFile(originalPath);
			int c = 0;
			while (File.Exists(attachmentFolderFilePath))
			{
				attachmentFolderFilePath = GetNameForAttachmentFile(originalPath);
				if (c++ > 1000)
				{
					String errorMessage = "Infinite loop (while) in CopyFileToAttachmentFolder";
					throw new TConnectException(5136, errorMessage);
				}
			}
			if (!Aldator.Common.IOFuncs.CopyFileSafe(originalPath, attachmentFolderFilePath, false))
			{
				throw new TConnectException(5157, "A problem occurred copying a file to be sent to the server");
			}
		}
		
		/// <summary>
		/// Sends files in enumeration order; an exception from one file ends the loop.
		/// </summary>
		public static void SendAttachmentsToServer(IEnumerable<AttachmentObject> aFilesToSend, int aJobID, bool areFilesCompressed)
		{
			foreach (var f in aFilesToSend)
			{
				SendAttachmentToServer(f.FileToSend, aJobID, areFilesCompressed, f.Description);
			}
		}

		/// <summary>
		/// Resolves bare names the same way as DeleteAttachments, so paths from
		/// GetNameForAttachmentFile, which already contain the folder, pass through unchanged.
		/// </summary>
		public static void SendAttachmentToServer(string aFileToSend, int aJobID, bool isFileCompressed, string description)
		{
			string fullPath = aFileToSend;

			if (!fullPath.Contains(TSetupBase.Dirs.AttachmentsFolder_))
			{
				fullPath = TSetupBase.Dirs.AttachmentsFolder_ + fullPath;
			}

			SendAttachmentToServerFullPath(fullPath, aJobID, isFileCompressed, description);
		}

		public static void SendAttachmentToServerFullPath(string fullPath, int aJobID, bool isFileCompressed, string description)
		{
			if (File.Exists(fullPath))
			{
				// Negative job ids are sent as 0.
				string job = aJobID >= 0 ? aJobID.ToString() : "0";

				// Only queues the file in the database upload queue; sending happens later. The
				// description goes into the query string URL encoded.
				Aldator.Connect.Common.ServerCommunication.BaseHttpFuncs.AddMessageToDBFileQueue(fullPath, "attachment", false,
					string.Format("&job={0}&atdescription={1}", job, Uri.EscapeDataString(description ?? "")), description);
			}
			else
			{
				// A missing file is only logged and nothing is thrown, so the caller cannot tell
				// that it was skipped.
				Log.WriteLog("Unable to add file: [" + fullPath + "] to attachments because it doesn't exists",
					ELogType.ErrorLog);
			}
		}
	}


	/// <summary>
	/// Holds one file name fixed at construction; the parameterless constructor leaves it as an
	/// empty string.
	/// </summary>
	public class PictureInfo
    {
        private readonly string m_FileNameHH = "";
        public PictureInfo()
        {
        }

        public PictureInfo(string aFileName)
        {
            m_FileNameHH = aFileName;
        }

        /// <summary>
        /// File name with HH extension. Used for send to Server
        /// </summary>
        public string FileNameHH
        {
            get
            {
                return m_FileNameHH;
            }
        }
    }

	/// <summary>
	/// Pairs a file, given as a bare name or as a path containing the attachments folder, with the
	/// description queued along with it.
	/// </summary>
	public class AttachmentObject
	{
		public string FileToSend { get; set; }
		public string Description { get; set; }
	}
}
