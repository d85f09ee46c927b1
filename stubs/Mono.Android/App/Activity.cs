// Stand-in for Android: Android.App.Activity, one screen of the app. The phone (Android.Host.
// ActivityStack) drives its lifecycle on the UI thread; its window holds an action bar (title)
// and the content the app sets.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public class Activity : ContextThemeWrapper
    {
        internal enum State
        {
            New,
            Created,
            Started,
            Resumed,
            Paused,
            Stopped,
            Destroyed,
        }

        internal State LifeState = State.New;
        internal int RequestCode = -1;
        internal Activity Caller;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal readonly List<Action> PendingResults = new List<Action>();
        internal Activity EmbeddingParent;
        internal IMenu OptionsMenu;
        private Window m_window;
        private bool m_finishing;
        private string m_title;

        public Activity()
        {
        }

        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Intent Intent { get; set; }

        public string Title
        {
            get { return m_title ?? DefaultTitle(); }
            set
            {
                m_title = value;
                Window.SetTitle(Title);
            }
        }

        private string DefaultTitle()
        {
            foreach (ActivityAttribute attribute in GetType().GetCustomAttributes(typeof(ActivityAttribute), true))
            {
                if (attribute.Label != null)
                {
                    return attribute.Label;
                }
            }
            return Phone.AppLabel;
        }

        public Window Window
        {
            get
            {
                if (m_window == null)
                {
                    m_window = new Window(this);
                    m_window.SetTitle(Title);
                }
                return m_window;
            }
        }

        public ActionBar ActionBar
        {
            get { return Window.ActionBar; }
        }

        public IWindowManager WindowManager
        {
            get { return WindowManagerImpl.Instance; }
        }

        public LayoutInflater LayoutInflater
        {
            get { return new LayoutInflater(this); }
        }

        public MenuInflater MenuInflater
        {
            get { return new MenuInflater(this); }
        }

        /// <summary>
        /// This only stores the value in the stub. On Android, setting it can turn the screen and
        /// restart the activity.
        /// </summary>
        public ScreenOrientation RequestedOrientation { get; set; }

        public ComponentName ComponentName
        {
            get { return new ComponentName(PackageName, GetType().FullName); }
        }

        public string LocalClassName
        {
            get { return GetType().FullName; }
        }

        /// <summary>The activity this one is embedded in (a tab's activity), else null.</summary>
        public Activity Parent
        {
            get { return EmbeddingParent; }
        }

        public View CurrentFocus
        {
            get { return Window.Focus; }
        }

        public Application Application
        {
            get { return Phone.Application; }
        }

        public FragmentManager FragmentManager
        {
            // Each read builds a new manager in this stub, whereas Android returns the activity's
            // one FragmentManager.
            get { return new FragmentManager(this); }
        }

        public bool IsFinishing
        {
            get { return m_finishing; }
        }

        public bool IsDestroyed
        {
            get { return LifeState == State.Destroyed; }
        }

        public bool IsTaskRoot
        {
            get { return ActivityStack.IsRoot(this); }
        }

        public View FindViewById(int id)
        {
            return Window.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public void SetContentView(int layoutResID)
        {
            Window.ContentParent.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Window.ContentParent, true);
            OnContentChanged();
        }

        public void SetContentView(View view)
        {
            Window.ContentParent.RemoveAllViews();
            Window.ContentParent.AddView(view);
            OnContentChanged();
        }

        public void AddContentView(View view, ViewGroup.LayoutParams @params)
        {
            Window.ContentParent.AddView(view, @params);
            OnContentChanged();
        }

        /// <summary>Called when the content changes; list activities find their list here.</summary>
        public virtual void OnContentChanged()
        {
        }

        public void RunOnUiThread(Action action)
        {
            ThrowIfDisposed();
            if (Phone.OnUiThread)
            {
                action();
            }
            else
            {
                Phone.Post(action);
            }
        }

        public override void StartActivity(Intent intent)
        {
            ActivityStack.Start(this, intent, -1, null);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            ActivityStack.Start(this, intent, requestCode, this);
        }

        public void SetResult(Result resultCode)
        {
            SetResult(resultCode, null);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void Finish()
        {
            if (!m_finishing)
            {
                m_finishing = true;
                ActivityStack.Finish(this);
            }
        }

        /// <summary>Finishes this activity and every one below it in the task.</summary>
        public void FinishAffinity()
        {
            foreach (Activity activity in ActivityStack.ThisAndBelow(this))
            {
                activity.Finish();
            }
        }

        public bool MoveTaskToBack(bool nonRoot)
        {
            if (!nonRoot && !IsTaskRoot)
            {
                return false;
            }
            ActivityStack.MoveTaskToBack();
            return true;
        }

        public void Recreate()
        {
            ActivityStack.Recreate(this);
        }

        public ISharedPreferences GetPreferences(FileCreationMode mode)
        {
            return GetSharedPreferences(LocalClassName, mode);
        }

        public void RegisterForContextMenu(View view)
        {
            view.ContextMenuActivity = this;
        }

        public void OpenContextMenu(View view)
        {
            view.ShowContextMenu();
        }

        /// <summary>The phone grants every permission the app asks for.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Permissions.Request(this, permissions, requestCode);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState)
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnActivityReenter(int resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            // This returns true without asking an embedding parent. Android's default passes the
            // call to the parent activity when there is one.
            return true;
        }

        public virtual bool OnPrepareOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnMenuOpened(int featureId, IMenu menu)
        {
            return true;
        }

        public virtual bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (featureId == Menus.FeatureContextMenu)
            {
                return OnContextItemSelected(item);
            }
            return OnOptionsItemSelected(item);
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            // This returns false even for an activity embedded in a tab. Android's default first
            // hands the item to the parent activity's OnOptionsItemSelected.
            return false;
        }

        public virtual bool OnContextItemSelected(IMenuItem item)
        {
            // As with options items, this stub never asks the parent activity, while Android's
            // default passes the item to the parent's OnContextItemSelected first.
            return false;
        }

        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
        }

        public virtual void OnContextMenuClosed(IMenu menu)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        // The phone calls the protected lifecycle methods through these.
        internal void PerformCreate(Bundle state)
        {
            OnCreate(state);
        }

        internal void PerformStart()
        {
            OnStart();
        }

        internal void PerformRestart()
        {
            OnRestart();
        }

        internal void PerformResume()
        {
            OnResume();
        }

        internal void PerformPause()
        {
            OnPause();
        }

        internal void PerformStop()
        {
            OnStop();
        }

        internal void PerformDestroy()
        {
            OnDestroy();
        }

        internal void PerformSaveInstanceState(Bundle state)
        {
            OnSaveInstanceState(state);
        }

        internal void PerformRestoreInstanceState(Bundle state)
        {
            OnRestoreInstanceState(state);
        }

        internal void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }
    }

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }
}
