/*
 * Parses an administrator command received as message text and runs it on the device. The
 * constructor splits the text into a command name and comma-separated arguments. Run matches the
 * trimmed, lower-cased name to one handler, and replies to the sender when the name is unknown.
 * Handlers send logs or databases, reset data, or close screens after a ten-second notice. Several
 * reply with a confirmation only when ResponseRequired is set, but report failures whatever it is.
 */
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Widget;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common.DocumentPortal;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.Common.Support;

namespace Aldator.Connect.Common.UserMessages
{
    public class MessageCommand
    {
		#region Properties
		/// <summary>
		/// All four properties are set only in the constructor. Command keeps the caller's case and
		/// spacing, and Run normalises them.
		/// </summary>
		private string m_command;
		/// <summary>
		/// The command associated with the object.
		/// </summary>
		public string Command
		{
			get
			{
				return m_command;
			}
			private set
			{
				m_command = value;
			}
		}

		/// <summary>
		/// Stays null when the text has no brackets, which is why Args is checked for null before
		/// use.
		/// </summary>
		private List<string> m_args;
		/// <summary>
		/// Any arguement associated with the command.
		/// </summary>
		public List<string> Args
		{
			get
			{
				return m_args;
			}
			private set
			{
				m_args = value;
			}
		}

		private string m_sender;
		/// <summary>
		/// Who sent the message.
		/// </summary>
		public string Sender
		{
			get
			{
				return m_sender;
			}
			private set
			{
				m_sender = value;
			}
		}

		private bool m_responseRequired;
		public bool ResponseRequired
		{
			get
			{
				return m_responseRequired;
			}
			private set
			{
				m_responseRequired = value;
			}
		}

        #endregion Properties

        /// <summary>
        /// Text counts as having arguments only when it contains both '(' and ')'. Otherwise the
        /// whole text becomes Command.
        /// </summary>
        public MessageCommand(string rawText, string sender, bool responseRequired)
        {
            Sender = sender;
            ResponseRequired = responseRequired;
			if(AreArgumentsPresent(rawText))
			{
				ExtractArguments(rawText);
			}
			else
			{
				Command = rawText;
			}
        }

		/// <summary>
		/// Separate the arguments from the command.
		/// </summary>
		/// <param name="rawText">The unseparated command e.g. DeleteGroup("Group A", "Group B")</param>
		private void ExtractArguments(string rawText)
		{
			// Cuts at the first '('. For Cmd(a, ,b) the text after the bracket is "a, ,b)".
			// Dropping the last character leaves "a, ,b", the split gives a, a blank and b, and
			// the blank is discarded, leaving Args a and b.
			int separatorPos = rawText.IndexOf("(");
			Command = rawText.Substring(0, separatorPos);
            string args = rawText.Substring(separatorPos + 1);
			args = args.Trim();							//Remove whitespace on both sides
			args = args.Substring(0, args.Length - 1);  //Remove the closing bracket

			List<string> rawArgs = args.Split(',').ToList();
			rawArgs = rawArgs.Select(a => a.Trim()).ToList();			//Remove surrounding whitespace
            Args = rawArgs.Where(a => a.Length > 0).ToList();		//Create a new list discarding any blank entries.
		}

