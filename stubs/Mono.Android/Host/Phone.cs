// Stand-in for Android: the phone itself (what the Android system does for the app). It holds the
// app's folders, runs the UI thread, starts the Application and the launcher activity, and keeps
// what the user would see besides the activity: toasts, notifications and the system log. The
// device program (stubs/Device) starts it and reads it to print the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Host
{
    public static class Phone
    {
        private static readonly List<string> s_events = new List<string>();
        private static readonly StringBuilder s_systemLog = new StringBuilder();

        /// <summary>The app's data folder: Android's /data/data/&lt;package&gt;, with the SD card below it.</summary>
        internal static string DataFolder { get; private set; }

        internal static string ExternalStorage
        {
            get { return DataFolder + "/sdcard"; }
        }

        /// <summary>The folder holding the app assembly, its resources and assets.</summary>
        internal static string AppFolder { get; private set; }

        internal static Assembly AppAssembly { get; private set; }

        public static string PackageName { get; private set; }

        internal static string AppLabel { get; private set; }

        public static Application Application { get; private set; }

        /// <summary>The app's Application object, made by the phone before the launcher activity.</summary>
        internal static void Attach(Application application)
        {
            if (Application == null)
            {
                Application = application;
            }
        }

        /// <summary>Starts the phone's UI thread, the Application and the app's launcher activity.</summary>
        public static void Start(string appAssemblyPath, string dataFolder)
        {
            AppAssembly = Assembly.LoadFrom(appAssemblyPath);
            AppFolder = Path.GetDirectoryName(Path.GetFullPath(appAssemblyPath));
            DataFolder = Path.GetFullPath(dataFolder).TrimEnd('/');
            Directory.CreateDirectory(DataFolder);
            Directory.CreateDirectory(ExternalStorage);
            Directory.CreateDirectory(DataFolder + "/system");
            Certificates.Install();
            PackageName = AppAssembly.GetName().Name.ToLowerInvariant();
            AppLabel = AppAssembly.GetName().Name;
            string applicationClass = ReadManifest();
            ResourceTable.Load(AppAssembly);

            var ready = new ManualResetEvent(false);
            var uiThread = new System.Threading.Thread(() =>
            {
                Looper.PrepareMainLooper();
                ready.Set();
                Looper.Loop();
            });
            uiThread.Name = "main";
            uiThread.IsBackground = true;
            uiThread.Start();
            ready.WaitOne();

            RunOnUiThread(() =>
            {
                try
                {
                    Type appType = FindApplicationClass(applicationClass);
                    if (appType == null)
                    {
                        new Application();
                    }
                    else
                    {
                        Activator.CreateInstance(appType, true);
                    }
                    Application.PerformCreate();
                    StartLauncher();
                }
                catch (Exception e)
                {
                    UncaughtException(e);
                }
            });
        }

        /// <summary>Starts the activity marked MainLauncher, as the launcher icon does.</summary>
        internal static void StartLauncher()
        {
            Type launcher = FindLauncherActivity();
            if (launcher == null)
            {
                Say("phone: the app has no MainLauncher activity");
                return;
            }
            var intent = new Intent(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryLauncher);
            intent.SetClass(Application, launcher);
            intent.AddFlags(ActivityFlags.NewTask);
            Application.StartActivity(intent);
        }

        private static string ReadManifest()
        {
            string path = Path.Combine(AppFolder, "AndroidManifest.xml");
            if (!File.Exists(path))
            {
                return null;
            }
            var doc = new XmlDocument();
            doc.Load(path);
            const string ns = "http://schemas.android.com/apk/res/android";
            string package = doc.DocumentElement.GetAttribute("package");
            if (package != "")
            {
                PackageName = package;
            }
            var application = doc.DocumentElement["application"];
            if (application == null)
            {
                return null;
            }
            string label = application.GetAttribute("label", ns);
            if (label != "")
            {
                AppLabel = label;
            }
            string name = application.GetAttribute("name", ns);
            return name == "" ? null : name;
        }

        /// <summary>The app's assemblies: the app and the assemblies beside it (its parts).</summary>
        internal static IEnumerable<Assembly> AppAssemblies()
        {
            yield return AppAssembly;
            foreach (string file in Directory.GetFiles(AppFolder, "*.dll").OrderBy(f => f))
            {
                AssemblyName name;
                try
                {
                    name = AssemblyName.GetAssemblyName(file);
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                if (name.Name == AppAssembly.GetName().Name || name.Name == typeof(Phone).Assembly.GetName().Name)
                {
                    continue;
                }
                Assembly assembly;
                try
                {
                    assembly = Assembly.Load(name);
                }
                catch (Exception)
                {
                    continue;
                }
                yield return assembly;
            }
        }

        private static List<Type> s_appTypes;

        /// <summary>The classes of the app's assemblies (read once).</summary>
        internal static List<Type> AppTypes()
        {
            if (s_appTypes == null)
            {
                s_appTypes = ReadAppTypes().ToList();
            }
            return s_appTypes;
        }

        private static IEnumerable<Type> ReadAppTypes()
        {
            foreach (Assembly assembly in AppAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    yield return type;
                }
            }
        }

        /// <summary>The manifest's application name, else the one class marked [Application].</summary>
        private static Type FindApplicationClass(string manifestName)
        {
            var candidates = AppTypes().Where(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            if (manifestName != null)
            {
                string simple = manifestName.Substring(manifestName.LastIndexOf('.') + 1);
                Type named = candidates.FirstOrDefault(t => t.FullName == manifestName)
                    ?? candidates.FirstOrDefault(t => t.Name == simple);
                if (named != null)
                {
                    return named;
                }
            }
            return candidates.FirstOrDefault(t => t.GetCustomAttributes(typeof(ApplicationAttribute), false).Length > 0);
        }

        private static Type FindLauncherActivity()
        {
            return AppTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(ActivityAttribute), false)
                .Cast<ActivityAttribute>().Any(a => a.MainLauncher));
        }

        /// <summary>Queues work on the UI thread.</summary>
        internal static void Post(Action action)
        {
            Looper.MainLooper.Enqueue(action, 0, null);
        }

        internal static bool OnUiThread
        {
            get { return Looper.MainLooper != null && Looper.MainLooper.IsCurrentThread; }
        }

        /// <summary>Runs work on the UI thread and waits for it; an exception it throws is thrown here.</summary>
        public static void RunOnUiThread(Action action)
        {
            if (OnUiThread)
            {
                action();
                return;
            }
            Exception error = null;
            var done = new ManualResetEvent(false);
            Post(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    done.Set();
                }
            });
            done.WaitOne();
            if (error != null)
            {
                throw new TargetInvocationException(error);
            }
        }

        /// <summary>
        /// Waits until the UI thread has had nothing to do for settleMillis (work queued for later
        /// than that does not count), or until maxMillis have passed.
        /// </summary>
        public static void WaitUntilIdle(int settleMillis, int maxMillis)
        {
            var start = DateTime.UtcNow;
            var idleSince = DateTime.UtcNow;
            bool wasIdle = false;
            while ((DateTime.UtcNow - start).TotalMilliseconds < maxMillis)
            {
                bool idle = Looper.MainLooper.IsIdle(settleMillis);
                if (idle && !wasIdle)
                {
                    idleSince = DateTime.UtcNow;
                }
                wasIdle = idle;
                if (idle && (DateTime.UtcNow - idleSince).TotalMilliseconds >= settleMillis)
                {
                    return;
                }
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>An exception that escaped the app while the device worked the screen.</summary>
        public static void ReportCrash(Exception e)
        {
            UncaughtException(e);
        }

        /// <summary>An exception nobody caught: Android hands it to the app's handlers, logs it and ends the app.</summary>
        internal static void UncaughtException(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            // Mono for Android's runtime logs a managed exception nobody caught as such.
            WriteSystemLog("E", "mono", "Unhandled Exception:" + System.Environment.NewLine + e);
            WriteSystemLog("E", "AndroidRuntime", "FATAL EXCEPTION: " + e);
            bool handled = Android.Runtime.AndroidEnvironment.RaiseUnhandled(e);
            var handler = Java.Lang.Thread.DefaultUncaughtExceptionHandler;
            if (!handled && handler != null)
            {
                try
                {
                    handler.UncaughtException(Java.Lang.Thread.CurrentThread(), Java.Lang.Throwable.FromException(e));
                }
                catch (Exception inner)
                {
                    WriteSystemLog("E", "AndroidRuntime", "the uncaught-exception handler failed: " + inner);
                }
            }
            Say("crash: " + e.GetType().FullName + ": " + e.Message + System.Environment.NewLine + e.StackTrace);
        }

        /// <summary>A line the user sees (toast, notification, dialog...), printed with the next screen.</summary>
        internal static void Say(string line)
        {
            lock (s_events)
            {
                s_events.Add(line);
            }
        }

        /// <summary>What was shown since the last call.</summary>
        public static List<string> TakeEvents()
        {
            lock (s_events)
            {
                var events = new List<string>(s_events);
                s_events.Clear();
                return events;
            }
        }

        internal static void WriteSystemLog(string priority, string tag, string message)
        {
            lock (s_systemLog)
            {
                s_systemLog.Append(DateTime.Now.ToString("MM-dd HH:mm:ss.fff")).Append(' ').Append(priority).Append('/')
                    .Append(tag).Append(": ").Append(message).Append('\n');
            }
        }

        internal static string ReadSystemLog()
        {
            lock (s_systemLog)
            {
                return s_systemLog.ToString();
            }
        }
    }
}
