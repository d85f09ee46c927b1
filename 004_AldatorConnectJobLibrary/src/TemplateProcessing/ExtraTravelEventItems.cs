/*
 * Holds timed start and stop entries, each with a description, and a list type that writes them
 * into a job's XML, reads them back and finds the latest one. ExtraTravelEventItemList.SaveToXML
 * creates one items node and has each entry append its own item node under it. LoadFromXML
 * rebuilds the entries from the item nodes in the order they are found. Each entry can also send
 * itself to the server, which is followed straight away by a synchronisation request.
 */
using Aldator.Common;
using Aldator.Connect.Common.ServerCommunication;
using static Aldator.Connect.JobLibrary.JobData.TravelEvent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class ExtraTravelEventItemList : List<ExtraTravelEventItem>
    {
        /// <summary>
        /// The items wrapper is written before the loop, so it is written even when the list is
        /// empty.
        /// </summary>
        public void SaveToXML(XmlDocument doc, XmlElement eExtraTravelEvents)
        {
            XmlNode xItems = XMLFuncs.WriteNode(doc, eExtraTravelEvents, "items", "");
            foreach (ExtraTravelEventItem item in this)
            {
                item.SaveToXML(doc, xItems);
            }
        }

        internal static ExtraTravelEventItemList LoadFromXML(XmlElement nJobDetail)
        {
            ExtraTravelEventItemList items = new ExtraTravelEventItemList();
            // Each item node returned by XMLFuncs.FindNodes under the given element is parsed on
            // its own and kept in the returned order.
            List<XmlNode> itemNodes = XMLFuncs.FindNodes("item", nJobDetail);
            foreach (XmlNode itemNode in itemNodes)
            {
                items.Add(ExtraTravelEventItem.LoadFromXML(itemNode));
            }
            return items;
        }

        /// <summary>
        /// Returns the event with the latest DT. If events share that exact time, the last in the list is returned.
        /// </summary>
        public ExtraTravelEventItem GetMostRecentEvent()
        {
            // An empty list returns null here; without this check Last would throw, because no
            // element would match.
            if (Count == 0)
            {
                return null;
            }

            // Example: entries at 10:00, 11:00 and 11:00 give a maximum of 11:00, and Last then
            // picks the third entry.
            return this.Last(e => e.DT == this.Select(t => t.DT).Max());
        }
    }

    public class ExtraTravelEventItem
    {
        private string m_description;
        private DateTime m_dt;
        private ExtraTravelEventType m_type;

        #region Properties
        public string Description
        {
            get { return m_description; }
            private set { m_description = value; }
        }

        public DateTime DT
        {
            get { return m_dt; }
            private set { m_dt = value; }
        }

        public ExtraTravelEventType Type
        {
            get { return m_type; }
            private set { m_type = value; }
        }
        #endregion

        #region Constructors
        public ExtraTravelEventItem(string description, DateTime dt, ExtraTravelEventType type)
        {
            Description = description;
            DT = dt;
            Type = type;
        }        
        #endregion

        #region XML
        public void SaveToXML(XmlDocument doc, XmlNode xItems)
        {
            XmlNode xItem = XMLFuncs.WriteNode(doc, xItems, "item", "");
            XMLFuncs.WriteNode(doc, xItem, "description", Description);
            // Stored to the second with no fractions or time zone, so milliseconds are lost on a
            // save and reload round trip.
            XMLFuncs.WriteNode(doc, xItem, "dt", DT.ToString("yyyy-MM-ddTHH:mm:ss"));
            XMLFuncs.WriteNode(doc, xItem, "type", Type.ToString());
        }

        /// <summary>
        /// A missing description, dt or type child leaves that field at its default: empty text,
        /// DateTime's default value, or Start.
        /// </summary>
        public static ExtraTravelEventItem LoadFromXML(XmlNode itemNode)
        {
            string description = "";
            DateTime dt = new DateTime();
            ExtraTravelEventType type = ExtraTravelEventType.Start;

            XmlNode valueNode = XMLFuncs.FindNodeNonRecursive("description", itemNode);
            if (valueNode != null)
            {
                description = valueNode.InnerText;
            }
            valueNode = XMLFuncs.FindNodeNonRecursive("dt", itemNode);
            if (valueNode != null)
            {
                dt = TConverting.ToDateTime(valueNode.InnerText);
            }
            valueNode = XMLFuncs.FindNodeNonRecursive("type", itemNode);
            if (valueNode != null)
            {
                // The stored text is the enum name written by SaveToXML, parsed with Start given
                // as the default.
                type = (ExtraTravelEventType)TConverting.EnumParse(valueNode.InnerText, ExtraTravelEventType.Start, 6306);
            }

            return new ExtraTravelEventItem(description, dt, type);
        } 
        #endregion

        #region Server sending

        /// <summary>
        /// jobID is used only inside the message and the log text, and the manager passes 0 when no
        /// job is involved. Synchronisation is requested right after each send.
        /// </summary>
        public void SendToServer(int jobID)
        {
            BaseHttpFuncs.SendConnectDocument(Extra.CreateMessage(jobID, DT, Description, Type),
                "Job Travel Event " + Description + ":, " + jobID.ToString() + ", " + DT.ToString("dd/MMM/yyyy HH:mm"),
                SendPortMode.ConnectPort);

            BaseHttpFuncs.SynchronizeWithServer();
        }

        #endregion
    }
}
