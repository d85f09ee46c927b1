// Stand-in for Android: Android.App.FragmentManager and FragmentTransaction; a fragment added to a
// container view shows its view there.
using System.Collections.Generic;

namespace Android.App
{
    public class Fragment : Java.Lang.Object
    {
        /// <summary>The view the fragment shows in its container.</summary>
        internal virtual Android.Views.View CreateView(Android.Content.Context context)
        {
            return null;
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly Activity m_activity;

        internal FragmentManager(Activity activity)
        {
            m_activity = activity;
        }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(m_activity);
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly Activity m_activity;
        private readonly List<KeyValuePair<int, Fragment>> m_adds = new List<KeyValuePair<int, Fragment>>();

        internal FragmentTransaction(Activity activity)
        {
            m_activity = activity;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            m_adds.Add(new KeyValuePair<int, Fragment>(containerViewId, fragment));
            return this;
        }

        /// <summary>The fragments are added after the current work on the UI thread, as on Android.</summary>
        public int Commit()
        {
            Android.Host.Phone.Post(Apply);
            return 0;
        }

        public int CommitAllowingStateLoss()
        {
            return Commit();
        }

        private void Apply()
        {
            foreach (var add in m_adds)
            {
                var container = m_activity.FindViewById(add.Key) as Android.Views.ViewGroup;
                Android.Views.View view = add.Value.CreateView(m_activity);
                if (container != null && view != null)
                {
                    container.AddView(view);
                }
            }
        }
    }
}
