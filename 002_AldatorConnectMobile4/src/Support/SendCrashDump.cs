/*
 * Keeps a crash file name from construction and, when Go runs, hands it to
 * SendAndroidLog.SendCrashLog.
 */
using Aldator.Connect.Common.Support;

namespace Aldator.ConnectMobile4.Support
{
    public class SendCrashDump
    {
        private string FileName;
        public SendCrashDump(string fileName)
        {
            FileName = fileName;
        }
        public void Go()
        {
            // Go creates a new SendAndroidLog on every call.
            new SendAndroidLog(true).SendCrashLog(FileName);
        }
    }
}
