/*
 * Lets the user add a new scheduled job on a chosen diary day. The activity reads the date and
 * time from its intent and offers the job templates whose duration fits without overlapping
 * existing jobs or notes. Once a template is chosen, it offers start times on a 15-minute grid
 * that fit inside free time, and it shows the customer picker only when that template's XML
 * contains a customer control. On OK, a worker thread sends a New request and saves a pending
 * diary note, then finishes the activity on the UI thread and starts a server sync. DataContainer
 * turns the day's diary events into free ranges and valid start times, and NewScheduledJobManager
 * decides whether a time can take a new job at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using System.Threading;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Job;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.JobActivities.Customer;
using Aldator.ConnectMobile4.Support;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.Common.ServerCommunication;
using Android.Graphics;

namespace Aldator.ConnectMobile4.Diary.Management
{
  /// <summary>
  /// Expects an intent string extra "dt", which TConverting turns into the day and time the job is
  /// being added for.
  /// </summary>
  [Activity (Label = "Add New Job")]			
  public class AddNewScheduledJob : BaseActivity
  {
    /// <summary>
    /// Starts as the date and time from the intent, and its time-of-day preselects the times
    /// spinner; UpdateDT later replaces that time-of-day with the user's choice before sending.
    /// </summary>
    private DateTime m_dt;
    private Spinner m_timesSpinner;
    private Spinner m_typesSpinner;
    private LinearLayout m_addNewJobLinearLayout;
    private RelativeLayout m_addNewJobDTRelativeLayout;
    private Button m_okButton;
    private Button m_chooseCustomer;
    private TextView m_customerDetailsTV;
    private LinearLayout m_customerDetailsLLayout;
    private LinearLayout m_descriptionLLayout;
    private EditText m_descriptionEditText;
    /// <summary>
    /// Stays null until CustomerActivity returns a result; okClicked blocks while it is null and
    /// the template has a customer control, and SendToServerThreaded passes it into the request and
    /// the note text.
    /// </summary>
    private CustomerProperty m_property;

    protected override void OnCreate(Bundle savedInstanceState)
    {
      try
      {
        base.OnCreate(savedInstanceState);
        SetContentView(Resource.Layout.AddNewSchedJob);
        Title = "Add New " + JobNameManager.SingularName;
        string dtString = Intent.GetStringExtra("dt");
        m_dt = TConverting.ToDateTime(dtString);
        // FindControls must run first, because every later step reads the fields it assigns.
        FindControls();
        SetHeader();
        SetCustomerTitle();
        PopulateSpinners();
        // LayoutControls reads rendered widths, which Android only knows after the views have been
        // measured, so it runs after a pause instead of directly; the form container stays hidden
        // until then.
        new Pause(1000, LayoutControls, this).PauseOnAnotherThread();
      }
      catch(Exception ex)
      {
        AlertHandler.SendAlert(6745, "A problem occurred in AddNewScheduleJob.OnCreate", ex);
      }
    }
  
    /// <summary>
    /// Fills only the types spinner; the times spinner is filled once a template is known, either
    /// straight away for a single template or from the selection handler.
    /// </summary>
    private void PopulateSpinners()
    {
      PopulateJobTypesSpinner();
    }

    /// <summary>
    /// Invisible rather than Gone, so these controls keep their space while the placeholder is
    /// selected.
    /// </summary>
    private void HideTemplateDependantControls()
    {
      m_addNewJobDTRelativeLayout.Visibility = ViewStates.Invisible;
      m_chooseCustomer.Visibility = ViewStates.Invisible;
    }

    private void ShowTemplateDependantControls()
    {
      m_addNewJobDTRelativeLayout.Visibility = ViewStates.Visible;
      // The customer button is only ever made visible here, and only when the selected template
      // needs a customer.
      if(DoesTemplateContainCustomerControl())
      {
        m_chooseCustomer.Visibility = ViewStates.Visible;
      }
    }

    /// <summary>
    /// Builds a throwaway TemplateForm from the template XML in the database just to search it for
    /// a TemplateCustomer control; it runs on each template selection and again in okClicked,
    /// re-reading the XML each time.
    /// </summary>
    private bool DoesTemplateContainCustomerControl()
    {
      string tempName = GetSelectedTemplate();
      TemplateForm tForm = new TemplateForm(null, true, null);
      XmlDocument tempXML = TemplateList.GetTemplateXMLFromDatabase(tempName);
      tForm.LoadXml(tempXML, this, false, false);
      return tForm.FindTemplateControl(typeof(TemplateCustomer)) != null;
    }

    /// <summary>
    /// Limits the day's events to the working-day window and keeps only notes and jobs, which are
    /// the events that block a new job's template.
    /// </summary>
    private List<DiaryEvent> GetDiaryEvents()
    {
      DiaryWeekActivity.LoadStartAndEndOfDay(out DateTime startHour, out DateTime endHour, m_dt);
      DiaryEventList data = DiaryEventList.LoadDataForGivenDay(m_dt.Date, startHour, endHour);
      return data.Where(d => d.EventType == DiaryEventType.Note || d.EventType == DiaryEventType.Job).ToList();
    }

    private void PopulateTimesSpinner(string templateName)
    {
      var items = new List<string>();
      int selectedIndex = 0;
      // With the placeholder selected, the times list stays empty and the selection index stays 0.
      if(templateName != "<Please Select>")
      {
        ShowTemplateDependantControls();
        List<DiaryEvent> diaryEvents = GetDiaryEvents();
        Template template = TemplateList.GetTemplate(templateName);
        // A job id of -1 and an empty ignore list mean no existing event is excluded, so every job
        // on the day blocks time.
        List<TimeSpan> validTimes = DataContainer.GetValidTimesForADay(m_dt, -1, template.Duration, new List<Aldator.Common.DataStorage.ReschedulePeriod>());
        // Preselects the tapped time, e.g. with valid times 09:00, 09:15, 09:30 and m_dt at 09:15
        // the index is 1.
        selectedIndex = validTimes.IndexOf(m_dt.TimeOfDay);
        foreach(TimeSpan time in validTimes)
        {
          items.Add(FormatTime(time));
        }
      }
      ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, m_timesSpinner, items)
      {
        TextGravity = GravityFlags.Center
      };
      m_timesSpinner.Adapter = adapter;
      m_timesSpinner.SetSelection(selectedIndex);
    }

    /// <summary>
    /// Hours are left unpadded and minutes are padded to two digits, e.g. 9h 5m gives "9:05" and
    /// 14h 30m gives "14:30"; UpdateDT parses this text back by splitting on the colon, so the two
    /// must agree.
    /// </summary>
    private string FormatTime(TimeSpan tSpan)
    {
      string hr = tSpan.Hours.ToString();
      string min = tSpan.Minutes.ToString();
      if(min.Length == 1)
      {
        min = "0" + min;
      }
      return hr + ":" + min;
    }

    private void PopulateJobTypesSpinner()
    {
      List<DiaryEvent> dataForDay = GetDiaryEvents();
      // Only templates that fit at m_dt without overlapping the day's notes and jobs are offered,
      // sorted by name.
      List<Template> templates = NewScheduledJobManager.GetValidTemplatesForTime(m_dt, dataForDay).OrderBy(n => n.TemplateName).ToList();
      List<string> items = new List<string>();
      // A single template needs no choice, so no placeholder is added and the times spinner is
      // filled directly.
      if(templates.Count == 1)
      {
        items.Add(templates[0].TemplateName);
      }
      else
      {
        items.Add("<Please Select>");
        items.AddRange(templates.Select(t => t.TemplateName));
      }
      ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, m_typesSpinner, items)
      {
        TextGravity = GravityFlags.Center
      };
      m_typesSpinner.Adapter = adapter;
      if(templates.Count == 1)
      {
        PopulateTimesSpinner(templates[0].TemplateName);
      }
      else
      {
        HideTemplateDependantControls();
        // With several templates the placeholder comes first and the dependent controls stay
        // hidden; each later selection rebuilds the times spinner.
        m_typesSpinner.ItemSelected += templateTypeSelected;
      }
    }

    /// <summary>
    /// Returns the spinner's display text, which is either a template name or the literal
    /// "&lt;Please Select&gt;" that other methods compare against.
    /// </summary>
    private string GetSelectedTemplate()
    {
      return m_typesSpinner.SelectedItem.ToString();
    }

    private void templateTypeSelected(object sender, AdapterView.ItemSelectedEventArgs e)
    {
      PopulateTimesSpinner(GetSelectedTemplate());
    }

    private void SetHeader()
    {
      TextView headerText = FindViewById<TextView>(Resource.Id.addNewJobHeaderTV);
      // The "dd MMM" format gives, for example, "05 Mar".
      headerText.Text = "Add " + JobNameManager.SingularName + " on " + m_dt.ToString("dd MMM");
      headerText.Typeface = Typeface.DefaultBold;
    }

    private void SetCustomerTitle()
    {
      TextView titleText = FindViewById<TextView>(Resource.Id.customerTitle);
      titleText.Typeface = Typeface.DefaultBold;
    }

    /// <summary>
    /// Besides finding views, this hides the form container, the customer details and the
    /// description, and wires the OK and choose-customer handlers.
    /// </summary>
    private void FindControls()
    {
      m_timesSpinner = FindViewById<Spinner>(Resource.Id.timesSpinner);
      m_typesSpinner = FindViewById<Spinner>(Resource.Id.typesSpinner);
      m_addNewJobLinearLayout = FindViewById<LinearLayout>(Resource.Id.addNewJobLLayout);
      m_customerDetailsTV = FindViewById<TextView>(Resource.Id.customerDetailsTextView);
      m_customerDetailsLLayout = FindViewById<LinearLayout>(Resource.Id.customerDetailsLayout);
      m_customerDetailsLLayout.Visibility = ViewStates.Invisible;
      m_okButton = FindViewById<Button>(Resource.Id.okButton);
      m_chooseCustomer = FindViewById<Button>(Resource.Id.chooseCustomerButton);
      m_addNewJobDTRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.addNewJobDTRelLayout);
      m_addNewJobLinearLayout.Visibility = ViewStates.Invisible;
      m_okButton.Click += okClicked;
      m_chooseCustomer.Click += chooseCustomerClicked;
      m_descriptionLLayout = FindViewById<LinearLayout>(Resource.Id.newJobDescriptionLLayout);
      m_descriptionEditText = FindViewById<EditText>(Resource.Id.newJobDescriptionEtxt);
      m_descriptionLLayout.Visibility = ViewStates.Invisible;
      m_timesSpinner.AddBorderToView(this);
      m_typesSpinner.AddBorderToView(this);
      m_descriptionEditText.AddBorderToView(this);
    }

    private void chooseCustomerClicked(object sender, EventArgs e)
    {
      try
      {
        // Opens CustomerActivity with request code 1, job id -1 and flags for lookup and add-new;
        // the reply arrives in OnActivityResult, which does not check the request code.
        Intent i = new Intent();
        i.SetClass(this, typeof (CustomerActivity));
        Bundle extras = new Bundle();
        extras.PutString("enablecontrols", "true");
        extras.PutInt("jobid",-1);
        extras.PutBoolean("enablelookup", true);
        extras.PutBoolean("enableaddnew", true);
        extras.PutBoolean("hhcreated", true);
        extras.PutBoolean("nonjob", true);
        i.PutExtras(extras);
        StartActivityForResult(i, 1);
      }
      catch (Exception ex)
      {
        AlertHandler.SendAlert(6217, "A problem occurred running m_customerButton_Click in the JobTemplateForm", ex);
      }
    }

    /// <summary>
    /// Used to get the name of the added customer from the Customer activity
    /// </summary>
    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
      base.OnActivityResult(requestCode, resultCode, data);
      if(resultCode == Result.Ok)
      {
        // The customer activity returns only a key under "guid"; the CustomerProperty itself is
        // fetched from ObjectStorer with that key.
        string objectDataKey = data.GetStringExtra("guid");
        m_property = ObjectStorer.GetData<CustomerProperty>(objectDataKey);
        string customerDetails = m_property.ToString();
        // Once a customer is chosen, the button is replaced by the details text, so the choice
        // cannot be made again from this screen.
        m_chooseCustomer.Visibility = ViewStates.Gone;
        m_customerDetailsLLayout.Visibility = ViewStates.Visible;
        m_customerDetailsTV.Text = customerDetails;
      }
    }

    private void okClicked(object sender, EventArgs e)
    {
      try
      {
        // Both checks show a toast and return before any state changes.
        if(GetSelectedTemplate() == "<Please Select>")
        {
          Toast.MakeText(this, "You must choose the " + JobNameManager.SingularName.ToLower() + " type", ToastLength.Short).Show();
          return;
        }
        if(DoesTemplateContainCustomerControl() && m_property == null)
        {
          Toast.MakeText(this, "You must choose / enter the customer", ToastLength.Short).Show();
          return;
        }
        // Keeps the previous requested orientation and pins it to the value from GetOrientation
        // for the send, so a rotation does not recreate the activity midway; the finally block in
        // SendToServerThreaded restores it.
        m_originalOrientation = RequestedOrientation;
        RequestedOrientation = this.GetOrientation();
        // The template name and the final m_dt are captured on the UI thread, because the worker
        // thread reads these fields and not the spinners.
        m_template = GetSelectedTemplate();
        UpdateDT();
        new Thread(SendToServerThreaded).Start();
      }
      catch(Exception ex)
      {
        AlertHandler.SendAlert(6746, "A problem occurred in AddNewScheduledJob.okClicked", ex);
      }
    }

    /// <summary>
    /// Example: "14:30" splits into 14 and 30, so m_dt becomes its date at 14:30. The times spinner
    /// must have a selected item.
    /// </summary>
    private void UpdateDT()
    {
      string[] timeSplit = m_timesSpinner.SelectedItem.ToString().Split(new char[] { ':' }, StringSplitOptions.None);
      int hr = int.Parse(timeSplit[0]);
      int min = int.Parse(timeSplit[1]);
      m_dt = m_dt.Date.AddHours(hr).AddMinutes(min);
    }

    private string m_template;
    private string m_description;
    private ScreenOrientation m_originalOrientation;

    /// <summary>
    /// Runs on its own thread. The request goes out and a local "Pending" note is saved so the
    /// diary shows the slot before the next sync. The finally block queues the UI cleanup and then
    /// starts a sync on both the success and the error paths.
    /// </summary>
    private void SendToServerThreaded()
    {
      string feedback = "";
      try
      {
        Thread.Sleep(500);
        Processing.Setup(2);
        Processing.Update("Sending " + JobNameManager.SingularName.ToLower() + " request to the server");
        int duration = TemplateList.GetTemplate(m_template).Duration;
        New newJobRequest = new New(m_template, m_dt, duration, m_property);
        newJobRequest.SendMessage("Adding new " + JobNameManager.SingularName.ToLower());
        // For example "Pending Install", with " for " and the customer text appended when a
        // customer was chosen.
        string note = "Pending " + m_template;
        if(m_property != null)
        {
          note += " for " + m_property.ToString();
        }
        DiaryNote diaryNote = new DiaryNote()
        {
          DiaryDT = m_dt,
          Duration = duration,
          Note = note
        };
        diaryNote.SaveToDatabase();
        // Reopens the notes and raises the change event so diary views pick up the new note.
        DiaryNotesManager.OpenDiaryNotes();
        DiaryNotesManager.OnNotesChanged();
        feedback = "The new " + JobNameManager.SingularName.ToLower() + " will be sent to the server at the next synchronisation";
      }
      catch(Exception ex)
      {
        AlertHandler.SendAlert(6747, "A problem occurred in AddNewScheduledJob.SendToServerThreaded", ex);
        feedback = "An error occurred. Please contact support";
      }
      finally
      {
        // UI work has to run on the UI thread; it restores orientation, closes the progress
        // display, shows the feedback and finishes the activity.
        RunOnUiThread(() =>
        {
          RequestedOrientation = m_originalOrientation;
          Processing.Complete();
          Toast.MakeText(this, feedback, ToastLength.Long).Show();
          Finish();
        });
        // Called on this worker thread right after posting the UI work, whether or not the send
        // succeeded.
        BaseHttpFuncs.SynchronizeWithServer();
      }
    }

    #region layout
    /// <summary>
    /// Uses the wider of the two labels so both spinners get the same width and line up; the
    /// finally block shows the container even if layout fails.
    /// </summary>
    private void LayoutControls()
    {
      try
      {
        TextView typeLabel = FindViewById<TextView>(Resource.Id.typeLabel);
        TextView timeLabel = FindViewById<TextView>(Resource.Id.timeLabel);
        int maxLabelWidth = typeLabel.Width > timeLabel.Width ? typeLabel.Width : timeLabel.Width;
        RelativeLayout layout = FindViewById<RelativeLayout>(Resource.Id.addNewJobDTRelLayout);
        LayoutView(m_typesSpinner, typeLabel, layout, maxLabelWidth);
        layout = FindViewById<RelativeLayout>(Resource.Id.addNewJobTimePickerRelLayout);
        LayoutView(m_timesSpinner, timeLabel, layout, maxLabelWidth);
      }
      catch(Exception ex)
      {
        AlertHandler.SendAlert(6744, "A problem occurred laying out the new scheduled job controls.", ex);
      }
      finally
      {
        m_addNewJobLinearLayout.Visibility = ViewStates.Visible;
      }
    }

    private void LayoutView(Android.Views.View view, TextView label, RelativeLayout parentLayout, int maxLabelWidth)
    {
      // The spinner takes 90% of the space left after the widest label and is right-aligned, e.g.
      // a 1000px parent with a 200px label gives (1000-200)*0.9 = 720px; the label is left-aligned
      // and centred vertically.
      RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams((int)((parentLayout.Width-maxLabelWidth) * 0.90), ViewGroup.LayoutParams.WrapContent);
      layoutParams.AddRule(LayoutRules.AlignParentRight);
      view.LayoutParameters = layoutParams;
      layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
      layoutParams.AddRule(LayoutRules.AlignParentLeft);
      layoutParams.AddRule(LayoutRules.CenterVertical);
      label.LayoutParameters = layoutParams;
    }

    #endregion
  }

  /// <summary>
  /// Holds the shared reschedule cache in app storage and the free-time arithmetic used by both
  /// adding and rescheduling.
  /// </summary>
  public static class DataContainer
  {
    public static Aldator.Common.DataStorage.RescheduleCache RescheduleData
    {
      get
      {
        var appStorage = Aldator.Common.DataStorage.AppStorage.GetAppStorageInstance();
        var rescheduleData = appStorage.RescheduleCache;
        // A missing cache is replaced by a new Job-type cache, which is stored back so later reads
        // return the same instance.
        if(rescheduleData == null || !(rescheduleData is Aldator.Common.DataStorage.RescheduleCache))
        {
          Aldator.Common.DataStorage.RescheduleCache retVal = new Aldator.Common.DataStorage.RescheduleCache(Aldator.Common.DataStorage.RescheduleType.Job);
          appStorage.RescheduleCache = retVal;
          return retVal;
        }
        return (Aldator.Common.DataStorage.RescheduleCache)rescheduleData;
      }
      set
      {
        var appStorage = Aldator.Common.DataStorage.AppStorage.GetAppStorageInstance();
        appStorage.RescheduleCache = value;
      }
    }

    /// <summary>
    /// Wraps a single period, starting at periodStartDT with the given duration, into an ignore
    /// list for the main overload.
    /// </summary>
    public static List<TimeSpan> GetValidTimesForADay(DateTime dt, int jobID, int periodDuration, DateTime periodStartDT)
    {
      var rPeriods = new List<Aldator.Common.DataStorage.ReschedulePeriod>();
      rPeriods.Add(new Aldator.Common.DataStorage.ReschedulePeriod()
      {
        OriginalScheduledDT = periodStartDT,
        Duration = periodDuration
      });
      return GetValidTimesForADay(dt, jobID, periodDuration, rPeriods);
    }
    
    /// <summary>
    /// Loads the day's events, drops notes and zero-length events, and removes the periods being
    /// moved. DiaryDataManager then fills the gaps with Filler events, GetFreeTime turns the
    /// fillers into free ranges, and each 15-minute start is tested against them.
    /// </summary>
    public static List<TimeSpan> GetValidTimesForADay(DateTime dt, int jobID, int periodDuration, List<Aldator.Common.DataStorage.ReschedulePeriod> periodsToIgnore)
    {
      DiaryWeekActivity.LoadStartAndEndOfDay(out DateTime startWorkingDay, out DateTime endWorkingDay, dt);
      DiaryEventList data = DiaryEventList.LoadDataForGivenDay(dt.Date, startWorkingDay, endWorkingDay);
      // Notes do not occupy time here; only non-note events with a duration are left to block
      // slots.
      data = new DiaryEventList(data.Where(d => d.EventType != DiaryEventType.Note));      
      data.RemoveDataWithDurationOf0();
      foreach(var period in periodsToIgnore)
      {
        if(period.OriginalScheduledDT.Date == dt.Date)
        {
          // An event is removed only when it matches jobID and starts at the period's original
          // time-of-day; SingleOrDefault throws if more than one event matches.
          DiaryEvent jobToRemove = data.SingleOrDefault(d => d.JobId == jobID && d.Start.TimeOfDay == period.OriginalScheduledDT.TimeOfDay);
          if(jobToRemove != null)
            data.Remove(jobToRemove);
        }
      }
      // With no events left, the list stays empty and GetFreeTime treats the whole working day as
      // free.
      if(data.Count > 0)
      {
        DiaryDataManager manager = new DiaryDataManager(startWorkingDay, 5);
        // CreateData builds a new list whose Filler entries are what GetFreeTime later reads as
        // free time.
        DiaryEventList data1 = manager.CreateData(data, false);
        // If the last event ends before the working day does, a closing filler covers the rest,
        // e.g. a job ending at 15:00 and a day ending at 17:30 add a 15:00–17:30 filler.
        if(data[data.Count - 1].End.TimeOfDay < endWorkingDay.TimeOfDay)
        {
          // add a filler at the end
          data1.Add(new DiaryEvent(DiaryEventType.Filler)
          {
            Start = data[data.Count - 1].End,
            End = endWorkingDay,
          });
        }
        data = data1;
      }
      List<FreeTime> freetimes = GetFreeTime(data, startWorkingDay, endWorkingDay);
      List<TimeSpan> retVal = GetValidStartTimes(freetimes, startWorkingDay, endWorkingDay, periodDuration);
      // When a single period on this same day is being moved, its current start is taken out, so
      // the job is not offered the slot it already has.
      if(periodsToIgnore.Count == 1 && periodsToIgnore[0].OriginalScheduledDT.Date == dt.Date)
      {
        if(retVal.Contains(periodsToIgnore[0].OriginalScheduledDT.TimeOfDay))
        {
          retVal.Remove(periodsToIgnore[0].OriginalScheduledDT.TimeOfDay);
        }
      }
      return retVal;
    }

    /// <summary>
    /// Steps from the start of the working day to its end, both included, in 15-minute increments,
    /// so a 09:00–17:00 day gives 33 candidates. The counter stops the loop after 101 passes, more
    /// than the 97 a full 24-hour day needs. Example: free 09:00–10:00 with duration 30 yields
    /// 09:00, 09:15 and 09:30.
    /// </summary>
    private static List<TimeSpan> GetValidStartTimes(List<FreeTime> freeTime, DateTime startWorkingDay, DateTime endWorkingDay, int duration)
    {
      List<TimeSpan> retVal = new List<TimeSpan>();
      TimeSpan time = startWorkingDay.TimeOfDay;
      TimeSpan endTime = endWorkingDay.TimeOfDay;
      TimeSpan endOfTime;
      int iterationCount = 0;
      int maxIterations = 100; // to be safe
      while(time <= endTime)
      {
        if(iterationCount > maxIterations)
          throw new Exception("Too many iterations in GetValidStartTimes");
        endOfTime = time.Add(new TimeSpan(0, duration, 0));
        if(IsPeriodValid(time, endOfTime, freeTime))
          retVal.Add(time);
        time = time.Add(new TimeSpan(0, 15, 0));
        iterationCount++;
      }
      return retVal;
    }

    /// <summary>
    /// A slot must fit wholly inside one free range, and both ends may touch the range's bounds.
    /// </summary>
    private static bool IsPeriodValid(TimeSpan start, TimeSpan end, List<FreeTime> freeTime)
    {
      foreach(FreeTime time in freeTime)
      {
        if(start >= time.Start && end <= time.End)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Holds times of day only; ToString gives, for example, "09:00 - 10:30".
    /// </summary>
    private class FreeTime
    {
      public TimeSpan Start { get; set; }
      public TimeSpan End { get; set; }

      public override string ToString()
      {
        return Start.ToString(@"hh\:mm") + " - " + End.ToString(@"hh\:mm");
      }
    }

    /// <summary>
    /// Only Filler events count as free; with no events at all, the whole working day is one free
    /// range.
    /// </summary>
    private static List<FreeTime> GetFreeTime(DiaryEventList dataForDay, DateTime startWorkingDay, DateTime endWorkingDay)
    {
      List<FreeTime> retVal = new List<FreeTime>();
      if(dataForDay.Count == 0)
      {
        // no data at all, add a freetime spanning the entire period
        retVal.Add(new FreeTime()
        {
          Start = startWorkingDay.TimeOfDay,
          End = endWorkingDay.TimeOfDay
        });
        return retVal;
      }
      else
      {
        foreach(var d in dataForDay)
        {
          if(d.EventType == DiaryEventType.Filler)
          {
            retVal.Add(new FreeTime()
            {
              Start = d.Start.TimeOfDay,
              End = d.End.TimeOfDay
            });
          }
        }
      }
      return retVal;
    }
  }

  /// <summary>
  /// Decides, from the day's notes and jobs only, whether a tapped time can take a new job and
  /// which templates fit there.
  /// </summary>
  public static class NewScheduledJobManager
  {
    /// <summary>
    /// dt must represent the dt of the event to be added
    /// </summary>
    public static bool IsTimeValidToAddNewJob(DateTime dt)
    {
      // get events for the day, just jobs and notes
      DiaryWeekActivity.LoadStartAndEndOfDay(out DateTime startWorkingDay, out DateTime endWorkingDay, dt);
      List<DiaryEvent> dataForDay = DiaryEventList.LoadDataForGivenDay(dt.Date, startWorkingDay, endWorkingDay)
        .Where(d => d.EventType == DiaryEventType.Note || d.EventType == DiaryEventType.Job).ToList();
      // A time inside an existing event rules the slot out at once: with the start included and
      // the end excluded, a 10:00–11:00 job blocks 10:00 and 10:30 but not 11:00.
      if(DoesDTOverlapExistingEvent(dt, dataForDay))
      {
        return false;
      }
      // Otherwise the time is accepted when at least one template from GetHHCreatedJobTemplates
      // fits there.
      List <Template> validTemplates = GetValidTemplatesForTime(dt, dataForDay);
      return validTemplates.Count > 0;
    }

    private static bool DoesDTOverlapExistingEvent(DateTime dt, List<DiaryEvent> dEvents)
    {
      foreach(var e in dEvents)
      {
        if(dt >= e.Start && dt < e.End)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Each template gets a span from dt to dt plus its Duration; doesEventFit is set true when
    /// that span overlaps any event, and the template is kept only when it is false and the span
    /// ends by the end of the working day. Example: dt 16:00 and day end 17:00 exclude a 90-minute
    /// template, while a 60-minute one is kept if nothing overlaps.
    /// </summary>
    public static List<Template> GetValidTemplatesForTime(DateTime dt, List<DiaryEvent> dEvents)
    {
      DiaryWeekActivity.LoadStartAndEndOfDay(out DateTime startWorkingDay, out DateTime endWorkingDay, dt);
      List<Template> fieldTemplates = TemplateList.GetHHCreatedJobTemplates();
      List<Template> retVal = new List<Template>();
      bool doesEventFit;
      DateTime endOfCreatedJob;
      foreach(var template in fieldTemplates)
      {
        endOfCreatedJob = dt.AddMinutes(template.Duration);
        doesEventFit = false;
        foreach(var existingEvent in dEvents)
        {
          if(DoEventsOverlap(new DiaryEvent(DiaryEventType.Filler) { Start = dt, End = endOfCreatedJob }, existingEvent))
          {
            doesEventFit = true;
            break;
          }
        }
        if(!doesEventFit && endOfCreatedJob <= endWorkingDay)
        {
          // adding this event would not overlap an existing event, so add it to the list of valid ones
          retVal.Add(template);
        }
      }
      return retVal;
    }

    /// <summary>
    /// Touching spans count as overlapping, e.g. 10:00–11:00 and 11:00–12:00 return true, so a new
    /// job ending exactly when the next event starts is rejected.
    /// </summary>
    private static bool DoEventsOverlap(DiaryEvent event1, DiaryEvent event2)
    {
      if(event1.Start > event2.End)
        return false;
      if(event1.End < event2.Start)
        return false;
      return true;
    }
  }
}
