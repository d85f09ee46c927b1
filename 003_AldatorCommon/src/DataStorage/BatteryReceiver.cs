/*
 * Turns each battery broadcast into a BatteryLevelData record holding the percentage, the time and
 * the charger type. It then hands that record to a new background thread. The thread stores the
 * record in AppStorage under BatteryLevelLockObject and asks for a forced log off when the level
 * is low and neither AC nor USB power is reported.
 */
using System;
using Android.Content;
using Android.OS;
using System.Threading;
using Aldator.Common;


namespace Aldator.Common.DataStorage
{
    public class BatteryReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {            
			try
			{
                int currentLevel = intent.GetIntExtra("level", 0);
                int scale = intent.GetIntExtra("scale", 100);
                // Integer percentage: with level 37 and scale 50, (int)3700f / 50 = 74. A scale of
                // 0 throws DivideByZeroException, which the catch below logs.
                int level = (int)(currentLevel * 100f) / scale;

                // Holds -1 when the extra is missing, which maps to Undefined.
                int plugged = intent.GetIntExtra("plugged", -1);

                var plugStatus = this.GetPluggedStatus(plugged);

                var data = new BatteryLevelData(){
                    Level = level,
                    TimeTaken = TConverting.GetCurrentDT(),
                    PlugStatus = plugStatus
                };

                var storagObj = new StoreBatteryLevel(data);

                // Storing runs on its own thread so OnReceive returns quickly.
                var storeBatteryThread = new Thread(new ThreadStart(storagObj.Go));
                storeBatteryThread.Start();
			}
            catch(Exception ex)
            {
                Log.WriteLog("A problem occurred processing the BatteryReceiver: " + ex.Message, ELogType.DATA);
            }
        }

        /// <summary>
        /// Only AC and USB are recognised; any other value, including -1 and 0, gives Undefined.
        /// </summary>
        private BatteryPlugStatus GetPluggedStatus(int plugged)
        {
            var status = BatteryPlugStatus.Undefined;

            try
            {
                var pluggedStatus = (BatteryPlugged)plugged;

                if (pluggedStatus == BatteryPlugged.Ac)
                {
                    status = BatteryPlugStatus.AC;
                }
                else if (pluggedStatus == BatteryPlugged.Usb)
                {
                    status = BatteryPlugStatus.USB;
                }
            }
            catch(Exception)
            {
                status = BatteryPlugStatus.Undefined;
            }

            return status;
        }

        private class StoreBatteryLevel
        {
            public BatteryLevelData Data;

            public StoreBatteryLevel(BatteryLevelData data)
            {
                this.Data = data;
            }

            public void Go()
            {
                try
                {
                    // When AppStorage reports an invalid state, the caches are rebuilt through
                    // ResetCacheManager before anything is stored.
                    if (!AppStorage.GetAppStorageInstance().IsValid())
                    {
                        Log.WriteLog("Reloading Cache", ELogType.DATA);
                        ResetCacheManager.ReloadCache();
                    }

                    AppStorage appStorage = AppStorage.GetAppStorageInstance();

                    if (appStorage.BatteryLevelLockObject == null)
                    {
                        appStorage.BatteryLevelLockObject = new object();
                    }

                    lock (appStorage.BatteryLevelLockObject)
                    {
                        appStorage.BatteryLevelData = this.Data;
                    }

                    // Undefined covers every state other than AC or USB, so a low level on any
                    // other power source also triggers the log off; CallForceLogOff acts only on
                    // the first request.
                    if(this.Data.Level < IdleStateSettings.MinBatteryLevel && this.Data.PlugStatus == BatteryPlugStatus.Undefined)
                    {
                        appStorage.CallForceLogOff(AppStorage.ForceLogOffReason.LowBattery, "Logging out as the battery level is " + this.Data.Level + "%");
                    }
                }
                catch(Exception e)
                {
                    Log.WriteErrorLog(e);
                }
            }
        }
    }
}
