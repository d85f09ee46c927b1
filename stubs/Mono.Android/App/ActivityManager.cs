// Stand-in for Android: Android.App.ActivityManager, what the phone runs: the app's task (its top
// activity) and its running services.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;

namespace Android.App
{
    public class ActivityManager : Java.Lang.Object
    {
        internal ActivityManager()
        {
        }

        private static ComponentName TopActivityName
        {
            get
            {
                List<Activity> stack = ActivityStack.Activities;
                return stack.Count == 0 ? null : stack[stack.Count - 1].ComponentName;
            }
        }

        public IList<AppTask> AppTasks
        {
            get
            {
                return ActivityStack.Activities.Count == 0
                    ? new List<AppTask>()
                    : new List<AppTask> { new AppTask(new RecentTaskInfo(TopActivityName)) };
            }
        }

        public IList<RunningTaskInfo> GetRunningTasks(int maxNum)
        {
            return ActivityStack.Activities.Count == 0 || maxNum < 1
                ? new List<RunningTaskInfo>()
                : new List<RunningTaskInfo> { new RunningTaskInfo(TopActivityName) };
        }

        public IList<RunningServiceInfo> GetRunningServices(int maxNum)
        {
            return Services.Running.Take(maxNum).Select(t => new RunningServiceInfo(new ComponentName(Phone.PackageName, t.FullName), Phone.PackageName)).ToList();
        }

        public class AppTask : Java.Lang.Object
        {
            internal AppTask(RecentTaskInfo info)
            {
                // The info is captured once, when AppTasks is read, and does not follow later
                // changes to the stack. Android's AppTask asks the system again on each TaskInfo
                // read.
                TaskInfo = info;
            }

            public RecentTaskInfo TaskInfo { get; private set; }
        }

        public class RecentTaskInfo : Java.Lang.Object
        {
            internal RecentTaskInfo(ComponentName top)
            {
                TopActivity = top;
            }

            public ComponentName TopActivity { get; private set; }
        }

        public class RunningTaskInfo : Java.Lang.Object
        {
            internal RunningTaskInfo(ComponentName top)
            {
                TopActivity = top;
            }

            public ComponentName TopActivity { get; private set; }
        }

        public class RunningServiceInfo : Java.Lang.Object
        {
            internal RunningServiceInfo(ComponentName service, string process)
            {
                Service = service;
                Process = process;
            }

            public ComponentName Service { get; private set; }

            public string Process { get; private set; }
        }
    }
}
