using System;
using Aldator.Common.DataStorage;

namespace Aldator.Common
{
    /// <summary>
    /// Timer procedure that logs the user off when no screen has been used for the idle timeout.
    /// The check is made only when idle checking is on and the time of day is before
    /// TimeBeforeCheckIdleState or after TimeAfterCheckIdleState, i.e. outside the working day.
    /// </summary>
    public class CheckGUIActivity : TimerProcedure
    {
        public CheckGUIActivity(int aInterval, string aProcedureName) :
            base(aInterval, aProcedureName, false)
        {
        }

        protected override void Run()
        {
            if (!IdleStateSettings.CheckIdleState)
            {
                return;
            }

            DateTime lNow = TConverting.GetCurrentDT();
            if (lNow.TimeOfDay >= IdleStateSettings.TimeBeforeCheckIdleState && lNow.TimeOfDay <= IdleStateSettings.TimeAfterCheckIdleState)
            {
                return;
            }

            AppStorage lAppStorage = AppStorage.GetAppStorageInstance();
            DateTime lLastGUIActivity = lAppStorage.LastGUIActivityDT;
            TimeSpan lIdleTimeout = TimeSpan.FromMinutes(IdleStateSettings.IdleTimeoutMins);

            if (lNow - lLastGUIActivity >= lIdleTimeout)
            {
                Log.WriteLog("No GUI activity since [" + lLastGUIActivity.ToString("yyyy-MM-dd HH:mm:ss") + "]", ELogType.TIMER);
                lAppStorage.CallForceLogOff(AppStorage.ForceLogOffReason.Idle, "No screen has been used for " + IdleStateSettings.IdleTimeoutMins + " minutes");
            }
        }
    }
}
