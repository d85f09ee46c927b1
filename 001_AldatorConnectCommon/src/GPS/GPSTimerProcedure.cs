/*
 * Timer procedure that, on each run, reloads the app cache if it is invalid and then starts
 * continuous GPS readings on a new thread, so Run returns at once.
 */
using System;
using System.Threading;
using Aldator.Common;
using Aldator.Common.DataStorage;


namespace Aldator.Connect.Common.GPS
{
    public class GPSTimerProcedure : TimerProcedure
    {
        public GPSTimerProcedure(int interval) : base(interval, "gpsreader", true)
        {
        }

        protected override void Run()
        {
            if (!AppStorage.GetAppStorageInstance().IsValid())
            {
                Log.WriteLog("Reloading Cache", ELogType.Error2);
                ResetCacheManager.ReloadCache();
            }

            Thread thread = new Thread(new ThreadStart(this.SetUpGPSReader));
            thread.Start();
        }

        private void SetUpGPSReader()
        {
            try
            {
                Settings settings = Settings.GetSettings("SetUpGPSReader");

                GPSManager.SetUpContinuousReadings(settings.GetSettingValueInt("GPSReadingsCollectionInterval", 60), ParentService);
            }
            catch (Exception ex)
            {
                // Errors are caught here because an unhandled exception on this background thread
                // would end the process.
                AlertHandler.SendAlert(5751,"A problem occurred running the gpsreader timer procedure.", ex);
            }
        }
    }
}
