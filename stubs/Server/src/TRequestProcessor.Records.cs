// Stand-in for the back-office server's records of what engineers do: activities, timesheets,
// availability changes, log-in sessions and lone-worker (user protection) events.
using System;
using System.Globalization;
using System.Xml;

namespace Aldator.ServerStandIn
{
    public partial class TRequestProcessor
    {
        private void RegisterRecords()
        {
            Register("activity|done||", c => RecordAndAcknowledge(c, "activity"));
            Register("timesheet|data||", c => RecordAndAcknowledge(c, "timesheet"));
            Register("usersession|login||", UserSession);
            Register("usersession|logout||", UserSession);
            Register("availability|modify||", AvailabilityModify);
            Register("userprotection|start||", UserProtection);
            Register("userprotection|ok|*", UserProtection);
            Register("userprotection|mode|*", UserProtection);
            Register("userprotection|stop|*", UserProtection);
        }

        /// <summary>
        /// USERSESSION|LOGIN / LOGOUT: who logged in or out on the device; the user keeps the
        /// state of their last session.
        /// </summary>
        private void UserSession(TRequestContext aContext)
        {
            m_store.Record("usersession", aContext.Request, aContext.Request.Data);
            aContext.Device.SetAttribute("session", aContext.Request.Command1.ToLower());
            aContext.Reply.Result = "Session " + aContext.Request.Command1.ToLower() + " recorded";
        }

        /// <summary>
        /// USERPROTECTION|START, |OK|MODE, |MODE|MODE, |STOP[|BATTERYLOW]: the lone-worker state
        /// of the user and the time of the last check-in.
        /// </summary>
        private void UserProtection(TRequestContext aContext)
        {
            m_store.Record("userprotection", aContext.Request, aContext.Request.Data);
            XmlElement user = aContext.User;
            string command = aContext.Request.Command1.ToLower();
            user.SetAttribute("protection", command == "stop" ? "stopped" : "protected");
            if (aContext.Request.Command2 != "")
            {
                user.SetAttribute("protectionmode", aContext.Request.Command2.ToLower());
            }
            user.SetAttribute("protectionlastdt", aContext.Request.Reference != "" ? aContext.Request.Reference : TConnectReply.FormatDT(DateTime.Now));
            m_store.Save("users");
        }

        /// <summary>
        /// AVAILABILITY|MODIFY: adds an availability period for the user, or removes the one with
        /// the same type and times.
        /// </summary>
        private void AvailabilityModify(TRequestContext aContext)
        {
            XmlNode period = aContext.Request.Data == null ? null : aContext.Request.Data.SelectSingleNode("availabilityperiod");
            if (period == null)
            {
                aContext.Reply.NotOK(TRespondCode.COULD_NOT_RECORD_DATA, "No availability period");
                return;
            }
            string action = aContext.Request.DataValue("action", "").ToLower();
            string type = aContext.Request.DataValue("type", "");
            string from = aContext.Request.DataValue("fromdt", "");
            string to = aContext.Request.DataValue("todt", "");
            string userID = aContext.UserID.ToLower();
            XmlDocument doc = m_store.Doc("diary");
            if (action == "add")
            {
                XmlElement item = doc.CreateElement("availability");
                item.SetAttribute("id", m_store.NextID(m_store.Diary, "nextavailabilityid", 1).ToString());
                item.SetAttribute("user", userID);
                item.SetAttribute("type", type);
                item.SetAttribute("fromdt", from);
                item.SetAttribute("todt", to);
                item.SetAttribute("deleted", "N");
                DateTime fromDT;
                item.SetAttribute("weekday", DateTime.TryParse(from, CultureInfo.InvariantCulture, DateTimeStyles.None, out fromDT)
                    ? ((int)fromDT.DayOfWeek).ToString() : "0");
                item.SetAttribute("updateddt", TConnectReply.FormatDT(DateTime.Now));
                m_store.Diary.AppendChild(item);
                aContext.Reply.Result = item.GetAttribute("id");
            }
            else if (action == "remove")
            {
                bool found = false;
                foreach (XmlElement item in m_store.Diary.SelectNodes("availability[@user='" + userID + "']"))
                {
                    if (item.GetAttribute("type") == type && SameDT(item.GetAttribute("fromdt"), from) && SameDT(item.GetAttribute("todt"), to))
                    {
                        item.SetAttribute("deleted", "Y");
                        item.SetAttribute("updateddt", TConnectReply.FormatDT(DateTime.Now));
                        found = true;
                    }
                }
                if (!found)
                {
                    aContext.Reply.NotOK(TRespondCode.COULD_NOT_RECORD_DATA, "No such availability period");
                    return;
                }
            }
            else
            {
                aContext.Reply.NotOK(TRespondCode.COULD_NOT_RECORD_DATA, "Unknown availability action " + action);
                return;
            }
            m_store.Save("diary");
        }

        private static bool SameDT(string aFirst, string aSecond)
        {
            DateTime first, second;
            return DateTime.TryParse(aFirst, CultureInfo.InvariantCulture, DateTimeStyles.None, out first) &&
                   DateTime.TryParse(aSecond, CultureInfo.InvariantCulture, DateTimeStyles.None, out second) &&
                   first == second;
        }
    }
}
