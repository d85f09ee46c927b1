// Stand-in for Android: Android.Content.Context, the app's view of the phone: its files,
// preferences, services, receivers and the activities it starts. Every context of the app shares
// the one phone (Android.Host.Phone).
using System;
using Android.Host;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string AlarmService = "alarm";
        public const string AudioService = "audio";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string PrintService = "print";
        public const string SensorService = "sensor";
        public const string TelephonyService = "phone";
        public const string VibratorService = "vibrator";
        internal const string WindowService = "window";

        protected Context()
        {
        }

        protected Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual string PackageName
        {
            get { return Phone.PackageName; }
        }

        public virtual Context ApplicationContext
        {
            get { return Phone.Application; }
        }

        public virtual Android.Content.Res.Resources Resources
        {
            get { return Android.Content.Res.Resources.Instance; }
        }

        public virtual Android.Content.Res.AssetManager Assets
        {
            get { return Android.Content.Res.AssetManager.Instance; }
        }

        public virtual Android.Content.PM.PackageManager PackageManager
        {
            get { return Android.Content.PM.PackageManager.Instance; }
        }

        public virtual ContentResolver ContentResolver
        {
            get { return ContentResolver.Instance; }
        }

        public virtual Android.Content.Res.Resources.Theme Theme
        {
            get { return Android.Content.Res.Resources.Theme.Instance; }
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return SystemServices.Get(name, this);
        }

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return SharedPreferencesFile.Open(name);
        }

        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            string path = Phone.ExternalStorage + "/Android/data/" + Phone.PackageName + "/files" + (type == null ? "" : "/" + type);
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public virtual void StartActivity(Intent intent)
        {
            ActivityStack.Start(this, intent, -1, null);
        }

        public virtual ComponentName StartService(Intent service)
        {
            return Services.Start(this, service);
        }

        public virtual bool StopService(Intent service)
        {
            return Services.Stop(service);
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            return Broadcasts.Register(receiver, filter);
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            Broadcasts.Unregister(receiver);
        }

        public virtual void SendBroadcast(Intent intent)
        {
            Broadcasts.Send(this, intent);
        }
    }

    /// <summary>
    /// This wraps no base context, unlike Android's ContextWrapper, which forwards each call to the
    /// context it was given; here every call goes to the shared phone through Context.
    /// </summary>
    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        protected ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public enum FileCreationMode
    {
        Private = 0,
    }
}
