/*
 * Starts the WebViewer activity for one job, handing it the job id and an optional period date
 * through intent extras.
 */
using System;
using Aldator.ConnectMobile4.JobActivities;

using Android.Content;
using Android.Database;
using Android.App;
using Android.OS;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.ConnectMobile4.Diary
{
	public class DisplayWebViewer
	{
		#region Variable Declarations
		Activity m_context = null;
		private DateTime? m_periodDT;
		#endregion

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="context"></param>
		public DisplayWebViewer(Activity context)
		{
			this.m_context = context;
		}

		public void Go(int jobId, DateTime? periodDT = null)
		{
			this.m_periodDT = periodDT;

			// Set up parameters for the activity.
			Android.Content.Intent intent = new Intent();
			intent.SetClass(this.m_context, typeof(WebViewer));

			Bundle b = new Bundle();
			b.PutInt("jobid", jobId);
			// A null period is sent as an empty string; otherwise the date uses the current
			// culture's default text format, so the reader must handle both forms.
			b.PutString("perioddt",
				((this.m_periodDT.HasValue == false) ? "" : this.m_periodDT.Value.ToString()));

			intent.PutExtras(b);
			this.m_context.StartActivity(intent);
		}
	}
}
