/*
 * Decides whether this is the first run of the day from the last-run time held in local shared
 * preferences.
 */
using System;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    public class TFirstTimer
    {
        public static bool IsFirstRun
        {
            get
            {
                DateTime lastRun = TSharedPrefSetupBase.Local.LastRun;                
                // A run at 23:00 and the next at 08:00 are only 9 hours apart but still count,
                // through the calendar-date check below.
                if (TConverting.GetCurrentDT().Subtract(lastRun).TotalDays > 1)
                    return true;
                else
                    return lastRun.Date < TConverting.GetCurrentDT().Date;                    
            }
        }        
    }
}
