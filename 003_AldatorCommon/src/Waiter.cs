/*
 * Blocks the calling thread until a condition delegate reports that the work is no longer in
 * progress, or until a timeout passes.
 */
using System;
using System.Threading;

namespace Aldator.Common
{
    public class Waiter
    {
        public delegate bool DInProgress();

        /// <summary>
        /// Polls once a second and returns true once the condition turns false. It returns false
        /// when, after a sleep, more than aTimeOut has passed since the start, even if the
        /// condition cleared during that sleep; a 5-second timeout on a condition that never clears
        /// gives false after about five or six sleeps.
        /// </summary>
        public static bool Delay(DInProgress aInProgress, TimeSpan aTimeOut, bool aDoEvents, string aDescription)
        {
            var debugModeLocal = false;

            // Entry and exit are logged only when a wait is actually needed.
            if (aInProgress())
            {
                debugModeLocal = true;
                Log.WriteLog(ELogLevel.Developer
                    , "Entering in WAIT loop: " + aDescription, 
                    ELogType.OTHER);
            }

            var pause = new TimeSpan(0, 0, 1);
            var startTime = TConverting.GetCurrentDT();
            while (aInProgress())
            {
                Thread.Sleep((int)pause.TotalMilliseconds);
                
                var endTime = TConverting.GetCurrentDT(); 
                if ((endTime - startTime) > aTimeOut)
                {
                    Log.WriteLog(ELogLevel.Standard,
                        "Breaking WAIT loop: " + aDescription
                        + ", timeout: " + aTimeOut, ELogType.OTHER);
                    return false;
                }
            }

            if (debugModeLocal)
            {
                Log.WriteLog(ELogLevel.Developer,
                    "Exiting from WAIT loop: " + aDescription + " in normal state",
                     ELogType.OTHER);
            }

            return true;
        }
    }
}
