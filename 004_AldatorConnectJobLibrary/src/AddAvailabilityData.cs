/*
 * Holds the choices made while adding one availability span picked with two clicks: the two click
 * times (in either order), a type name, and a deadline. GetStartDT and GetEndDT put the two clicks
 * in order. GetDuration measures the gap between them, and GetConfirmationMessage uses the ordered
 * times to build the question shown to the user. Both click times must be set before any of these
 * methods is called, because each one reads .Value on both of them.
 */
using System;
using Android.Content;
using Android.Widget;
using System.Text;

namespace Aldator.Connect.JobLibrary
{
    public class AddAvailabilityData
    {
        public AddAvailabilityData()
        {
            // The deadline is fixed once, at construction, as two minutes after the time returned
            // by TConverting.GetCurrentDT; later clicks do not move it.
            TimeOut = Aldator.Common.TConverting.GetCurrentDT().AddMinutes(2); 
        }
        public string AvailabilityType { get; set; }

        public DateTime? FirstClickDT { get; set; }

        public DateTime? SecondClickDT { get; set; }

        public DateTime TimeOut { get; set; }

        public bool IsConfirmationDialogOpen { get; set; }
        public bool HasTimeOutExpired { get; set; }

        public DateTime GetStartDT()
        {
            // Picks the earlier click whichever was made first, e.g. first 14:00 and second 09:30
            // give a start of 09:30; equal times give that same value.
            DateTime startDT = FirstClickDT.Value < SecondClickDT.Value ? FirstClickDT.Value : SecondClickDT.Value;

            return startDT;
        }

        public DateTime GetEndDT()
        {
            DateTime endDT = FirstClickDT.Value > SecondClickDT.Value ? FirstClickDT.Value : SecondClickDT.Value;

            return endDT;
        }

        public int GetDuration()
        {
            // The sign is dropped, so the click order does not matter: 09:30 and 11:15 give 105
            // either way. The cast truncates, so 90.5 minutes becomes 90.
            TimeSpan ts = FirstClickDT.Value - SecondClickDT.Value;
            
            return (int)Math.Abs(ts.TotalMinutes);
        }

        /// <param name="isSingleDayMode"> if in Day Mode, the time of the start and end is included in the confirmation message </param>
        public string GetConfirmationMessage(bool isSingleDayMode)
        {
            StringBuilder sb = new StringBuilder();

            DateTime startDT = GetStartDT();
            DateTime endDT = GetEndDT();

            // Single-day mode shows both times and only the start date, e.g. "from 09:30 to 11:15
            // on 05 Mar". The other mode shows two dates and no times.
            if (isSingleDayMode)
            {
                sb.Append("Are you sure you want to add ");
                sb.Append(AvailabilityType);
                sb.Append(" from ");
                sb.Append(startDT.ToString("HH:mm"));
                sb.Append(" to ");
                sb.Append(endDT.ToString("HH:mm"));
                sb.Append(" on ");
                // The date comes from the start only, so if the end falls on another day that day
                // is not shown.
                sb.Append(startDT.ToString("dd MMM"));
                sb.Append("?");
            }
            else
            {
                sb.Append("Are you sure you want to add ");
                sb.Append(AvailabilityType);
                sb.Append(" from ");
                sb.Append(startDT.ToString("dd/MM/yyyy")); 
                sb.Append(" to ");
                sb.Append(endDT.ToString("dd/MM/yyyy"));
                sb.Append("?");
            }
            
            return sb.ToString();
        }

    }
}
