// Stand-in for Android: the phone's activity task (Android's activity manager). Starting and
// finishing are queued on the UI thread as on Android, so the calling code runs to its end first.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.Host
{
    public static class ActivityStack
    {
        private static readonly List<Activity> s_stack = new List<Activity>();
        private static bool s_inBackground;

        /// <summary>The activity on screen, or null when the app shows none (or is in the background).</summary>
        public static Activity Top
        {
            get
            {
                lock (s_stack)
                {
                    return s_inBackground || s_stack.Count == 0 ? null : s_stack[s_stack.Count - 1];
                }
            }
        }

        public static List<Activity> Activities
        {
            get
            {
                lock (s_stack)
                {
                    return new List<Activity>(s_stack);
                }
            }
        }

        internal static bool IsRoot(Activity activity)
        {
            lock (s_stack)
            {
                return s_stack.Count > 0 && s_stack[0] == activity;
            }
        }

        internal static List<Activity> ThisAndBelow(Activity activity)
        {
            lock (s_stack)
            {
                int index = s_stack.IndexOf(activity);
                return index < 0 ? new List<Activity> { activity } : s_stack.Take(index + 1).ToList();
            }
        }

        internal static void Start(Context from, Intent intent, int requestCode, Activity caller)
        {
            var copy = new Intent(intent);
            Phone.Post(() => Launch(copy, requestCode, caller));
        }

        internal static void Finish(Activity activity)
        {
            Phone.Post(() => Remove(activity));
        }

        private static void Launch(Intent intent, int requestCode, Activity caller)
        {
            Type type = intent.Component;
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                ExternalApps.Open(intent, requestCode, caller);
                return;
            }
            s_inBackground = false;
            Activity top = Top;
            // Only the launch mode in the Activity attribute counts here, and only SingleTop. The
            // SingleTop intent flag, and the SingleTask and SingleInstance modes, all of which
            // Android honours, are not checked, so those launches always create a new instance.
            bool singleTop = type.GetCustomAttributes(typeof(ActivityAttribute), true).Cast<ActivityAttribute>()
                .Any(a => a.LaunchMode == LaunchMode.SingleTop);

            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                Activity existing = Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
                if (existing != null)
                {
                    foreach (Activity above in Activities.SkipWhile(a => a != existing).Skip(1).Reverse())
                    {
                        // Activities cleared above are destroyed here without going through
                        // Remove, so their callers get no result. On Android, every activity
                        // finished this way sends its result, canceled by default, to the activity
                        // that started it for a result.
                        Destroy(above);
                    }
                    if (singleTop)
                    {
                        DeliverNewIntent(existing, intent);
                        return;
                    }
                    Destroy(existing);
                    top = Top;
                }
            }
            else if (singleTop && top != null && top.GetType() == type && !top.IsFinishing)
            {
                DeliverNewIntent(top, intent);
                return;
            }

            if (top != null && top.LifeState == Activity.State.Resumed)
            {
                Pause(top);
            }
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            activity.RequestCode = requestCode;
            activity.Caller = requestCode >= 0 ? caller : null;
            lock (s_stack)
            {
                s_stack.Add(activity);
            }
            Create(activity, null);
            if (top != null && !activity.IsFinishing)
            {
                Stop(top);
            }
        }

        private static void Create(Activity activity, Bundle state)
        {
            activity.PerformCreate(state);
            activity.LifeState = Activity.State.Created;
            if (activity.IsFinishing)
            {
                return;
            }
            activity.PerformStart();
            activity.LifeState = Activity.State.Started;
            if (state != null)
            {
                activity.PerformRestoreInstanceState(state);
            }
            Resume(activity);
            // With an action bar Android builds the options menu as soon as the activity shows.
            Phone.Post(() => Menus.CreateOptionsMenu(activity));
        }

        private static void Resume(Activity activity)
        {
            if (activity.LifeState == Activity.State.Stopped)
            {
                activity.PerformRestart();
                activity.PerformStart();
                activity.LifeState = Activity.State.Started;
            }
            foreach (Action result in activity.PendingResults.ToList())
            {
                activity.PendingResults.Remove(result);
                result();
            }
            activity.PerformResume();
            activity.LifeState = Activity.State.Resumed;
            Embedded.Resume(activity);
        }

        private static void Pause(Activity activity)
        {
            Embedded.Pause(activity);
            activity.PerformPause();
            activity.LifeState = Activity.State.Paused;
        }

        private static void Stop(Activity activity)
        {
            if (activity.LifeState == Activity.State.Resumed)
            {
                Pause(activity);
            }
            if (activity.LifeState == Activity.State.Paused || activity.LifeState == Activity.State.Started)
            {
                if (!activity.IsFinishing)
                {
                    activity.PerformSaveInstanceState(new Bundle());
                }
                activity.PerformStop();
                activity.LifeState = Activity.State.Stopped;
            }
        }

        private static void DeliverNewIntent(Activity activity, Intent intent)
        {
            bool resumed = activity.LifeState == Activity.State.Resumed;
            if (resumed)
            {
                Pause(activity);
            }
            activity.PerformNewIntent(intent);
            Settle();
            if (resumed && activity.LifeState == Activity.State.Paused)
            {
                Resume(activity);
            }
        }

        /// <summary>Takes a finished activity down and hands its result to the one that asked for it.</summary>
        private static void Remove(Activity activity)
        {
            if (activity.LifeState == Activity.State.Destroyed)
            {
                return;
            }
            bool wasTop = Top == activity;
            if (activity.LifeState == Activity.State.Resumed)
            {
                Pause(activity);
            }
            lock (s_stack)
            {
                s_stack.Remove(activity);
            }
            Activity caller = activity.Caller;
            if (caller != null && caller.LifeState != Activity.State.Destroyed)
            {
                int requestCode = activity.RequestCode;
                Result resultCode = activity.ResultCode;
                Intent data = activity.ResultData == null ? null : new Intent(activity.ResultData);
                Action deliver = () => caller.PerformActivityResult(requestCode, resultCode, data);
                if (caller.LifeState == Activity.State.Resumed)
                {
                    deliver();
                }
                else
                {
                    caller.PendingResults.Add(deliver);
                }
            }
            if (wasTop)
            {
                Settle();
            }
            Destroy(activity);
        }

        private static void Destroy(Activity activity)
        {
            lock (s_stack)
            {
                s_stack.Remove(activity);
            }
            if (activity.LifeState == Activity.State.Destroyed)
            {
                return;
            }
            Stop(activity);
            Embedded.Destroy(activity);
            activity.PerformDestroy();
            activity.LifeState = Activity.State.Destroyed;
        }

        /// <summary>Brings the activity now on top to the front again.</summary>
        private static void Settle()
        {
            Activity top = Top;
            if (top != null && top.LifeState != Activity.State.Resumed && !top.IsFinishing)
            {
                Resume(top);
            }
        }

        internal static void ResumeTop()
        {
            Settle();
        }

        internal static void MoveTaskToBack()
        {
            Phone.Post(() =>
            {
                Activity top = Top;
                if (top != null)
                {
                    Stop(top);
                }
                s_inBackground = true;
            });
        }

        /// <summary>The launcher icon: brings the task back, or starts the app again when it has none.</summary>
        public static void Launch()
        {
            Phone.Post(() =>
            {
                s_inBackground = false;
                if (Top != null)
                {
                    Settle();
                }
                else
                {
                    Phone.StartLauncher();
                }
            });
        }

        internal static void Recreate(Activity activity)
        {
            Phone.Post(() =>
            {
                var state = new Bundle();
                if (activity.LifeState == Activity.State.Resumed)
                {
                    Pause(activity);
                }
                activity.PerformSaveInstanceState(state);
                activity.PerformStop();
                activity.LifeState = Activity.State.Stopped;
                Embedded.Destroy(activity);
                activity.PerformDestroy();
                activity.LifeState = Activity.State.Destroyed;
                var fresh = (Activity)Activator.CreateInstance(activity.GetType(), true);
                fresh.Intent = activity.Intent;
                fresh.RequestCode = activity.RequestCode;
                fresh.Caller = activity.Caller;
                lock (s_stack)
                {
                    int index = s_stack.IndexOf(activity);
                    if (index >= 0)
                    {
                        s_stack[index] = fresh;
                    }
                }
                foreach (Activity other in Activities.Where(a => a.Caller == activity))
                {
                    other.Caller = fresh;
                }
                Create(fresh, state);
            });
        }
    }
}