		private bool AreArgumentsPresent(string text)
		{
			if(text.Contains("(") && text.Contains(")"))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public void Run()
		{
		    // Matching ignores case and surrounding spaces, so " SendLog " runs SendLog.
		    string tidyCommand = Command.Trim().ToLower();
		    switch (tidyCommand)
			{
			    case "sendlog":
			        SendLog();
			        break;
			    case "sendandroidlog":
			        SendAndroidLog();
			        break;
			    case "clearportal":
			        ClearPortal();
			        break;
			    case "sendsystemdb":
			        SendSystemDB();
			        break;
			    case "sendjoblist":
			        SendJobList();
			        break;
			    case "clearsystemdb":
			        ClearSystemDB();
			        break;
			    case "resetjobs":
			        ResetJobs();
			        break;
			    case "resettemplates":
			        ResetTemplates();
			        break;
			    case "resetcompanydbs":
			        ResetCompanyDatabases();
			        break;
			    case "resetsettings":
			        ResetSettings();
			        break;
                case "resetstock":
                    ResetStock();
                    break;
                case "setjournalmode":
                    SetJournalMode();
                    break;
				// Unknown commands are always answered, regardless of ResponseRequired.
				default:
					Log.WriteLog("Unrecognised MessageCommand of [" + tidyCommand + "]", ELogType.Alert);
					SendUnrecognisedCommandReply( tidyCommand );
					break;
			}
		}

        private void ResetStock()
        {
            ResetStockReflection();
        }

        private void ResetStockReflection()
        {
            // Loads the stock routine by name from the JobLibrary assembly at run time. A missing
            // assembly, PartInProgressList type or ResetStockData method each sets its own failure
            // text.
            Assembly thisAssembly = ReflectionRoutines.GetAssembly("JobLibrary");
            ResetStockFeedback feedback = new ResetStockFeedback();
            // The setting defaults to true, so stock counts as enabled unless StockAvailable is
            // stored as false.
            if (!Settings.GetSettings("ResetStockReflection").GetSettingValueBoolean("StockAvailable", true))
            {
                feedback.WasStockReset = false;
                feedback.Feedback = "Could not reset stock - stock is not enabled.";
            }
            else if (thisAssembly != null)
            {
                Type type = ReflectionRoutines.GetType("PartInProgressList", thisAssembly);
                if (type != null)
                {
                    MethodInfo method = type.GetMethod("ResetStockData");
                    if (method != null)
                    {
                        // ResetStockData is static (invoked with no target) and is called until
                        // stock is reset or the reset is queued. tries runs from 0 to 5 with a
                        // 30-second sleep after each miss, including the last, so this makes up to
                        // six calls and blocks the thread for up to three minutes.
                        for (int tries=0; tries<=5; tries++)
                        {
                            feedback = (ResetStockFeedback)method.Invoke(null, new object[] {});
                            if (feedback.WasStockReset || (!feedback.WasStockReset && feedback.IsStockResetInQueue) )
                            {
                                break;
                            }
                            Thread.Sleep(30000);
                        }
                    }
                    else
                    {
                        feedback.WasStockReset = false;
                        feedback.Feedback = "Could not find a method with reflection.";
                    }
                }
                else
                {
                    feedback.WasStockReset = false;
                    feedback.Feedback = "Could not find a class with reflection.";
                }
            }
            else
            {
                feedback.WasStockReset = false;
                feedback.Feedback = "Could not find an assembly with reflection.";
            }

            // A queued reset leaves WasStockReset false, so it is reported even when no response
            // was requested.
            if (ResponseRequired || !feedback.WasStockReset)
            {
                SendResponse(feedback.Feedback);
            }
        }

		private void ResetSettings()
		{
			// Settings are cleared first and then refilled by a sync with the server.
			Settings.UpdateSettingClearBefore();
			BaseHttpFuncs.SynchronizeWithServer();
            if (ResponseRequired)
            {
                SendResponse();
            }
		}

		private void ResetCompanyDatabases()
		{
            string feedback;
            bool feedbackReceived = ResetCompanyDBs.ResetCompanyDatabases(out feedback);
            // A false return makes the feedback go back to the sender even when no response was
            // asked for.
            if (ResponseRequired || !feedbackReceived)
            {
                SendResponse(feedback);
            }
		}

		private void ResetTemplates()
		{
			Context currentContext = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
			// Only an activity that can close job screens is acted on. Otherwise the failure is
			// reported to the sender whatever ResponseRequired is.
			if(currentContext != null && currentContext is ICloseAllJobActivities && currentContext is Android.App.Activity)
			{
				Android.App.Activity activity = (Android.App.Activity)currentContext;
				ActivitySupport.RunOnActivityThread(activity, () =>
                {
                    Toast.MakeText(activity, "An administrator has sent a message to reset the templates. Any current jobs will close in 10 seconds and then the templates will be reset.", ToastLength.Long).Show();
                });
				// Sleeps the calling thread for ten seconds so the user can read the toast before
				// jobs close.
				Thread.Sleep(10000);
				// The flag is set before the screens close. The context is then read again because
				// the current screen may have changed during the wait.
				AppStorage.GetAppStorageInstance().ResetTemplatesFromServerRequired = true;
				currentContext = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
				if(currentContext != null && currentContext is ICloseAllJobActivities && currentContext is Android.App.Activity)
				{
				    ActivitySupport.RunOnActivityThread(activity, () =>
				    {
                        ((ICloseAllJobActivities)currentContext).CloseJobActivity(null);
				    });
				}
                if (ResponseRequired)
                {
                    SendResponse();
                }
			}
			else
			{
			    SendResponse("Could not reset the templates - please contact support");
			}
		}


        /// <summary>
        /// Follows the same steps as ResetTemplates, but sets ResetJobsFromServerRequired instead.
        /// </summary>
        private void ResetJobs()
        {
            Context currentContext = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
            if (currentContext != null && currentContext is ICloseAllJobActivities && currentContext is Android.App.Activity)
            {
                Android.App.Activity activity = (Android.App.Activity)currentContext;
                ActivitySupport.RunOnActivityThread(activity, () =>
                {
                    Toast.MakeText(activity, "An administrator has sent a message to reset the jobs. Any current jobs will close in 10 seconds and then the jobs will be reset.", ToastLength.Long).Show();
                });
                Thread.Sleep(10000);
                AppStorage.GetAppStorageInstance().ResetJobsFromServerRequired = true;
                currentContext = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
                if (currentContext != null && currentContext is ICloseAllJobActivities && currentContext is Android.App.Activity)
                {
                    ActivitySupport.RunOnActivityThread(activity, () =>
                    {
                        ((ICloseAllJobActivities)currentContext).CloseJobActivity(null);
                    });
                }
                if (ResponseRequired)
                {
                    SendResponse();
                }
            }
            else
            {
                SendResponse("Could not reset the templates - please contact support");
            }
        }


        private void ClearSystemDB()
        {
            // Runs on a thread of its own, so the ten-second wait does not block the caller of
            // Run.
            Thread messageThread = new Thread(ClearSystemDBThreaded);
            messageThread.Start();
        }

        private void ClearSystemDBThreaded()
        {
            Context currentContext = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
            // No reply is sent on success; only failure is reported.
            if (currentContext != null && currentContext is IForceLogOff && currentContext is Android.App.Activity)
            {
                Android.App.Activity activity = (Android.App.Activity)currentContext;
                ActivitySupport.RunOnActivityThread(activity, () =>
                {
                    Toast.MakeText(activity, "An administrator has sent a message to clear the system. Connect Mobile will close in 10 seconds and then the system will reset.", ToastLength.Long).Show();
                });
                Thread.Sleep(10000);
                currentContext = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
                if (currentContext != null && currentContext is IForceLogOff && currentContext is Android.App.Activity)
                {
                    activity = (Android.App.Activity)currentContext;
                    ActivitySupport.RunOnActivityThread(activity, () =>
                    {
                        // The log-off flag and reason are stored before ForceLogOff is called, all
                        // on the UI thread.
                        AppStorage.GetAppStorageInstance().ForceLogOffCalled = true;
                        AppStorage.GetAppStorageInstance().ForceLogOffStoredReason = AppStorage.ForceLogOffReason.SystemDBCleared;
                        ((IForceLogOff)currentContext).ForceLogOff(AppStorage.ForceLogOffReason.SystemDBCleared);
                    });
                }
            }
            else
            {
                SendResponse("Could not clear the system database - please contact support");
            }
        }

        private void SetJournalMode()
        {
            // Also runs on its own thread, for the same ten-second wait.
            Thread journalThread = new Thread(SetJournalModeThreaded);
            journalThread.Start();
        }

        private void SetJournalModeThreaded()
        {
            Context currentContext = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
            if (currentContext != null && currentContext is IForceLogOff && currentContext is Android.App.Activity)
            {
                Android.App.Activity activity = (Android.App.Activity)currentContext;
                ActivitySupport.RunOnActivityThread(activity, () =>
                {
                    Toast.MakeText(activity, "An administrator has sent a message to log out of Connect Mobile, then log back in again", ToastLength.Long).Show();
                });
                Thread.Sleep(10000);
                // Args[0] is stored as given under the JournalMode preference. With no arguments,
                // or no preferences manager, nothing is stored and nothing is reported.
                if (Args != null && Args.Count > 0)
                {
                    string journalVal = Args[0];
                    AppStorage appStorage = AppStorage.GetAppStorageInstance();
                    if (appStorage.SharedPreferencesManager != null)
                    {
                        appStorage.SharedPreferencesManager.PutString("JournalMode", journalVal);
                    }
                }
            }
            else
            {
                SendResponse("Could not clear the system database - please contact support");
            }
        }



		private void SendSystemDB()
		{
			SendDatabaseToServer doSend = new SendDatabaseToServer();
			doSend.SendDBToServer(false, false, true, false);
            if (ResponseRequired)
            {
                SendResponse();
            }
		}

		private void SendJobList()
		{
			// The job list routine is looked up by name. If the assembly, type or method is
			// missing, that step is skipped without a message, and the sync and reply still
			// happen.
			Assembly thisAssembly = ReflectionRoutines.GetAssembly("JobLibrary");
			if(thisAssembly != null)
			{
				Type type = ReflectionRoutines.GetType("JobList", thisAssembly);
				if(type != null)
				{
					MethodInfo method = type.GetMethod("SendJobListVerificationMessageIfNotPresent");
					if(method != null)
					{
						method.Invoke(null, new object[]{});
					}
				}
			}
			BaseHttpFuncs.SynchronizeWithServer();
            if (ResponseRequired)
            {
                SendResponse();
            }
		}

		private void ClearPortal()
		{
			ResetPortalData.Reset();
            if (ResponseRequired)
            {
                SendResponse();
            }
		}

		private void SendAndroidLog()
		{
			// Reads and sends the Android log without showing message boxes.
			SendAndroidLog doLog = new SendAndroidLog(false);
			doLog.ReadAndSendAndroidLog(false);
            if (ResponseRequired)
            {
                SendResponse();
            }
		}

        /// <summary>
        /// For Command Cmd with Args a and b, the text ends "Cmd with arguments (a, b)".
        /// </summary>
        private void SendResponse()
        {
            string responseText = "Processsed message command " + Command;
            if (Args != null && Args.Count > 0)
            {
                 responseText += GetArgsString();
            }
            SendResponse(responseText);
        }

        private void SendResponse(string message)
        {
            NewMessage newMessage = new NewMessage();
            newMessage.To = Sender;
            newMessage.EnteredDT = TConverting.GetCurrentDT();
            newMessage.MessageText = message;
            newMessage.SendToServer(false);
        }

        private string GetArgsString()
        {
            StringBuilder args = new StringBuilder();
            args.Append(" with argument");
            // A single argument gives " with argument (a)", with no plural s.
            if (Args.Count > 1)
            {
                args.Append("s");
            }
            args.Append(" (");
            for (int i = 0; i < Args.Count; i++)
            {
                args.Append(Args[i]);
                if (i < (Args.Count - 1))
                {
                    args.Append(", ");
                }
            }
            args.Append(")");
            return args.ToString();
        }

		private void SendLog()
		{
            // Args[0], if present, picks the day whose log is sent.
            DateTime logDT = GetLogDateTime();  
			SendLogManagerBase logManager = new SendLogManagerBase(); 
            logManager.DisplayMessages = false;
            logManager.SendLog(logDT);
            if (ResponseRequired)
            {
                SendResponse();
            }
		}

        private DateTime GetLogDateTime()
        {
            DateTime dt = TConverting.GetCurrentDT();
            try
            {
                if ((Args != null) && (Args.Count > 0))
                {
                    // Expects day.month.year separated by dots. A parsed value falls at midnight,
                    // while the fallback keeps the current time of day. Fewer than three parts, or
                    // an invalid date, throws; that is logged and leaves the current time in
                    // place.
                    string[] dtAsArray = Args[0].Split('.');
                    int day = TConverting.ToInt(dtAsArray[0]);
                    int month = Aldator.Common.TConverting.ToInt(dtAsArray[1]);
                    int year = Aldator.Common.TConverting.ToInt(dtAsArray[2]);
                    dt = new DateTime(year, month, day);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("A problem occurred getting the date time for the log", ELogType.Alert);
                Log.WriteErrorLog(ex);
            }
            return dt;
        }

        /// <summary>
        /// Quotes the normalised command (trimmed and lower case), not the original text.
        /// </summary>
        private void SendUnrecognisedCommandReply(string tidyCommand)
        {
            NewMessage response = new NewMessage();
            response.To = Sender;
            response.EnteredDT = TConverting.GetCurrentDT();
            response.MessageText = "Unrecognised command of [" + tidyCommand + "]";
            response.SendToServer(false);
        }


    }
}
