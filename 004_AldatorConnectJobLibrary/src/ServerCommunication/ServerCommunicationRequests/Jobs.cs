/*
 * Defines JOBS-module requests. Reset hands the server's reply to the JobResetProcessor singleton.
 * Its four-argument constructor lets other modules, such as JOB|REQUEST, reuse the same reply
 * handling. Failures raise a critical alert 5483.
 */
using System;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests
{
	public abstract class Jobs : ServerCommunicationRequest
	{
		public Jobs(string aCommand1, string aCommand2, string aCommand3) : base("JOBS", aCommand1, aCommand2, aCommand3) { }
		public Jobs(string aModule, string aCommand1, string aCommand2, string aCommand3) : base(aModule, aCommand1, aCommand2, aCommand3) { }

		//-Send|JOBS|RESET|+Y< 3 >id|
		public class Reset : Jobs
		{
			public Reset() : base("RESET", "", "") { }
			public Reset(string aModule, string aCommand1, string aCommand2, string aCommand3):base(aModule, aCommand1, aCommand2, aCommand3) {}

			protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
			{
				try
				{
					base.Process(cmResponse, cclResponse, sentMessage);
					ProcessNew(cmResponse);
				}
				catch (Exception ex)
				{
					AlertHandler.SendAlert(5483, "A problem occurred processing JOBS|RESET", ex, AlertItemType.Critical);
				}
			}
			
			/// <summary>
			/// Skips processing when a JobResetProcessor instance already exists. The finally block
			/// clears the instance even if processing throws, so the next reply can run, and it
			/// logs the elapsed time in seconds to one decimal place.
			/// </summary>
			private void ProcessNew(ConnectMessage cmResponse)
			{
				//-Send|JOBS|RESET|+Y< 38687 >id| |Asynchronous|50%
				if (!JobResetProcessor.IsNull())
					return;
				DateTime currentDateTime = DateTime.Now;
				try
				{
					Processing.Update("Updating jobs...", ELogType.Visual);
					JobResetProcessor.Instance.ProcessMessage(cmResponse);
				}
				finally
				{
					JobResetProcessor.Reset();
					Double seconds = (DateTime.Now - currentDateTime).TotalSeconds;
					Log.WriteLog("Processing new jobs took " + seconds.ToString("0.0") + " seconds", ELogType.Timing);
				}
			}
		}
	}
}
