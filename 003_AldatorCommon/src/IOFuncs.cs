/*
 * File-system helpers that wrap System.IO calls so common failures are written to the log instead
 * of thrown. The deletion and copy helpers catch the documented System.IO exception types one by
 * one and log each; exceptions of other types still propagate. MoveFileSafe is built from
 * CopyFileSafe and DeleteFileSafe, and GetDirectorySize recurses through subfolders with a depth
 * limit. The file-name helpers work on strings only and never touch the disk.
 */
using System;
using System.IO;

namespace Aldator.Common
{	
	public class IOFuncs
	{	
		/// <summary>
		/// Only '/' is treated as a separator: "a/b/c.txt" gives "c.txt", a path ending in '/'
		/// gives "", and a path without '/' is returned unchanged.
		/// </summary>
		public static string RemoveDirectoryFromFileName(string fullPath)
		{
			string separator = "/";
			if(!fullPath.Contains(separator))
				return fullPath;
			var index = fullPath.LastIndexOf(separator) + 1;
			if(index ==(fullPath.Length))
				return "";
			return fullPath.Substring(index);
		}
		
		public static string GetUniqueFileName(string baseFileName)
		{
			return GetUniqueFileName(baseFileName, -1);
		}
		public static string GetUniqueFileName(string baseFileName, int jobID)
		{			
			string uniqueName = Guid.NewGuid().ToString();
			
			// The split is at the first '.', and the extension keeps its dot, so "photo.jpg" with
			// jobID 7 becomes "photo_<guid>_7_.jpg" and "a.tar.gz" keeps ".tar.gz" whole. A jobID
			// of -1, as passed by the one-argument overload, leaves the job part out.
			if(baseFileName.Contains("."))
			{
				string fileName = baseFileName.Substring(0, baseFileName.IndexOf("."));
				string extension = baseFileName.Substring(baseFileName.IndexOf("."));
				
				if(jobID == -1)
					return (fileName + "_" + uniqueName + "_" + extension);
				else
					return (fileName + "_" + uniqueName + "_" + jobID.ToString() + "_" + extension);
			}
			
			if(jobID == -1)
				return baseFileName + "_" + uniqueName;
			else
				return baseFileName + "_" + uniqueName + "_" + jobID.ToString();
		}


        public static bool IsFileJpg(string path)
        {
            bool result = false;
            try
            {
                // Compares the text after the last '.' with "jpg", ignoring case; with no dot,
                // LastIndexOf gives -1, so the whole path is compared. A null path throws here, is
                // logged, and returns false.
                if (path.Substring(path.LastIndexOf(".") + 1).ToLower() == "jpg")
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("An error occurred detecting whether file [" + path + "] is a jpg.", ELogType.ERROR);
                Log.WriteErrorLog(ex);
                result = false;
            }
            return result;
        }

		public static void DeleteDirectorySafe(string aDirectoryName, bool aRecursive)
		{
			try
			{
				// Existence is checked first, so a missing directory is a silent no-op.
				// DirectoryNotFoundException and PathTooLongException are caught ahead of
				// IOException, their base type, as C# requires for them to be reachable.
				if(System.IO.Directory.Exists(aDirectoryName) == true)
				{
					System.IO.Directory.Delete(aDirectoryName, aRecursive);
				}
			}
			catch(UnauthorizedAccessException e)
			{
				Log.WriteErrorLog(e);
			}
			catch(ArgumentException e)
			{
				Log.WriteErrorLog(e);
			}
			catch(PathTooLongException e)
			{
				Log.WriteErrorLog(e);
			}
			catch(DirectoryNotFoundException e)
			{
				Log.WriteErrorLog(e);
			}
			catch(IOException e)
			{
				Log.WriteErrorLog(e);
			}
			catch(NotSupportedException e)
			{
				Log.WriteErrorLog(e);
			}
		}
		
		public static void DeleteFileSafe(string sFileName)
		{
			try
			{
                // Same pattern as DeleteDirectorySafe: nothing happens when the file is absent,
                // and the listed exceptions are logged and swallowed.
                if (File.Exists(sFileName) == true)
				{
					File.Delete(sFileName);
				}
			}
			catch(UnauthorizedAccessException e)
			{
				Log.WriteErrorLog(e);
			}
			catch(ArgumentException e)
			{
				Log.WriteErrorLog(e);
			}
			catch(PathTooLongException e)
			{
				Log.WriteErrorLog(e);
			}
			catch(DirectoryNotFoundException e)
			{
				Log.WriteErrorLog(e);
			}
			catch(IOException e)
			{
				Log.WriteErrorLog(e);
			}
			catch(NotSupportedException e)
			{
				Log.WriteErrorLog(e);
			}
		}	
		
