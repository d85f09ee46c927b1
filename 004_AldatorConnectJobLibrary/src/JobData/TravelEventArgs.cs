/*
 * Carries the details of one travel event for a job as public fields with no behaviour: time,
 * vehicle, mileage, references, template, job flags and the event list, plus a Responder typed as
 * ITravelEventSentRespondable.
 */
using System;
using Aldator.Connect.Common;
using Aldator.Common;
using Android.Content;
using Java.Util;
using Android.Locations;
using Aldator.Common.DataStorage;
using Android.OS;

namespace Aldator.Connect.JobLibrary.JobData
{
    public class TravelEventArgs
    {
        public int JobId;
        public DateTime DT ;
        public string Vehicle;
        public int Mileage;
        public string ForeignRef;
        public string JobTitle;
        public bool SyncAfter;
        public bool ConnectJob;
        public TravelEvent.TravelEventList TravelEvents;
        public string Template;
        public string DisplayJobType;
        public string Description;
        public bool IsHandheldCreated;
        public bool IsChildJob;
        public ITravelEventSentRespondable Responder;
    }
}
