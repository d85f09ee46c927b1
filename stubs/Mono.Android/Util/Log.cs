// Stand-in for Android: Android.Util.Log, which writes to the phone's system log (logcat).
namespace Android.Util
{
    /// <summary>
    /// The return value here is the message length; Android returns the number of bytes written.
    /// </summary>
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            return WriteLine(LogPriority.Debug, tag, msg);
        }

        public static int Info(string tag, string msg)
        {
            return WriteLine(LogPriority.Info, tag, msg);
        }

        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            Android.Host.Phone.WriteSystemLog(priority == LogPriority.Debug ? "D" : "I", tag, msg);
            return msg == null ? 0 : msg.Length;
        }
    }

    public enum LogPriority
    {
        Debug = 3,
        Info = 4,
    }
}
