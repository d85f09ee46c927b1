/*
 * Models a job's timestamped travel milestones (started travelling, arrived, job opened, done,
 * closed, reset, plus app start/stop and extra markers) as subclasses of one abstract event. Each
 * subclass reports an EProcessType, and most of them read and write their own XML element. The
 * nested TravelEventList keeps these events in timestamp order and, under a per-list lock, answers
 * queries for the latest event, the latest of one type, or everything after the most recent
 * ResetTravel. Separately, the static CreateMessage builds an outgoing JOB/TRAVELEVENT
 * ConnectMessage whose payload carries the event text, time, optional vehicle, mileage, reason and
 * GPS; the subclasses' own CreateMessage methods only fix the description text. The persisted XML
 * and the message payload use different layouts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Connect.Common.GPS;
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.JobLibrary.JobData
{
    public abstract class TravelEvent : IDataStructBase
    {

        /// <summary>
        /// List of travel events. Add, Contains and the Get methods, which sort the list in place,
        /// all take the lock.
        /// </summary>
        public class TravelEventList : List<TravelEvent>
        {

            /// <summary>
            /// Compares exact runtime types, so subclasses of the given type do not count. For
            /// example, Contains(typeof(TravelEvent)) is false for every list, because TravelEvent
            /// is abstract and no element's type is exactly that.
            /// </summary>
            public bool Contains( Type aTravelEvent)
            {
                lock (m_syncObject)
                {
                    foreach (TravelEvent lTravelEvent in this)
                    {
                        if (lTravelEvent.GetType() == aTravelEvent)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// Sorts ascending by timestamp in place, so the last element is the newest; an empty
            /// list gives null. List.Sort is not stable, so when several events share the newest
            /// timestamp, which of them comes back is not fixed.
            /// </summary>
            public TravelEvent GetLatestTravelEvent()
            {
                //Sort by timestamp
                lock (m_syncObject)
                {
                    if (this.Count > 0)
                    {
                        this.Sort(new SortTravelEvents());
                        return this[this.Count - 1];
                    }
                    return null;
                }
            }

            /// <summary>
            /// Walks back from the newest event and stops at the first ResetTravel it meets, so the
            /// result is newest first, not oldest first. For example, with events at 08:00 Start,
            /// 09:00 Reset, 10:00 Start and 10:30 Arrived, the result is [Arrived, Start 10:00].
            /// With no reset, the whole list comes back reversed; if the newest event is a reset,
            /// the result is empty.
            /// </summary>
            public TravelEventList GetAllTravelEventsSinceLastResetEventOrderedChronologically()
            {
                lock (m_syncObject)
                {
                    TravelEvent.TravelEventList lSelection = new TravelEvent.TravelEventList();

                    if (this.Count > 0)
                    {
                        this.Sort(new SortTravelEvents());
                        //loop back from the end ase we want the latest ones only till we hit the first ResetEvent
                        for (int i = this.Count - 1; i >= 0; --i)
                        {
                            // The "is" test also matches any subclass of ResetTravel. The reset
                            // itself is never included in the selection.
                            if (this[i] is ResetTravel)
                                break;
                            lSelection.Add(this[i]);
                        }
                    }
                    return lSelection;
                }
            }



            /// <summary>
            /// Adds a travel event and keeps the list sorted by time
            /// </summary>
            public new void Add(TravelEvent tEvent)
            {
                lock (m_syncObject)
                {
                    base.Add(tEvent);

                    // The whole list is re-sorted on every add. This keeps the list ordered by
                    // timestamp, using the same ascending order as SortTravelEvents.
                    base.Sort(delegate(TravelEvent x, TravelEvent y)
                    {
                        return System.DateTime.Compare(x.DateTimeStamp, y.DateTimeStamp);
                    });
                }
            }

            /// <summary>
            /// Writes one log line per event, giving its process type and a day, month and time
            /// stamp. It takes no lock while it enumerates.
            /// </summary>
            private void LogTravelEvents()
            {
                Log.WriteLog("Logging travel events", ELogType.notSet);
                foreach (TravelEvent tv in this)
                    Log.WriteLog(tv.ProcessType.ToString() + ": " + tv.DateTimeStamp.ToString("dd MMM HH:mm:ss"), ELogType.notSet);
            }

            /// <summary>
            /// Gets the latest event of a type
            /// </summary>
            public TravelEvent GetLatestTravelEvent(Type aTravelEventType)
            {
                lock (m_syncObject)
                {
                    if (this.Count > 0)
                    {
                        //Sort by timestamp
                        this.Sort(new SortTravelEvents());
                        //loop back from the end as we want the latest one of that type
                        for (int i = this.Count - 1; i >= 0; --i)
                        {
                            if (this[i].GetType() == aTravelEventType)
                                return this[i];
                        }
                    }
                    return null;
                }
            }

            /// <summary>
            /// Each list has its own lock object, so two lists never block each other, and only
            /// this list's own methods use it.
            /// </summary>
            private object m_syncObject = new object();

            /// <summary>
            /// Orders ascending by DateTimeStamp, which puts the oldest event first and the newest
            /// last. Every lookup above relies on that order.
            /// </summary>
            public class SortTravelEvents : IComparer<TravelEvent>
            {
                public int Compare(TravelEvent x, TravelEvent y)
                {
                    return x.DateTimeStamp.CompareTo(y.DateTimeStamp);
                }
            }

        }


        /// <summary>
        /// A vehicle name and an integer mileage, saved as "vehicle" and "mileage" children of
        /// whatever node the caller passes in.
        /// </summary>
        public class MileageDetails : TDataStructBase
        {
            public string Vehicle
            {
                get { return m_Vehicle; }
                set { m_Vehicle = value; }
            }
            private string m_Vehicle = "";

            private int m_MileageValue;
            public int MileageValue
            {
                get { return m_MileageValue; }
                set { m_MileageValue = value; }
            }

            public override void LoadFromXML(XmlNode aParrentNode)
            {
                m_Vehicle = XMLFuncs.ReadSingleNodeValue(aParrentNode, "vehicle", "");
                // A missing "mileage" child reads as the default 0, and a missing "vehicle" as an
                // empty string.
                m_MileageValue = TConverting.ToInt(XMLFuncs.ReadSingleNodeValue(aParrentNode, "mileage", 0));
            }

            public override void SaveToXML(XmlDocument aXMLDoc, XmlNode aParrentNode)
            {
                XMLFuncs.WriteNode(aXMLDoc, aParrentNode, "vehicle", Vehicle);
                XMLFuncs.WriteNode(aXMLDoc, aParrentNode, "mileage", MileageValue.ToString());
            }

            public override void ClearValues()
            {
                m_Vehicle = "";
                m_MileageValue = 0;
            }
        }
        /// <summary>
        /// Created once per event and filled in place by LoadFromXML, so callers holding the
        /// Mileage reference always see the current values.
        /// </summary>
        private readonly MileageDetails m_Mileage = new MileageDetails();
        public MileageDetails Mileage
        {
            get { return m_Mileage; }
        }

        /// <summary>
        /// StartedTravelling, Arrived, JobOpened, JobDone, JobClose and ResetTravel return their
        /// own values; ConnectStopped, ConnectStarted and Extra all return notSet.
        /// </summary>
        public abstract EProcessType ProcessType { get; }

        /// <summary>
        /// Stays null unless a "gps" child was loaded or a caller set it; the save methods write no
        /// GPS element when it is null.
        /// </summary>
        public TGPSReading Gps { get; set; }

        public abstract void LoadFromXML(XmlNode aParrentNode);
        public abstract void SaveToXML(XmlDocument aXMLDoc, XmlNode aParrentNode);
        public abstract void ClearValues();



        /// <summary>
        /// The job ID is passed through IDManager.GetJobIDForServer before going into the message
        /// header; ConnectStarted and ConnectStopped pass 0. The built payload is "data", holding
        /// one "travelevent" element whose children come in this order: cradle, event, dt, then
        /// reason, vehicle and mileage when present, and gps last. The time is written without a
        /// zone offset.
        /// </summary>
        public static ConnectMessage CreateMessage(string aTravelDescription, int aJobID, DateTime aTimeOfEvent, string aVehicle, int aMileage, TGPSReading aGPSReading, string extraInfo = "")
        {
            //XMLData format:

            // <data>
            //    <travelevent>
            //      <event></ event >
            //      <dt></ dt >
            //      <gps></ gps >
            //    </ travelevent >
            //</ data >

            ConnectMessage m = BaseHttpFuncs.CreateConnectMessage("JOB",
                "TRAVELEVENT", "", "", "", IDManager.GetJobIDForServer(aJobID));



            XmlDocument lDoc = new XmlDocument();
            XmlElement lCMDNode = lDoc.CreateElement("data");
            XmlElement lTopNode = lDoc.CreateElement("travelevent");
            XmlElement lEvent = lDoc.CreateElement("event");
            XmlElement lReason = lDoc.CreateElement("reason");

            // The cradle element is always added, and its "in" attribute is always "Y"; no
            // argument changes it.
            XmlElement cradleNode = lDoc.CreateElement("cradle");
            XmlAttribute inAttr = lDoc.CreateAttribute("in");

            XmlElement lDT = lDoc.CreateElement("dt");
            lEvent.InnerText = aTravelDescription;
            lReason.InnerText = extraInfo;
            inAttr.InnerText = "Y";
            lDT.InnerText = aTimeOfEvent.ToString( "yyyy-MM-ddTHH:mm:ss");

            cradleNode.Attributes.Append(inAttr);
            lTopNode.AppendChild(cradleNode);


            lTopNode.AppendChild( lEvent);
            lTopNode.AppendChild( lDT);
            // The reason element is always created but only attached when extraInfo is non-empty.
            // So a ConnectStopped message with an empty reason carries no "reason" child at all.
            if( extraInfo != "")
                lTopNode.AppendChild(lReason);

            // The vehicle must not be null, because it is trimmed before the check.
            // Whitespace-only text counts as no vehicle and is omitted.
            aVehicle = aVehicle.Trim();
            if (aVehicle != "")
            {
                XMLFuncs.WriteNode(lDoc, lTopNode, "vehicle", aVehicle);
            }
            // A mileage of 0 is omitted, so a real zero reading cannot be told apart from "not
            // given".
            if (aMileage != 0)
            {
                XMLFuncs.WriteNode(lDoc, lTopNode, "mileage", aMileage);
            }
            lCMDNode.AppendChild(lTopNode);

            // GPS is appended after the travelevent node is already inside "data", so it still
            // ends up as the last child of travelevent.
            if (aGPSReading != null)
            {
                XmlElement lGpsNode = aGPSReading.SaveXML(lDoc);
                lTopNode.AppendChild(lGpsNode);
            }
            // The "data" element is never made the document element of lDoc; the detached element
            // itself is handed to the message.
            m.CData.XMLData = lCMDNode;

            return m;
        }

        public class StartedTravelling : TravelEvent
        {
            /// <summary>
            /// Sends the fixed text "Started Travelling" with the vehicle, mileage and GPS passed
            /// through.
            /// </summary>
            public static ConnectMessage CreateMessage(int aJobID, DateTime aTimeOfEvent, string aVehicle, int aMileage, TGPSReading aGPSReading)
            {
                return CreateMessage("Started Travelling", aJobID, aTimeOfEvent, aVehicle, aMileage, aGPSReading);
            }
            public override string ToString()
            {
                return "StartedTravelling: DateTime = " + DateTimeStamp.ToString();
            }
            public override EProcessType ProcessType
            {
                get { return EProcessType.starttravelling; }
            }
            /// <summary>
            /// The node passed in must be the element that SaveToXML wrote, not its parent, because
            /// its children are read directly. Names are matched case-sensitively here, unlike the
            /// other subclasses, which lower-case them first, so a "DT" child would fall to the
            /// default branch.
            /// </summary>
            public override void LoadFromXML(XmlNode aParrentNode)
            {
                foreach (XmlNode lNode in aParrentNode.ChildNodes)
                {
                    switch (lNode.Name)
                    {
                        case "dt":
                            DateTimeStamp = TConverting.ToDateTime(lNode.InnerText);
                            break;
                        case "gps":
                            Gps = new TGPSReading();
                            Gps.LoadXML(lNode);
                            break;
                        case "mileage":
                            this.Mileage.LoadFromXML(lNode);
                            break;
                        // Accepting "travellingcount" and ignoring it keeps such older data from
                        // raising the unknown-node alert or warning.
                        case "travellingcount": //no longer used
                            break;
                        // An unknown child never stops the load: beta builds send an alert, other
                        // builds write a warning, and the loop goes on.
                        default:
                            string lMessage = "Unknown data node in details of startedtraveling event [" + lNode.Name + "]";
                            if (TSetupBase.GeneralInfo.IsBetaVersion)
                            {
                                AlertHandler.SendAlert(3672, lMessage);
                            }
                            else
                            {
                                Log.WriteLog(lMessage, ELogType.warning );
                            }
                            break;
                    }
                }
            }
            public override void SaveToXML(XmlDocument aXMLDoc, XmlNode aParrentNode)
            {
                // The "mileage" wrapper written below holds MileageDetails' own "vehicle" and
                // "mileage" children; LoadFromXML hands that wrapper back to Mileage.LoadFromXML.
                // Here the order is dt, gps, mileage, while Arrived and JobOpened write mileage
                // before gps; the loaders do not depend on order.
                XmlNode lTravelNode = XMLFuncs.WriteNode(aXMLDoc, aParrentNode, "startedtravelling", "");

                XMLFuncs.WriteNode(aXMLDoc, lTravelNode, "dt", DateTimeStamp.ToString("yyyy-MM-ddTHH:mm:ss"));

                if (Gps != null)
                {
                    lTravelNode.AppendChild(Gps.SaveXML(aXMLDoc));
                }

                Mileage.SaveToXML(aXMLDoc, XMLFuncs.WriteNode(aXMLDoc, lTravelNode, "mileage", ""));
            }

            /// <summary>
            /// Left empty, so the timestamp, GPS and mileage all keep their values after a clear.
            /// </summary>
            public override void ClearValues()
            {

            }
        }

        public class JobOpened : TravelEvent
        {

            /// <summary>
            /// Sends "Job Opened" with an empty vehicle and zero mileage, so neither element
            /// appears in the message.
            /// </summary>
            public static ConnectMessage CreateMessage(DateTime aTimeOfEvent, int aJobID, TGPSReading aGPSReading)
            {
                return CreateMessage("Job Opened", aJobID, aTimeOfEvent, "", 0, aGPSReading);
            }

            /// <summary>
            /// Child names are lower-cased first, so matching ignores case; mileage is read into
            /// the shared Mileage object.
            /// </summary>
            public override void LoadFromXML(XmlNode aParrentNode)
            {
                foreach (XmlNode lNode in aParrentNode.ChildNodes)
                {
                    switch (lNode.Name.ToLower())
                    {
                        case "dt":
                            DateTimeStamp = TConverting.ToDateTime(lNode.InnerText);
                            break;
                        case "gps":
                            Gps = new TGPSReading();
                            Gps.LoadXML(lNode);
                            break;
                        case "mileage":
                            this.Mileage.LoadFromXML(lNode);
                            break;
                        default:
                            string lMessage = "Unknown data node in details of arrived event [" + lNode.Name + "]";
                            if (TSetupBase.GeneralInfo.IsBetaVersion)
                            {
                                AlertHandler.SendAlert(3673, lMessage);
                            }
                            else
                            {
                                Log.WriteLog(lMessage, ELogType.warning );
                            }
                            break;
                    }
                }
            }
            public override void SaveToXML(XmlDocument aXMLDoc, XmlNode aParrentNode)
            {
                XmlNode lTravelNode = XMLFuncs.WriteNode(aXMLDoc, aParrentNode, "jobopened", "");
                XMLFuncs.WriteNode(aXMLDoc, lTravelNode, "dt", DateTimeStamp.ToString("yyyy-MM-ddTHH:mm:ss"));

                Mileage.SaveToXML(aXMLDoc, XMLFuncs.WriteNode(aXMLDoc, lTravelNode, "mileage", ""));

                if (Gps != null)
                {
                    lTravelNode.AppendChild(Gps.SaveXML(aXMLDoc));
                }
            }

            public override void ClearValues()
            {

            }
            public override EProcessType ProcessType
            {
                get { return EProcessType.jobopened; }
            }

        }


        /// <summary>
        /// Marks an event where Connect was stopped
        /// </summary>
        public class ConnectStopped : TravelEvent
        {

            /// <summary>
            /// Job ID 0 is sent, and the reason text becomes a "reason" element only when it is
            /// non-empty.
            /// </summary>
            public static ConnectMessage CreateMessage(DateTime aTimeOfEvent, TGPSReading aGPSReading, string reason)
            {
                return CreateMessage("Connect Stopped", 0, aTimeOfEvent, "", 0, aGPSReading, reason);
            }

            public override EProcessType ProcessType
            {
                get { return EProcessType.notSet; }
            }

            /// <summary>
            /// Loading reads nothing and saving writes nothing, not even a wrapper element, so this
            /// event exists only in memory.
            /// </summary>
            public override void LoadFromXML(XmlNode aParrentNode){ }

            public override void SaveToXML(XmlDocument aXMLDoc, XmlNode aParrentNode) { }

            public override void ClearValues()
            {
            }
        }


        /// <summary>
        /// Marks an event where the app was started
        /// </summary>
        public class ConnectStarted : TravelEvent
        {
            /// <summary>
            /// Sends "Connect Started" with job ID 0 and no vehicle, mileage or reason.
            /// </summary>
            public static ConnectMessage CreateMessage(DateTime aTimeOfEvent, TGPSReading aGPSReading)
            {
                return CreateMessage("Connect Started", 0, aTimeOfEvent, "", 0, aGPSReading);
            }

            public override EProcessType ProcessType
            {
                get { return EProcessType.notSet; }
            }

            /// <summary>
            /// Like ConnectStopped, this event is neither read from nor written to XML.
            /// </summary>
            public override void LoadFromXML(XmlNode aParrentNode){}
            public override void SaveToXML(XmlDocument aXMLDoc, XmlNode aParrentNode){}
            public override void ClearValues()
            {
            }
        }


        /// <summary>
        /// Has no CreateMessage of its own. Within a TravelEventList it marks the boundary where
        /// GetAllTravelEventsSinceLastResetEventOrderedChronologically stops.
        /// </summary>
        public class ResetTravel : TravelEvent
        {
            public override EProcessType ProcessType
            {
                get { return EProcessType.resettravel; }
            }
            public override void LoadFromXML(XmlNode aParrentNode)
            {
                foreach (XmlNode lNode in aParrentNode.ChildNodes)
                {
                    switch (lNode.Name.ToLower())
                    {
                        case "dt":
                            DateTimeStamp = TConverting.ToDateTime(lNode.InnerText);
                            break;
                        case "gps":
                            Gps = new TGPSReading();
                            Gps.LoadXML(lNode);
                            break;
                        // A "mileage" child is accepted so that it raises no alert, but its value
                        // is thrown away, and SaveToXML never writes mileage for this event.
                        case "mileage":
                            break;
                        default:
                            string lMessage = "Unknown data node in details of ResetTravel event [" + lNode.Name + "]";
                            if (TSetupBase.GeneralInfo.IsBetaVersion)
                            {
                                AlertHandler.SendAlert(4985, lMessage);
                            }
                            else
                            {
                                Log.WriteLog(lMessage, ELogType.warning );
                            }
                            break;
                    }
                }
            }
            public override void SaveToXML(XmlDocument aXMLDoc, XmlNode aParrentNode)
            {
                XmlNode lTravelNode = XMLFuncs.WriteNode(aXMLDoc, aParrentNode, "resettravel", "");

                XMLFuncs.WriteNode(aXMLDoc, lTravelNode, "dt", DateTimeStamp.ToString("yyyy-MM-ddTHH:mm:ss"));

                if (Gps != null)
                {
                    lTravelNode.AppendChild(Gps.SaveXML(aXMLDoc));
                }
            }
            public override void ClearValues()
            {
            }
        }

        public class Extra : TravelEvent
        {

            /// <summary>
            /// The sent text is the enum value's name, a space, then the description. No vehicle,
            /// mileage or GPS is sent.
            /// </summary>
            public static ConnectMessage CreateMessage( int aJobID, DateTime aTimeOfEvent, string description, ExtraTravelEventType type)
            {
                return CreateMessage(type.ToString() + " " + description, aJobID, aTimeOfEvent, "", 0, null);
            }

            public override EProcessType ProcessType
            {
                get { return EProcessType.notSet; }
            }

            public override string ToString()
            {
                return "Extra: DateTime = " + DateTimeStamp.ToString();
            }
            /// <summary>
            /// Loading and saving do nothing, so the timestamp of an Extra event is never
            /// persisted.
            /// </summary>
            public override void LoadFromXML(XmlNode aParrentNode)
            {
            }
            public override void SaveToXML(XmlDocument aXMLDoc, XmlNode aParrentNode)
            {
            }

            public override void ClearValues()
            {
            }
        }

        public class Arrived : TravelEvent
        {

            /// <summary>
            /// Sends the fixed text "Arrived" with the vehicle, mileage and GPS passed through.
            /// </summary>
            public static ConnectMessage CreateMessage(int aJobID, DateTime aTimeOfEvent, string aVehicle, int aMileage, TGPSReading aGPSReading)
            {
                return CreateMessage("Arrived", aJobID, aTimeOfEvent, aVehicle, aMileage, aGPSReading);
            }
            public override string ToString()
            {
                return "Arrived: DateTime = " + DateTimeStamp.ToString();
            }
            public override EProcessType ProcessType
            {
                get { return EProcessType.arrived; }
            }
            /// <summary>
            /// Child names are matched in lower case; the "mileage" child is read into the shared
            /// Mileage object.
            /// </summary>
            public override void LoadFromXML(XmlNode aParrentNode)
            {
                foreach (XmlNode lNode in aParrentNode.ChildNodes)
                {
                    switch (lNode.Name.ToLower())
                    {
                        case "dt":
                            DateTimeStamp = TConverting.ToDateTime(lNode.InnerText);
                            break;
                        case "gps":
                            Gps = new TGPSReading();
                            Gps.LoadXML(lNode);
                            break;
                        case "mileage":
                            this.Mileage.LoadFromXML(lNode);
                            break;
                        default:
                            string lMessage = "Unknown data node in details of arrived event [" + lNode.Name + "]";
                            if (TSetupBase.GeneralInfo.IsBetaVersion)
                            {
                                AlertHandler.SendAlert(3673, lMessage);
                            }
                            else
                            {
                                Log.WriteLog(lMessage, ELogType.warning );
                            }
                            break;
                    }
                }
            }
            public override void SaveToXML(XmlDocument aXMLDoc, XmlNode aParrentNode)
            {
                XmlNode lTravelNode = XMLFuncs.WriteNode(aXMLDoc, aParrentNode, "arrived", "");
                XMLFuncs.WriteNode(aXMLDoc, lTravelNode, "dt", DateTimeStamp.ToString("yyyy-MM-ddTHH:mm:ss"));

                Mileage.SaveToXML(aXMLDoc, XMLFuncs.WriteNode(aXMLDoc, lTravelNode, "mileage", ""));

                if (Gps != null)
                {
                    lTravelNode.AppendChild(Gps.SaveXML(aXMLDoc));
                }
            }
            public override void ClearValues()
            {

            }
        }


        public class JobClose : TravelEvent
        {

            public override string ToString()
            {
                return "JobClose: DateTime = " + DateTimeStamp.ToString();
            }
            public override EProcessType ProcessType
            {
                get { return EProcessType.close; }
            }
            /// <summary>
            /// Only "dt" and "gps" are read; any other child is skipped silently, with no alert or
            /// warning.
            /// </summary>
            public override void LoadFromXML(XmlNode aParrentNode)
            {
                foreach (XmlNode lNode in aParrentNode.ChildNodes)
                {
                    switch (lNode.Name.ToLower())
                    {
                        case "dt":
                            DateTimeStamp = TConverting.ToDateTime(lNode.InnerText);
                            break;
                        case "gps":
                            Gps = new TGPSReading();
                            Gps.LoadXML(lNode);
                            break;
                    }
                }
            }
            /// <summary>
            /// Written under a "close" wrapper holding only the timestamp and optional GPS; no
            /// mileage is saved.
            /// </summary>
            public override void SaveToXML(XmlDocument aXMLDoc, XmlNode aParrentNode)
            {
                XmlNode lTravelNode = XMLFuncs.WriteNode(aXMLDoc, aParrentNode, "close", "");
                XMLFuncs.WriteNode(aXMLDoc, lTravelNode, "dt", DateTimeStamp.ToString("yyyy-MM-ddTHH:mm:ss"));

                if (Gps != null)
                {
                    lTravelNode.AppendChild(Gps.SaveXML(aXMLDoc));
                }
            }
            public override void ClearValues()
            {
            }
        }

        public class JobDone : TravelEvent
        {
            public override EProcessType ProcessType
            {
                get { return EProcessType.done; }
            }

            public JobDone()
            {
            }
            /// <summary>
            /// Sets the timestamp up front; the parameterless constructor leaves it at
            /// DateTime.MinValue until it is loaded or set.
            /// </summary>
            public JobDone(DateTime adt)
            {
                DateTimeStamp = adt;
            }


            public override string ToString()
            {
                return "JobDone: DateTime = " + DateTimeStamp.ToString();
            }
            /// <summary>
            /// Like JobClose, it reads only "dt" and "gps" and ignores any other child without a
            /// warning.
            /// </summary>
            public override void LoadFromXML(XmlNode aParrentNode)
            {
                foreach (XmlNode lNode in aParrentNode.ChildNodes)
                {
                    switch (lNode.Name.ToLower())
                    {
                        case "dt":
                            DateTimeStamp = TConverting.ToDateTime(lNode.InnerText);
                            break;
                        case "gps":
                            Gps = new TGPSReading();
                            Gps.LoadXML(lNode);
                            break;
                    }
                }
            }
            public override void SaveToXML(XmlDocument aXMLDoc, XmlNode aParrentNode)
            {
                XmlNode lTravelNode = XMLFuncs.WriteNode(aXMLDoc, aParrentNode, "done", "");

                XMLFuncs.WriteNode(aXMLDoc, lTravelNode, "dt", DateTimeStamp.ToString("yyyy-MM-ddTHH:mm:ss"));

                if (Gps != null)
                {
                    lTravelNode.AppendChild(Gps.SaveXML(aXMLDoc));
                }
            }
            public override void ClearValues()
            {
            }
        }

        /// <summary>
        /// Defaults to DateTime.MinValue, so an event never given a time sorts before all others in
        /// a TravelEventList. The property itself takes no lock.
        /// </summary>
        public DateTime DateTimeStamp { get; set; }
    }

}
