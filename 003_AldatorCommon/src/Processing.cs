/*
 * Manages one app-wide progress indicator through static state: Setup opens it, Update changes its
 * text and Complete closes it, so calls are expected in that order. Setup either creates an alert
 * dialog on a target activity or registers an IProcessingOverride that receives the messages
 * instead, and while processing is enabled further Setup calls return early. Update and Complete
 * touch the UI only when the target activity is the top activity of one of the app's tasks, unless
 * told to ignore that check. All dialog work is posted to that activity's UI thread.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Aldator.Common.DataStorage;

namespace Aldator.Common
{
	public static class Processing
	{
        /// <summary>
        /// When set, Update sends messages here and Setup creates no dialog.
        /// </summary>
        private static IProcessingOverride m_processingOverride = null;
        /// <summary>
        /// True between Setup and Complete; it gates Update and makes repeated Setup calls do
        /// nothing.
        /// </summary>
        private static bool m_isProcessingEnabled = false;
		private static AlertDialog m_progressDialog;
        private static Activity m_displayActivity;
        private static string m_currentTitle = "";
        private const string DEFAULT_TITLE = "Processing";
        /// <summary>
        /// Counts consecutive AddLine updates, from 0 to 3, to animate trailing dots on the title.
        /// </summary>
        private static int m_dotCounter = 0;

        /// <summary>
        /// Setup arguments named for the process that starts the session; like the counts the
        /// other callers pass, Setup does not use the value.
        /// </summary>
        public static class EProcess
        {
            public const int LogOut = 3;
        }

        public static class ECancelType
        {
            public const int CancelButton = 3;
        }

        /// <summary>
        /// A null or empty title is replaced by the default and stored, so later calls return the
        /// same value.
        /// </summary>
        private static string GetTitle()
        {
            if (m_currentTitle == null || m_currentTitle == "")
            {
                m_currentTitle = DEFAULT_TITLE;
            }
            return m_currentTitle;
        }

        public static void Update(string aMessage)
        {
            Update(aMessage, ELogType.OTHER);
        }

        public static void Update(string aMessage, ELogType aLogType)
        {
            Update(aMessage, aLogType, false);
        }

        public static void Update(string aMessage, ELogType aLogType, bool ignoreIsRunning)
        {
            try
            {
                // Only messages that begin with a dot are written to the log; all others are
                // displayed without logging.
                if (aMessage.Length > 0 && aMessage[0] == '.')
                    Log.WriteLog("Processing update: [" + aMessage + "]", aLogType);

                if (!m_isProcessingEnabled)
                    return;

                if (m_displayActivity == null)
                    return;

                // The running check matches the activity's class name against the top activities
                // of the app's tasks; ignoreIsRunning skips that lookup.
                if (ignoreIsRunning || IsActivityRunning(m_displayActivity))
                {
                    ActivitySupport.RunOnActivityThread(m_displayActivity, delegate
                    {
                        try
                        {
                            if (m_processingOverride != null)
                            {
                                m_processingOverride.DisplayMessage(aMessage);
                            }
                            else if (m_progressDialog != null)
                            {
                                // AddLine updates only animate the title and leave the message
                                // unchanged. With the title "Processing", successive calls show
                                // "Processing.", "Processing..", "Processing..." and then plain
                                // "Processing", as the counter reaches 4 and resets to 0.
                                if (aLogType == ELogType.AddLine)
                                {
                                    m_dotCounter++;
                                    if (m_dotCounter == 4)
                                    {
                                        m_progressDialog.SetTitle(GetTitle());
                                        m_dotCounter = 0;
                                    }
                                    else
                                    {
                                        StringBuilder dots = new StringBuilder(GetTitle());
                                        for (int i = 0; i < m_dotCounter; i++)
                                        {
                                            dots.Append(".");
                                        }
                                        m_progressDialog.SetTitle(dots.ToString());
                                    }
                                }
                                else
                                {
                                    // Any other log type replaces the message and restarts the dot
                                    // cycle.
                                    m_progressDialog.SetTitle(GetTitle());
                                    m_progressDialog.SetMessage(aMessage);
                                    m_dotCounter = 0;
                                }

                                m_progressDialog.Show();
                            }
                        }
                        catch (Exception exUiThread)
                        {
                            Log.WriteLog("Exception in Log.Update (on GUI thread): " + exUiThread.Message, ELogType.ERROR);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("Exception in Log.Update: " + ex.Message, ELogType.ERROR);
            }
        }

        /// <summary>
        /// A non-empty title is kept for this session because the call below passes false, so the
        /// default is not restored.
        /// </summary>
        public static void Setup(int aUpdateCount, string title)
        {
            if (title != null && title != "")
                m_currentTitle = title;
            Setup(aUpdateCount, false);
        }

        /// <summary>
        /// Passing true resets the title to the default before the dialog opens.
        /// </summary>
        public static void Setup(int aUpdateCount)
        {
            Setup(aUpdateCount, true);
        }

        public static void Setup(int aUpdateCount, bool revertToDefaultTitle)
        {
            Setup(aUpdateCount, revertToDefaultTitle, false);
        }

        /// <summary>
        /// With no displayActivity the current context is cast to Activity, so a context of another
        /// kind throws and is only logged.
        /// </summary>
        public static void Setup(int aUpdateCount, bool revertToDefaultTitle, bool ignoreIsRunning, Activity displayActivity = null)
        {
            try
            {
                Log.WriteLog("Starting Processing Setup", ELogType.DATA);
                if (m_isProcessingEnabled)
                    return;
                if (m_processingOverride != null)
                    return;
                if (revertToDefaultTitle)
                    m_currentTitle = DEFAULT_TITLE;
                // The flag is set before the activity is checked, so it stays true even when the
                // code below returns without a dialog; only Complete clears it.
                m_isProcessingEnabled = true;
                if (displayActivity == null)
                    m_displayActivity = (Activity)AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
                else
                    m_displayActivity = displayActivity;

                if (m_displayActivity == null || AndroidSystemFuncs.IsActivityDisposed(m_displayActivity))
                    return;

                if (ignoreIsRunning || IsActivityRunning(m_displayActivity))
                {
                    ActivitySupport.RunOnActivityThread(m_displayActivity, delegate
                    {
                        try
                        {
                            Log.WriteLog("Starting Processing Setup UI Thread", ELogType.DATA);
                            // The dialog is created without buttons, and Complete hides and
                            // dismisses it.
                            m_progressDialog = new AlertDialog.Builder(m_displayActivity).Create();
                            m_progressDialog.SetTitle(GetTitle() + "...");
                            m_progressDialog.Show();
                        }
                        catch (Exception exUiThread)
                        {
                            Log.WriteLog("Exception in Log.Setup (on GUI thread): " + exUiThread.Message, ELogType.ERROR);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("Exception in Log.Setup: " + ex.Message, ELogType.ERROR);
            }
        }

        /// <summary>
        /// Registers an override instead of a dialog; the call is ignored while processing is
        /// already enabled, and Complete clears the override.
        /// </summary>
        public static void Setup(IProcessingOverride processingOverride)
        {
            if (m_isProcessingEnabled)
                return;
            m_processingOverride = processingOverride;
            m_isProcessingEnabled = true;
            m_displayActivity = (Activity)AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
        }

        private static Boolean IsActivityRunning(Context ctx)
        {
            try
            {
                // The class name is lower-cased to match the lower-cased top activity names below,
                // and any exception, such as one from a null context, reports the activity as not
                // running.
                return IsActivityRunning(ctx.Class.Name.ToLower());
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsActivityRunning(string activityName)
        {

            // API 23 and later read the app's own tasks; earlier versions use GetRunningTasks with
            // no limit on the number returned.
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                return IsActivityRunningMarshmallowAndLater(activityName);
            }
            else
            {
                return IsActivityRunningPreLollipop(activityName);
            }

        }

        private static bool IsActivityRunningMarshmallowAndLater(string activityName)
        {
            ActivityManager manager = (ActivityManager)Application.Context.GetSystemService("activity");
            foreach (ActivityManager.AppTask taskInfo in manager.AppTasks)
            {
                if (taskInfo.TaskInfo.TopActivity != null)
                {
                    // This is a substring match, so any top activity whose class name contains the
                    // given name counts as running.
                    if (taskInfo.TaskInfo.TopActivity.ClassName.ToLower().Contains(activityName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool IsActivityRunningPreLollipop(string activityName)
        {
            ActivityManager manager = (ActivityManager)Application.Context.GetSystemService("activity");
            foreach (ActivityManager.RunningTaskInfo taskInfo in manager.GetRunningTasks(Int32.MaxValue))
            {
                if (taskInfo.TopActivity != null)
                {
                    if (taskInfo.TopActivity.ClassName.ToLower().Contains(activityName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static void Complete()
        {
            Complete(ELogType.OTHER);
        }

        public static void Complete(ELogType aLogType)
        {
            Complete(aLogType, false);
        }

        /// <summary>
        /// The override and the enabled flag are cleared first, so the session ends even when the
        /// activity is null or not found running. In those cases an open dialog is left as it is.
        /// </summary>
        public static void Complete(ELogType aLogType, bool ignoreIsRunning)
        {
            try
            {
                Log.WriteLog("Complete processing", ELogType.DATA);
                m_processingOverride = null;
                m_isProcessingEnabled = false;

                if (m_displayActivity == null)
                    return;

                if (ignoreIsRunning || IsActivityRunning(m_displayActivity))
                {
                    ActivitySupport.RunOnActivityThread(m_displayActivity, delegate
                    {
                        try
                        {
                            Log.WriteLog("Complete processing UI thread", ELogType.DATA);
                            if (m_progressDialog != null)
                            {
                                m_progressDialog.Hide();
                                m_progressDialog.Dismiss();
                                m_progressDialog = null;
                            }
                        }
                        catch (Exception exUiThread)
                        {
                            Log.WriteLog("Exception in Log.Complete (on GUI thread): " + exUiThread.Message, ELogType.ERROR);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("Exception in Log.Complete: " + ex.Message, ELogType.ERROR);
            }
        }

        /// <summary>
        /// Ends an active session and does nothing when none is running.
        /// </summary>
        public static void CompleteOnActivityPause()
        {
            if (m_isProcessingEnabled)
            {
                Complete();
            }
        }
	}
}
