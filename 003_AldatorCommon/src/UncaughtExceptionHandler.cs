using System;
using Android.Content;
using Aldator.Common.DataStorage;

namespace Aldator.Common
{
    /// <summary>
    /// Installed by every screen and the timer service as the default handler for exceptions no
    /// code caught: the exception goes to the log and the device log is saved, with the exception
    /// at its top, into the crash dump folder, where the crash dump screens find it.
    /// </summary>
    public class UncaughtExceptionHandler : Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
    {
        private Context m_context;

        public UncaughtExceptionHandler(Context aContext)
        {
            m_context = aContext;
        }

        public void UncaughtException(Java.Lang.Thread aThread, Java.Lang.Throwable aException)
        {
            try
            {
                Log.WriteLog("Uncaught exception in [" + m_context + "]: " + aException.Message, ELogType.EXCEPTION);
                Log.WriteErrorLog(aException);

                string lCrashDumpFolder = AppStorage.GetAppStorageInstance().CrashDumpFolder;
                WriteAndroidLog.ReadSystemLog(lCrashDumpFolder, false, aException);
            }
            catch (Exception)
            {
            }
        }
    }
}
