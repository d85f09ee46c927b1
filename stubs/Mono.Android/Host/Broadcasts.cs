// Stand-in for Android: the phone's broadcasts. Receivers registered at run time get the intents
// sent for their actions on the UI thread; the phone's own state (battery, network) is kept as
// sticky broadcasts that a new receiver gets at once, as on Android.
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Host
{
    public static class Broadcasts
    {
        internal const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        internal const string ActionConnectivityChange = "android.net.conn.CONNECTIVITY_CHANGE";

        private static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> s_receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        private static readonly Dictionary<string, Intent> s_sticky = new Dictionary<string, Intent>();

        static Broadcasts()
        {
            // The phone stands on its charger, fully charged, on a working Wi-Fi network.
            var battery = new Intent(ActionBatteryChanged);
            battery.PutExtra("level", 100);
            battery.PutExtra("scale", 100);
            battery.PutExtra("plugged", (int)Android.OS.BatteryPlugged.Ac);
            s_sticky[ActionBatteryChanged] = battery;
            s_sticky[ActionConnectivityChange] = new Intent(ActionConnectivityChange);
        }

        /// <summary>The battery changes (the device's `battery LEVEL [ac|usb|unplugged]`): the sticky broadcast is updated and sent.</summary>
        public static void SetBattery(int level, Android.OS.BatteryPlugged plugged)
        {
            var battery = new Intent(ActionBatteryChanged);
            battery.PutExtra("level", level);
            battery.PutExtra("scale", 100);
            battery.PutExtra("plugged", (int)plugged);
            lock (s_sticky)
            {
                s_sticky[ActionBatteryChanged] = battery;
            }
            Send(Phone.Application, battery);
        }

        private static bool s_screenOn = true;

        /// <summary>The power button is pressed (the device's `power`): the screen goes off, or on again, and says so.</summary>
        public static void PressPowerButton()
        {
            s_screenOn = !s_screenOn;
            Send(Phone.Application, new Intent(s_screenOn ? Intent.ActionScreenOn : Intent.ActionScreenOff));
        }

        internal static Intent Register(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (s_receivers)
            {
                s_receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
            Intent sticky = null;
            lock (s_sticky)
            {
                foreach (string action in filter.Actions)
                {
                    if (s_sticky.TryGetValue(action, out sticky))
                    {
                        break;
                    }
                }
            }
            if (sticky != null && receiver != null)
            {
                var copy = new Intent(sticky);
                Phone.Post(() => receiver.OnReceive(Phone.Application, copy));
            }
            return sticky == null ? null : new Intent(sticky);
        }

        internal static void Unregister(BroadcastReceiver receiver)
        {
            lock (s_receivers)
            {
                if (s_receivers.RemoveAll(r => r.Key == receiver) == 0)
                {
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        internal static void Send(Context from, Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (s_receivers)
            {
                targets = s_receivers.Where(r => r.Value.Actions.Contains(intent.Action)).Select(r => r.Key).ToList();
            }
            foreach (BroadcastReceiver receiver in targets)
            {
                var copy = new Intent(intent);
                Phone.Post(() => receiver.OnReceive(Phone.Application, copy));
            }
        }
    }
}
