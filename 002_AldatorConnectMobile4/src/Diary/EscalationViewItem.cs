/*
 * Builds one vertical row view per job for an escalation list and hands the prebuilt rows to a
 * list adapter. EscalationViewItemList walks a list of job lists and turns each job into text
 * lines: the earliest scheduled time or "Unscheduled", the job number, the job type and the title.
 * It then constructs an EscalationViewItem from those lines. Each item stacks an optional bold
 * escalation heading above the lines, each line in its own horizontal LinearLayout, and then picks
 * a background colour by priority. EscalationListViewAdapter returns the stored rows as they are,
 * so every row is built once up front.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Widget;
using Android.Graphics;
using Android.Util;
using System.Collections.Generic;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Common;
using Android.App;
using Aldator.Connect.Common;
using Android.Text.Style;
using Android.Text;

namespace Aldator.ConnectMobile4.Diary
{
	public class EscalationViewItem : LinearLayout
	{
		public int JobId
		{
			get { return m_jobId; }
			private set { m_jobId = value; }
		}

		/// <summary>
		/// Stays -1 until the constructor copies jobDetail.JobID into it.
		/// </summary>
		private int m_jobId = -1;

		/// <summary>
		/// When dataToAdd is empty, the placeholder line is added to the caller's own list object.
		/// </summary>
		public EscalationViewItem(Context context, List<string> dataToAdd, JobDetails jobDetail, int alertLevel) : 
			base(context)
		{
			JobId = jobDetail.JobID;
         
            this.Orientation = Orientation.Vertical;

			var layout = new LinearLayout(context);
			layout.Orientation = Orientation.Horizontal;
			this.AddView(layout);
			this.SetBackgroundColor(Color.White);
			
			TextView textView;
			var textViewList = new List<TextView>();


            if (dataToAdd.Count == 0)
            {
                dataToAdd.Add("No Jobs Present");
            }

            string escalationLevel = null;

            // An alertLevel of 4 gives "Overdue", any other positive level gives "Escalation Level
            // n", and zero or below gives no heading. For example, level 2 due today at 14:30
            // reads "Escalation Level 2, must be completed by 14:30". On another day it reads like
            // "05 Mar 14:30".
            if (alertLevel > 0)
			{
				if (alertLevel == 4)
					escalationLevel = "Overdue";
				else
					escalationLevel = "Escalation Level " + alertLevel;

                if (jobDetail.ProcessByDT.Value.Date == TConverting.GetCurrentDT().Date)
				    escalationLevel = escalationLevel + ", must be completed by " + jobDetail.ProcessByDT.Value.ToString("HH:mm");
                else
                    escalationLevel = escalationLevel + ", must be completed by " + jobDetail.ProcessByDT.Value.ToString("dd MMM HH:mm");
			}
			if (escalationLevel != null)
			{
				layout = new LinearLayout(context);
				layout.Orientation = Orientation.Horizontal;
				this.AddView(layout);
				textView = new TextView(context);

				SpannableStringBuilder spannableString = new SpannableStringBuilder(escalationLevel);
				var span = new StyleSpan(TypefaceStyle.Bold);
				// The bold span covers the whole heading. ExclusiveExclusive keeps text inserted
				// at either edge unbolded.
				spannableString.SetSpan(span, 0, escalationLevel.Length, SpanTypes.ExclusiveExclusive);

				textView.SetText(spannableString, TextView.BufferType.Normal);


				textView.SetTextColor(Color.Black);
				textView.SetTextSize(ComplexUnitType.Sp, 18);
				layout.AddView(textView);
				textViewList.Add(textView);
			}

			foreach (var data in dataToAdd)
			{
				layout = new LinearLayout(context);
				layout.Orientation = Orientation.Horizontal;
				this.AddView(layout);
				textView = new TextView(context);
				textView.Text = data;
				textView.SetTextColor(Color.Black);
				textView.SetTextSize(ComplexUnitType.Sp, 18);
				layout.AddView(textView);
				textViewList.Add(textView);
			}

				// The background is chosen by priority: a positive ProcessOrder gives yellow, then
				// the current job colour, then the next-job colour for the earliest job, then the
				// alert-level colour, and last the job's own or template colour. Only the last two
				// branches change text colour.
				if (jobDetail.ProcessOrder > 0)
				{
                    this.SetBackgroundColor(Color.Yellow);
				}
				else if (this.JobId == CurrentJobManager.GetCurrentJobID())
                {
                    this.SetBackgroundColor(JobColourManager.CurrentJobColour);
				}
				else if (HighlightAsEarliestJob())
				{
                    this.SetBackgroundColor(JobColourManager.NextJobColour);
				}
				else if (alertLevel > 0)
				{
					this.SetBackgroundColor(EscalationSupport.GetColourForAlertLevel(alertLevel));
				}
				else
				{
					if (jobDetail.BackColourSet)
					{
						this.SetBackgroundColor(jobDetail.BackColour);

						// A black job colour switches every line, the heading included, to white
						// text.
						if (jobDetail.BackColour == Color.Black)
							textViewList.ForEach(t => t.SetTextColor(Color.White));
					}
					else
					{
						this.SetBackgroundColor(JobColourManager.GetBackgroundColourForTemplate(jobDetail.JobType, Color.White));
						// The template colours fall back to a white background and black text.
						textViewList.ForEach(t => t.SetTextColor(JobColourManager.GetForegroundColourForTemplate(jobDetail.JobType, Color.Black)));
					}
				}
		}

		/// <summary>
		/// Returns true only when the "LoadChronologically" setting in the "HighlightAsEarliestJob"
		/// group is on and this job's ID is among the periods sharing the smallest ScheduledDT in
		/// JobList.JobDetailPeriods. If several jobs tie for that time, all of them are
		/// highlighted.
		/// </summary>
		private bool HighlightAsEarliestJob()
		{
			var mySetting = Settings.GetSettings("HighlightAsEarliestJob");
			if (mySetting.GetSettingValueBoolean("LoadChronologically", false))
			{
                var minDT = JobList.JobDetailPeriods.Select(j => j.ScheduledDT).Min();
                var jobInFirstPosition = JobList.JobDetailPeriods.Where(j => j.ScheduledDT == minDT).ToList();

				if (jobInFirstPosition.Count > 0)
				{
					if (jobInFirstPosition.Select(p => p.JobID).Contains(this.JobId))
						return true;
				}
			}
			return false;
		}

	}

	public class EscalationViewItemList : List<EscalationViewItem>
	{
		public EscalationViewItemList() : base() { }

		/// <summary>
		/// Rows are added in order: the outer list first, then each inner list's jobs.
		/// </summary>
		public EscalationViewItemList(List<JobDetailsList> jobDetails, Context context, int alertLevel) : this()
		{
			for (int y = 0; y < jobDetails.Count; y++)
			{
				for (int i = 0; i < jobDetails[y].Count; i++)
				{
					// This check runs before each job, so a disposed activity leaves the list
					// holding only the rows built so far.
					if (context is Activity && AndroidSystemFuncs.IsActivityDisposed((Activity)context))
						return;

					var jobDetail = jobDetails[y][i];

					DateTime earliestJobDT;
					// With no earliest period, default(DateTime) is used, which falls into the
					// "Unscheduled" branch below.
					var earliestJobPeriod = jobDetail.JobPeriods.GetEarliestJobPeriod();
					if (earliestJobPeriod != null)
						earliestJobDT = earliestJobPeriod.ScheduledDT;
					else
						earliestJobDT = default(DateTime);

					var dataToAdd = new List<string>();

					// Dates on or before 1 Jan 2000, including an absent earliest period, show as
					// "Unscheduled".
					if (earliestJobDT <= new DateTime(2000, 1, 1)) // set to 1/1/2000 by NewJobSheetLibrary (Unscheduled jobs)
					{
						dataToAdd.Add("Unscheduled");
					}
					else
					{
						// The day is not padded and the month name comes from the current culture.
						// For example, 09:05 on the 3rd of March in an English culture gives "3
						// March, 09:05".
						dataToAdd.Add(earliestJobDT.Day + " " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(earliestJobDT.Month) + ", " + earliestJobDT.ToString("HH:mm"));
					}

					// An empty job number adds no line.
					if (jobDetail.JobNumber != "")
						dataToAdd.Add(jobDetail.JobNumber);

					// JobType is used when DisplayJobType is null or empty.
					if (jobDetail.DisplayJobType != null && jobDetail.DisplayJobType != "")
						dataToAdd.Add(jobDetail.DisplayJobType);
					else
						dataToAdd.Add(jobDetail.JobType);

					// When the setting is absent, the "(Appointed)" suffix is shown by default.
					if (jobDetail.Appointments.IsAppointed && Settings.GetSettings().GetSettingValueBoolean("DisplayAppointedPrefix", true))
					{
						dataToAdd.Add(jobDetail.Title + " (Appointed)");
					}
					else
						dataToAdd.Add(jobDetail.Title);

					var escalationViewItem = new EscalationViewItem(context, dataToAdd, jobDetail, alertLevel);
					this.Add(escalationViewItem);
				}
			}
		}
	}

	public class EscalationListViewAdapter : BaseAdapter<EscalationViewItem>
	{
		Activity context;
		public EscalationViewItemList Items;

		public EscalationListViewAdapter(Activity context, EscalationViewItemList items)
		{
			this.context = context;
			this.Items = items;
		}

		public override int Count
		{
			get { return Items.Count; }
		}

		public override EscalationViewItem this[int position]
		{
			get { return Items[position]; }
		}

		/// <summary>
		/// Returns the prebuilt row for this position and ignores convertView.
		/// </summary>
		public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
		{
			return Items[position];
		}

		/// <summary>
		/// The row's position doubles as its ID.
		/// </summary>
		public override long GetItemId(int position)
		{
			return position;
		}
	}
}
