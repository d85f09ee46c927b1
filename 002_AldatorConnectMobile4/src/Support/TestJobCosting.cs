/*
 * Builds a fixed sequence of travel events on today's date and sends them as one job costing
 * message with no extra travel items. Starting from 10:00, the clock is moved forward so the
 * events fall at 10:05 (start travelling), 10:07 (arrived), 10:14 (job closed and travel reset),
 * 10:29 (job opened and travel started), 10:46 (arrived) and 10:50 (job done).
 */
using System;
using System.Collections.Generic;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;


namespace Aldator.ConnectMobile4.Support
{
    public static class TestJobCosting
    {

        static public void RunTest()
        {
            List<TravelEvent> travelEvents = new List<TravelEvent>();
            DateTime useTime = DateTime.Now.Date.AddHours(10);

            useTime = useTime.AddMinutes(5);
            travelEvents.Add(new TravelEvent.StartedTravelling { DateTimeStamp = useTime });

            useTime = useTime.AddMinutes(2);
            travelEvents.Add(new TravelEvent.Arrived { DateTimeStamp = useTime });

            useTime = useTime.AddMinutes(7);
            travelEvents.Add(new TravelEvent.JobClose { DateTimeStamp = useTime });
            // JobClose and ResetTravel share one timestamp, since useTime is not advanced between
            // them.
            travelEvents.Add(new TravelEvent.ResetTravel { DateTimeStamp = useTime });

            useTime = useTime.AddMinutes(15);
            travelEvents.Add(new TravelEvent.JobOpened { DateTimeStamp = useTime });


            travelEvents.Add(new TravelEvent.StartedTravelling { DateTimeStamp = useTime });

            useTime = useTime.AddMinutes(17);
            travelEvents.Add(new TravelEvent.Arrived { DateTimeStamp = useTime });

            useTime = useTime.AddMinutes(4);
            travelEvents.Add(new TravelEvent.JobDone { DateTimeStamp = useTime });





            Job.SendJobCostingMessage(travelEvents, new List<ExtraTravelEventItem>(), 0);



        }
    }
}
