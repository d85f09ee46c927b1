/*
 * Reads the panic settings and starts or stops PanicService to match them. CheckPanic is the entry
 * point: it honours a one-shot Panic.Restart flag by stopping the service, then starts the service
 * when panic is enabled and stops it otherwise. Start and stop both check IsPanicServiceRunning
 * first, and each settings reader falls back to a default when the read throws.
 */
using System;
using System.Linq;

using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.ConnectMobile4.Panic;

namespace Aldator.ConnectMobile4.Panic
{
    public static class PanicManager
    {
        public static bool IsPanicEnabled()
        {
            try
            {
                Settings settings = Settings.GetSettings("IsPanicEnabled");

                // A missing setting counts as disabled, and a read error also returns false.
                return settings.GetSettingValueBoolean("PanicEnabled", false);
            }
            catch (Exception exc)
            {
                Log.WriteLog("A problem occurred working out if panic is enabled", ELogType.warning);
                Log.WriteErrorLog(exc);

                return false;
            }
        }

        public static string GetSMSPhoneNumber()
        {
            try
            {
                Settings settings = Settings.GetSettings("GetSMSPhoneNumber");

                // Returns an empty string when the number is unset or the read fails.
                return settings.GetSettingValue("PanicSMSPhoneNumber", "");
            }
            catch (Exception exc)
            {
                Log.WriteLog("A problem occurred getting the panic SMS phone number", ELogType.warning);
                Log.WriteErrorLog(exc);

                return "";
            }
        }

        public static ESMSMode GetSMSMode()
        {
            try
            {
                Settings settings = Settings.GetSettings("GetSMSMode");

                string smsMode = settings.GetSettingValue("PanicSMSMode", ESMSMode.OnFail.ToString());
                // A stored value that does not parse falls back to OnFail, as does a missing
                // setting.
                return (ESMSMode)TConverting.EnumParse(smsMode, ESMSMode.OnFail, 6161);
            }
            catch (Exception exc)
            {
                Log.WriteLog("A problem occurred getting the panic SMS mode", ELogType.warning);
                Log.WriteErrorLog(exc);

                return ESMSMode.OnFail;
            }
        }

        public static void CheckPanic()
        {
            bool isPanicEnabled = IsPanicEnabled();

            string restart = SysDirManager.GetSysDirValue("Panic.Restart", "N");

            // When the flag is Y it is reset first, so it acts only once, and the service is
            // stopped so that the start below launches a fresh one.
            if (restart == "Y")
            {
                SysDirManager.SaveSysdirValue("Panic.Restart", "N");

                StopPanicService();
            }

            if (isPanicEnabled == true)
                StartPanicService();
            else
                StopPanicService();
        }

        public static void StartPanicService()
        {
            // Skips the start when a matching service is listed. If the running check fails it
            // returns false, so a start is still attempted.
            if (IsPanicServiceRunning() == false)
            {
                var context = Common.DataStorage.AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
                context.StartService(new Android.Content.Intent(context, typeof(PanicService)));
                Log.WriteLog("Panic Service Started", ELogType.initialization);
            }
        }

        public static void StopPanicService()
        {
            if (IsPanicServiceRunning() == true)
            {
                var context = Common.DataStorage.AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
                context.StopService(new Android.Content.Intent(context, typeof(PanicService)));
                Log.WriteLog("Panic Service Stopped", ELogType.initialization);
            }
        }

        public static bool IsPanicServiceRunning()
        {
            var isRunning = false;

            try
            {
                var manager = (Android.App.ActivityManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ActivityService);
                // A service counts only if its class name contains PanicService and it runs in the
                // process named below; a PanicService entry in another process is not counted.
                var services = manager.GetRunningServices(Int32.MaxValue);

                if (services != null)
                    isRunning = services.Where(s => s.Service.ClassName.Contains("PanicService")).ToList().Where(t => t.Process == "com.aldator.connectmobile").ToList().Count > 0;
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(6274, "A problem occurred in IsPanicServiceRunning", exc, 2);
            }

            return isRunning;
        }
    }
}
