/*
 * Sends a day's timesheet periods to the server. SendToServer builds a timesheet message from the
 * list, first adds its internal periods to the events archive, then sends the message on the
 * default port mode and sets the synchroniser's UrgentMessages flag. CreateDataNode supplies the
 * list as server XML.
 */
using System.Xml;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Timesheet;
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.JobLibrary.Timesheets
{
	public abstract class Sending
	{
		public abstract void SendToServer();

		protected abstract XmlElement CreateDataNode();
	}

	public class SendingTimesheetDone : Sending
	{
		public TimesheetPeriodList TimesheetsToSend { get; set; }

		public SendingTimesheetDone(TimesheetPeriodList aTimesheetToSend)
		{
			TimesheetsToSend = aTimesheetToSend;
		}

		public override void SendToServer()
		{
			Data lData = new Data(TimesheetsToSend);
			TimesheetsToSend.AddInternalEventsToEventsArchive();
			BaseHttpFuncs.SendConnectDocument(lData.CreateMessage(), "Timesheet data", SendPortMode.Default);
			BaseHttpFuncs.ServerSynchronize.UrgentMessages = true;
		}

		protected override XmlElement CreateDataNode()
		{
			return TimesheetsToSend.SaveToXMLForServer();
		}
	}
}
