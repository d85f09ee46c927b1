/*
 * Builds a "systemevent" XML element for one event: its type, text, details, start and end times,
 * and job id. Most properties have private getters, so callers set values and can read them back
 * only through GetXMLNode.
 */
using System;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.Common
{
	public class SystemEvent
	{
		public enum ESystemEvenType { Unknown = 0, Sms, PhoneCall }

		#region private properties
		
        private string				m_Event = "";
		private ESystemEvenType		m_EventType = ESystemEvenType.Unknown;
		private string				m_Details = "";
		#endregion

		#region public methods

		public XmlNode GetXMLNode(XmlDocument aDoc)
		{
			XmlNode		eSysEvent = aDoc.CreateElement("systemevent");
			XMLFuncs.WriteNode(aDoc, eSysEvent, "eventtype", this.EventType.ToString());
			XMLFuncs.WriteNode(aDoc, eSysEvent, "event", this.Event);
			XMLFuncs.WriteNode(aDoc, eSysEvent, "details", this.Details);
			// A fixed pattern with no time zone; an unset time is written as DateTime.MinValue in
			// that pattern.
			XMLFuncs.WriteNode(aDoc, eSysEvent, "startdt", this.StartTime.ToString("yyyy-MM-ddTHH:mm:ss"));
			XMLFuncs.WriteNode(aDoc, eSysEvent, "enddt", this.EndTime.ToString("yyyy-MM-ddTHH:mm:ss"));
			XMLFuncs.WriteNode(aDoc, eSysEvent, "jobid", this.JobId.ToString());
            return eSysEvent;
		}


        public DateTime StartTime { private get; set; }
        public DateTime EndTime { private get; set; }


        public int RecID { get; private set; }
		public string Event { private get { return m_Event; } set { m_Event = value; } }
		public ESystemEvenType EventType { private get { return m_EventType; } set { m_EventType = value; } }
        public string Details { private get { return m_Details; } set { m_Details = value; } }		
        public int JobId { private get; set; }
		
		#endregion
	}


}
