/*
 * Runs the lsof and ps commands and saves their output as lsof.adb and pid.adb in the app's files
 * folder, after deleting earlier .adb files. A toast reports success or failure, and failures are
 * also written to the error log.
 */
using Android.Content;
using Android.Widget;
using System;
using System.IO;
using Aldator.Common;
using Aldator.Connect.Common;
using Java.Lang;

namespace Aldator.ConnectMobile4.Support
	{
	public static class ADBCommandRunner
		{
		/// <summary>
		/// Starts the command as a native process and returns everything it wrote to standard
		/// output.
		/// </summary>
		public static string RunCommand(string command)
			{
			using (Process p = Java.Lang.Runtime.GetRuntime().Exec(command))
				{
				return (new StreamReader(p.InputStream)).ReadToEnd();
				}
			}

		public static void WriteCommand(string command, string fileName)
			{
			using (TextWriter tw = new StreamWriter(TSetupBase.Dirs.FilesFolder + TDirectoriesBase.FileSep + fileName))
				{
				tw.Write(command);
				tw.Close();
				}
			}

		public static void ClearExistingResults()
			{
			string[] filePaths = Directory.GetFiles(TSetupBase.Dirs.FilesFolder);
			foreach (var path in filePaths)
				{
				// Case-insensitive extension match, so "LSOF.ADB" matches too. The length check
				// keeps Substring in range for short paths.
				if (path.Length > 4 && path.Substring(path.Length - 4).ToLower() == ".adb")
					{
					File.Delete(path);
					}
				}
			}
		}

	public static class LogOpenFiles
		{
		public static void Run(Context context)
			{
			try
				{
				ADBCommandRunner.ClearExistingResults();
				// The output is captured before any file is written, so a failing command leaves
				// no new .adb files.
				string lsofResult = ADBCommandRunner.RunCommand("lsof");
				string psResult = ADBCommandRunner.RunCommand("ps");
				ADBCommandRunner.WriteCommand(lsofResult, "lsof.adb");
				ADBCommandRunner.WriteCommand(psResult, "pid.adb");
				Toast.MakeText(context, "Open Files Logged", ToastLength.Long).Show();
				}
			catch (System.Exception ex)
				{
				Toast.MakeText(context, "A problem occurred logging the open files.", ToastLength.Long).Show();
				Aldator.Common.Log.WriteLog("A problem occurred logging the open files.", ELogType.lcError);
				Aldator.Common.Log.WriteErrorLog(ex);
				}
			}
		}
	}
