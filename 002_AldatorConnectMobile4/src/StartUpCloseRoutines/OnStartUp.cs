/*
 * Runs the app's start-up sequence: sets up the cache, deletes the system database when a stored
 * flag asks for it, records the start time, checks the persisted app status and then writes a
 * setting-up status. Any exception raises an alert, and Processing.Complete runs in every case.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Java.IO;
using Java.Lang;
using Aldator.Common;
using Aldator.Connect.Common;
using Exception = System.Exception;

#nullable enable

namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
	public static class OnStartUp
	{
		private static DateTime m_timeConnectStarted;
		public static DateTime TimeConnectStarted => m_timeConnectStarted;
		
		public static void Go(Context context)
		{
			try
			{
				// Setup basic cache framework
				DataCacheManager.InitialCacheSetUp(context, true);
				
              	TConverting.GetCurrentDT();
				
				// Clears up system database if needed
				bool success = CheckIfSystemDatabaseDeletedIfNeeded();
				// A failed reset ends start-up here, so the start time and status are never
				// written, though the finally block still runs.
				if (!success) return;
				
				// If start-up returns early, TimeConnectStarted stays default(DateTime).
				m_timeConnectStarted = TConverting.GetCurrentDT();
				
				// Check persisted status (if Android closes the application)
				AppStatusManager.CheckStatusOnLogIn();

				// Write app status
				AppStatusManager.WriteStatusToPreferences(AppStatus.SettingUp);
			}
			catch (Exception e)
			{
				AlertHandler.SendAlert(5880, "A problem occurred starting up Connect Mobile", e );
			}
			finally
			{
				Processing.Complete();
			}
		}

		private static bool CheckIfSystemDatabaseDeletedIfNeeded()
		{
			try
			{
				if (TSharedPrefSetupBase.Local.ForceResetSystemDatabase)
				{
					TSetupBase.Database.SystemDatabase.DeleteDatabaseFile();
                	// The flag is cleared only after the delete succeeds, so a failed delete is
                	// retried on the next start.
                	TSharedPrefSetupBase.Local.ForceResetSystemDatabase = false;
				}
				return true;
			}
			catch (Exception e)
			{
                e.HandleException("Reseting system database failed. Please contact support.", "System database failure.", 4837);
				return false;
			}
		}
	}
	
	public class ProcessingArgs
	{
		public string? Message;
	}
}
