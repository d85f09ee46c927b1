// Stand-in for Android: the phone's system services, one of each, as Context.GetSystemService
// hands them out.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Host
{
    internal static class SystemServices
    {
        private static readonly Dictionary<string, Java.Lang.Object> s_services = new Dictionary<string, Java.Lang.Object>();

        internal static Java.Lang.Object Get(string name, Context context)
        {
            if (name == Context.LayoutInflaterService)
            {
                // A new inflater is made on every call, whereas Android hands back the same
                // inflater for a given context.
                return new Android.Views.LayoutInflater(context);
            }
            lock (s_services)
            {
                Java.Lang.Object service;
                if (!s_services.TryGetValue(name, out service))
                {
                    service = Create(name);
                    if (service != null)
                    {
                        s_services[name] = service;
                    }
                }
                return service;
            }
        }

        private static Java.Lang.Object Create(string name)
        {
            switch (name)
            {
                case Context.ActivityService: return new Android.App.ActivityManager();
                case Context.AlarmService: return new Android.App.AlarmManager();
                case Context.AudioService: return new Android.Media.AudioManager();
                case Context.ConnectivityService: return new Android.Net.ConnectivityManager();
                case Context.LocationService: return new Android.Locations.LocationManager();
                case Context.InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case Context.NotificationService: return new Android.App.NotificationManager();
                case Context.TelephonyService: return new Android.Telephony.TelephonyManager();
                case Context.PrintService: return new Android.Print.PrintManager();
                case Context.SensorService: return new Android.Hardware.SensorManager();
                case Context.PowerService: return new Android.OS.PowerManager();
                case Context.VibratorService: return new Android.OS.Vibrator();
                case Context.WindowService: return Android.Views.WindowManagerImpl.Instance;
                default: return ExtraService(name);
            }
        }

        /// <summary>Services added with later parts of the app (location, sensors).</summary>
        private static Java.Lang.Object ExtraService(string name)
        {
            Func<Java.Lang.Object> factory;
            return s_extra.TryGetValue(name, out factory) ? factory() : null;
        }

        internal static readonly Dictionary<string, Func<Java.Lang.Object>> s_extra = new Dictionary<string, Func<Java.Lang.Object>>();
    }
}