		public static bool CopyFileSafe(string aSource, string aDestination, bool aOverWrite)
		{
			try
			{
                File.Copy(aSource, aDestination, aOverWrite);
			}
			catch(UnauthorizedAccessException e)
			{
				Log.WriteErrorLog(e);
			}
			catch(ArgumentException e)
			{
				Log.WriteErrorLog(e);
			}
			catch(PathTooLongException e)
			{
				Log.WriteErrorLog(e);
			}
			catch(DirectoryNotFoundException e)
			{
				Log.WriteErrorLog(e);
			}
			catch(FileNotFoundException e)
			{
				Log.WriteErrorLog(e);
			}
			catch(IOException e)
			{
				Log.WriteErrorLog(e);
			}
			catch(NotSupportedException e)
			{
				Log.WriteErrorLog(e);
			}

            // The result reflects only whether the destination exists afterwards. A copy that
            // failed because the destination was already there with overwrite off still returns
            // true.
            if (File.Exists(aDestination) == true)
				 return true;
			else
				return false;
		}

		/// <summary>
		/// The source is deleted whenever CopyFileSafe reports the destination exists; with overwrite
		/// off, a pre-existing destination leaves the source in place.
		/// </summary>
		public static void MoveFileSafe(string aSource, string aDestination, bool aOverWrite)
		{
			if(!aOverWrite && File.Exists(aDestination) == true)
				return;
			// The source is deleted only after the copy step; if the copy threw and left no
			// destination file, CopyFileSafe returns false and the source stays.
			if(CopyFileSafe(aSource, aDestination, aOverWrite) == true)
				DeleteFileSafe(aSource);
		}		
		
		public static long GetDirectorySize_kB(string aDirectory)
		{
			// Integer division truncates, so 2047 bytes report as 1 kB and anything under 1024
			// bytes as 0.
			return GetDirectorySize(aDirectory) / 1024;
		}

		public static long GetDirectorySize(string aDirectory)
		{
			return GetDirectorySize(aDirectory, 0);
		}

		private static long GetDirectorySize(string aDirectory, int iIteration)
		{
			long  sDirectorySize = 0;

			// iIteration counts nesting depth, not files; more than 200 levels below the starting
			// directory throws instead of recursing further.
			if(iIteration > 200)
				throw new Exception("Stack Overflow in GetDirectorySize, aDirectory=[" + aDirectory + "]");

			// A missing directory contributes 0. Only file lengths are summed, and exceptions from
			// GetFiles, GetDirectories or FileInfo propagate to the caller.
			if(System.IO.Directory.Exists(aDirectory) == true)
			{
				string[]  sFiles = System.IO.Directory.GetFiles(aDirectory, "*.*");

				foreach(string sFile in sFiles)
				{
					System.IO.FileInfo	oFile = new System.IO.FileInfo(sFile);

					sDirectorySize += oFile.Length;
				}

				string[]  sDirectories = System.IO.Directory.GetDirectories(aDirectory);

				foreach(string sSubDirectory in sDirectories)
				{
					sDirectorySize += GetDirectorySize(sSubDirectory, iIteration + 1);
				}
			}
			return sDirectorySize;
		}
		
		public static void DeleteAllFilesInDirectorySafe(string aDirectoryToBeCleared)
		{        
			if(Directory.Exists(aDirectoryToBeCleared) == true)
			{
				// Only files directly in the folder are removed and subfolders stay. Each file
				// goes through DeleteFileSafe, so one failure does not stop the rest.
				foreach(string path in Directory.GetFiles(aDirectoryToBeCleared))
				{
					IOFuncs.DeleteFileSafe(path);
				}
			}
		}
		
		public static void DeleteDirectory(string fullPath)
		{
			try
			{
				// Subfolders are removed with the non-recursive Directory.Delete, which throws
				// IOException for a non-empty folder. Any exception ends the method in the catch
				// with a log entry, leaving whatever was not yet deleted.
				foreach(string fileName in Directory.GetFiles(fullPath))
					File.Delete(fileName);
				foreach(string folderName in Directory.GetDirectories(fullPath))
					Directory.Delete(folderName);
			
				Directory.Delete(fullPath);
			}
			catch(Exception e)
			{
				Log.WriteLog("Could not delete directory [" + fullPath + "]. Details: " + e.Message, ELogType.DATA);
			}
		}
	}
}
