// Stand-in for Android: activities run inside another activity's tabs (Android's
// LocalActivityManager). A tab's activity is started when its tab is first shown and follows its
// host's lifecycle while its tab is the current one.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android.Host
{
    internal static class Embedded
    {
        private sealed class Child
        {
            public string Tag;
            public Activity Activity;
        }

        private static readonly Dictionary<Activity, List<Child>> s_children = new Dictionary<Activity, List<Child>>();
        private static readonly Dictionary<Activity, Activity> s_current = new Dictionary<Activity, Activity>();

        /// <summary>Shows a tab's activity (starting it the first time) and returns its content view.</summary>
        internal static View ShowTab(Activity host, string tag, Intent intent)
        {
            List<Child> children;
            if (!s_children.TryGetValue(host, out children))
            {
                children = new List<Child>();
                s_children[host] = children;
            }
            Activity previous;
            if (s_current.TryGetValue(host, out previous) && previous.LifeState == Activity.State.Resumed)
            {
                previous.PerformPause();
                previous.LifeState = Activity.State.Paused;
            }
            // In this stub, a tab that already has an activity is shown again with that activity,
            // and a different intent for it is not looked at. Android's
            // LocalActivityManager.startActivity instead destroys the old activity and starts a
            // new one when the intent differs from the one it was started with.
            Child child = children.FirstOrDefault(c => c.Tag == tag);
            if (child == null)
            {
                var activity = (Activity)Activator.CreateInstance(intent.Component, true);
                activity.Intent = new Intent(intent);
                activity.EmbeddingParent = host;
                child = new Child { Tag = tag, Activity = activity };
                children.Add(child);
                s_current[host] = activity;
                activity.PerformCreate(null);
                activity.LifeState = Activity.State.Created;
                activity.PerformStart();
                activity.LifeState = Activity.State.Started;
            }
            s_current[host] = child.Activity;
            if (host.LifeState == Activity.State.Resumed)
            {
                Resume(host);
            }
            return child.Activity.Window.DetachContent();
        }

        internal static void Resume(Activity host)
        {
            Activity current;
            if (s_current.TryGetValue(host, out current) && current.LifeState != Activity.State.Resumed && current.LifeState != Activity.State.Destroyed)
            {
                foreach (Action result in current.PendingResults.ToList())
                {
                    current.PendingResults.Remove(result);
                    result();
                }
                current.PerformResume();
                current.LifeState = Activity.State.Resumed;
            }
        }

        internal static void Pause(Activity host)
        {
            Activity current;
            if (s_current.TryGetValue(host, out current) && current.LifeState == Activity.State.Resumed)
            {
                current.PerformPause();
                current.LifeState = Activity.State.Paused;
            }
        }

        internal static void Destroy(Activity host)
        {
            List<Child> children;
            if (!s_children.TryGetValue(host, out children))
            {
                return;
            }
            s_children.Remove(host);
            s_current.Remove(host);
            foreach (Child child in children)
            {
                Activity activity = child.Activity;
                if (activity.LifeState == Activity.State.Resumed)
                {
                    activity.PerformPause();
                }
                activity.PerformStop();
                activity.PerformDestroy();
                activity.LifeState = Activity.State.Destroyed;
            }
        }
    }
}
