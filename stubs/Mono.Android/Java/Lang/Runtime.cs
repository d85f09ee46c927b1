// Stand-in for Android: Java.Lang.Runtime and Process. "logcat" reads the phone's system log
// (what Android.Util.Log and the phone wrote); any other command is run as a process.
using System.IO;
using System.Text;

namespace Java.Lang
{
    public class Runtime : Object
    {
        private static readonly Runtime s_runtime = new Runtime();

        private Runtime()
        {
        }

        public static Runtime GetRuntime()
        {
            return s_runtime;
        }

        public Process Exec(string command)
        {
            if (command.Trim().StartsWith("logcat"))
            {
                // The log is read once into memory, so the stream ends instead of following new
                // lines as a running logcat without -d does.
                return new Process(new MemoryStream(Encoding.UTF8.GetBytes(Android.Host.Phone.ReadSystemLog())));
            }
            string[] parts = command.Trim().Split(new[] { ' ' }, 2);
            var info = new System.Diagnostics.ProcessStartInfo(parts[0], parts.Length > 1 ? parts[1] : "")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            var process = System.Diagnostics.Process.Start(info);
            return new Process(process.StandardOutput.BaseStream);
        }
    }

    public class Process : Object
    {
        private readonly Stream m_input;

        internal Process(Stream input)
        {
            m_input = input;
        }

        public Stream InputStream
        {
            get { return m_input; }
        }
    }
}
