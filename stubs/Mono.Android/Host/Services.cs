// Stand-in for Android: the phone's running services. A service is created on its first start,
// gets OnStartCommand on every start and OnDestroy when stopped; all on the UI thread.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android.Host
{
    public static class Services
    {
        private static readonly Dictionary<Type, Service> s_running = new Dictionary<Type, Service>();
        private static int s_startId;

        public static List<Type> Running
        {
            get
            {
                lock (s_running)
                {
                    return new List<Type>(s_running.Keys);
                }
            }
        }

        internal static ComponentName Start(Context from, Intent intent)
        {
            Type type = intent.Component;
            if (type == null || !typeof(Service).IsAssignableFrom(type))
            {
                return null;
            }
            var copy = new Intent(intent);
            Phone.Post(() =>
            {
                Service service;
                lock (s_running)
                {
                    s_running.TryGetValue(type, out service);
                }
                if (service == null)
                {
                    service = (Service)Activator.CreateInstance(type, true);
                    lock (s_running)
                    {
                        s_running[type] = service;
                    }
                    service.OnCreate();
                }
                service.OnStartCommand(copy, 0, ++s_startId);
            });
            return new ComponentName(Phone.PackageName, type.FullName);
        }

        internal static bool Stop(Intent intent)
        {
            Type type = intent.Component;
            lock (s_running)
            {
                if (type == null || !s_running.ContainsKey(type))
                {
                    return false;
                }
            }
            Phone.Post(() =>
            {
                Service service;
                lock (s_running)
                {
                    if (!s_running.TryGetValue(type, out service))
                    {
                        return;
                    }
                    s_running.Remove(type);
                }
                service.OnDestroy();
            });
            return true;
        }
    }
}
