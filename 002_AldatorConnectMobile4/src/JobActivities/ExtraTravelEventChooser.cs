/*
 * Lets the user start or stop an extra travel event for one job. OnCreate reads the job ID from
 * the intent, finds the spinner and button, and fills the spinner with a placeholder followed by
 * the manager's options. It then looks up the job's most recent event to decide whether the button
 * starts a new event or stops the running one. The click handler builds an event of that type
 * stamped with the current time, passes it to the manager with the loaded job, and closes the
 * activity.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Common;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates;
using Aldator.ConnectMobile4.Templates.TemplateForms;


namespace Aldator.ConnectMobile4.JobActivities
{
	[Activity(Label = "Choose Stage")]
	public class ExtraTravelEventChooser : BaseActivity
	{
		List<string> m_options;

		Spinner m_dataSpinner;
		Button m_button;

		int m_jobID;

		ExtraTravelEventItem m_mostRecentEvent;
		ExtraTravelEventType m_nextType;

		/// <summary>
		/// Constructor
		/// </summary>
		public ExtraTravelEventChooser()
		{
			IsJobDataLoaded = true;
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.ChooseStage);

			// Defaults to 0 when the intent carries no jobid extra.
			m_jobID = Intent.GetIntExtra("jobid", 0);

			// GetControls must run first because the later steps use the spinner and button it
			// finds. GetPreviousData reads m_options, so the spinner is populated before it runs.
			GetControls();
			PopulateSpinner();

			GetPreviousData();
		}

		void GetPreviousData()
		{
			var dataContainer = JobTemplateForm.DataList.GetDataForGivenJob(m_jobID);
			if (dataContainer != null)
			{
				var job = dataContainer.LoadedJob;
				if (job != null)
				{
					m_mostRecentEvent = job.ExtraTravelEvents.GetMostRecentEvent();
				}
			}

			SetControls();
		}

		void SetControls()
		{
			// Stop mode is used only when the latest event is a Start and its description is still
			// in the option list. The spinner is then locked on that option, so the Stop event
			// carries the same description as the Start it closes.
			if (m_mostRecentEvent != null && m_mostRecentEvent.Type == ExtraTravelEventType.Start)
			{
				int position = m_options.IndexOf(m_mostRecentEvent.Description);
				if (position != -1)
				{
					m_dataSpinner.SetSelection(position);
					m_dataSpinner.Enabled = false;

					m_button.Text = "Stop";
					m_nextType = ExtraTravelEventType.Stop;

					return;
				}
			}
			else
			{
				m_button.Text = "Start";
				m_nextType = ExtraTravelEventType.Start;
			}
		}

		void PopulateSpinner()
		{
			m_options = new List<string>();
			// The placeholder sits at index 0. Because the adapter is built from this same list,
			// spinner positions equal m_options indexes, which lets IndexOf results and
			// SelectedItemPosition map straight between the two.
			m_options.Add("<Please Select>");
			m_options.AddRange(ExtraTravelEventsManager.GetOptions());

			var adapter = new ConnectArrayAdapter(this, m_dataSpinner, m_options);
			adapter.TextGravity = GravityFlags.CenterHorizontal;

			m_dataSpinner.Adapter = adapter;
		}

		void GetControls()
		{
			m_dataSpinner = FindViewById<Spinner>(Resource.Id.stageDataSpinner);
			m_dataSpinner.AddBorderToView(this);

			m_button = FindViewById<Button>(Resource.Id.addStageButton);
			m_button.Click += m_button_Click;
		}

		void m_button_Click(object sender, EventArgs e)
		{
			try
			{
				// The selected position indexes m_options directly, so position 0 is the
				// placeholder and is rejected below.
				string description = m_options[m_dataSpinner.SelectedItemPosition];
				if (description == "<Please Select>")
				{
					Toast.MakeText(this, "You must select an option", ToastLength.Long).Show();
					return;
				}

				var item = new ExtraTravelEventItem(description, TConverting.GetCurrentDT(), m_nextType);

				var dataContainer = JobTemplateForm.DataList.GetDataForGivenJob(m_jobID);

				Job job = null;
				if (dataContainer != null)
					job = dataContainer.LoadedJob;

				// If no loaded job is found, the event is not sent, but the activity still
				// finishes.
				if (job != null)
					ExtraTravelEventsManager.AddAndSendNewItem(item, job);

				Finish();
 			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6307, "A problem occurred sending an extra travel event.", ex, AlertHandler.AlertSeverity.ExceptionContinue);
			}
		}
	}
}
