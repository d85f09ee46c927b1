/*
 * Shows one Monday-based week of diary events as five or seven day rows. Each row has a day label
 * on the left and the day's events laid out horizontally, each sized by its duration on a time
 * axis shared by all rows. LayoutDone is the single redraw path: it rebuilds every row from stored
 * diary data and runs on creation, on resume, on week changes, on menu toggles and on refresh
 * events raised elsewhere. Taps and swipes arrive through the gesture callbacks. A tap either
 * opens the day view or, in reschedule or booking-time mode, drives a multi-step flow that ends in
 * a confirmation dialog and background work. The shown week is saved on pause and restored after
 * rotation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Text;
using Android.Util;
using Android.Preferences;
using Android.Content.PM;
using Android.Locations;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using Aldator.ConnectMobile4.Daily_Records.TravelHome;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Diary.Management;
using Aldator.ConnectMobile4.JobActivities;
using Aldator.ConnectMobile4.Activities;
using Aldator.Connect.JobLibrary;
using Aldator.ConnectMobile4.Daily_Records.Events;
using Log = Aldator.Common.Log;
using Environment = System.Environment;
using ReschedulePeriod = Aldator.Common.DataStorage.ReschedulePeriod;
using Activity = Android.App.Activity;

namespace Aldator.ConnectMobile4.Diary
{
    /// <summary>
    /// SingleTop means an intent for this activity while it is already on top reuses the running
    /// instance instead of stacking a second copy. The implemented interfaces are how gestures, the
    /// rescheduler and the availability adder call back into this screen.
    /// </summary>
    [Activity(Label = "Diary Week", LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class DiaryWeekActivity : BaseActivity, IGestureRespondable, IReschedulerCaller, IAddAvailabilityCaller
    {
        /// <summary>
        /// Holds one RelativeLayout row per displayed day. It is emptied and refilled on every
        /// redraw, and it is the view the context menu is registered on.
        /// </summary>
        LinearLayout m_dataLinearLayout;
        /// <summary>
        /// Midnight on the Monday of the displayed week. Every assignment goes through
        /// GetStartOfWeek, so the first row is always a Monday.
        /// </summary>
        DateTime m_dtStartWeek;
        /// <summary>
        /// Pixel height of one day row, set in AddDayViews from the container height. It is also
        /// passed to DiaryDataManager when events are placed.
        /// </summary>
        int m_heightPerDay;
        /// <summary>
        /// Width of the day label column, 20% of the container width.
        /// </summary>
        int m_dayTextViewWidth;
        /// <summary>
        /// Width left for events, 80% of the container width. It is divided by the visible hour
        /// span to get m_noPixelsPerHour.
        /// </summary>
        int m_dayEventsWidth;
        /// <summary>
        /// Horizontal pixels per hour on the shared time axis. AddDayEvents recomputes it on each
        /// redraw, and AddEventsSetLayout uses it to size event views.
        /// </summary>
        int m_noPixelsPerHour;
        /// <summary>
        /// Source of view Ids for day labels and event views. RelativeLayout rules refer to these
        /// Ids, so each view needs a distinct one. The counter only ever increases.
        /// </summary>
        int m_idCounter;
        /// <summary>
        /// Whether the current redraw shows Saturday and Sunday. CalculateNewPeriods also uses it
        /// to choose between calendar-day and weekday-only rescheduling.
        /// </summary>
        bool m_displayWeekEnd;
        /// <summary>
        /// True between OnResume and OnPause. Refresh events that arrive while it is false are
        /// ignored, because OnResume redraws anyway.
        /// </summary>
        bool m_isActive = false;

        /// <summary>
        /// Interprets raw touches and reports swipes, taps and long presses back through the
        /// IGestureRespondable methods of this activity.
        /// </summary>
        GestureDetector m_gestureDetector;
        /// <summary>
        /// One listener instance shared by the container, the arrows, the title, every day row,
        /// every label and every event view, so a gesture works wherever it lands.
        /// </summary>
        View.IOnTouchListener m_gestureListener;
        MyGestureDetector m_myGestureDetector;

        /// <summary>
        /// The menu item fields stay null until OnCreateOptionsMenu runs, which is why every use of
        /// them is null-checked or follows menu creation.
        /// </summary>
        IMenuItem m_gotoCurrentJobMenuItem;
        IMenuItem m_gotoEarliestJobMenuItem;
        IMenuItem m_reschedulModeMenu;
        IMenuItem m_recorderMenuItem;
        IMenuItem m_displayWeekendsItem;
        /// <summary>
        /// Set once the options menu exists. Refresh paths check it before toggling the job menu
        /// items.
        /// </summary>
        bool m_optionsMenuCreated = false;

        /// <summary>
        /// Added in code rather than from the menu resource. It is hidden until booking-time mode
        /// starts.
        /// </summary>
        IMenuItem m_clearAddAvailabilityMenu;
        /// <summary>
        /// Static, so every instance shares it, and so does the static ClearAddAvailability timer
        /// thread. Null means booking-time mode is off; a non-null value holds the chosen type and
        /// the first and second taps.
        /// </summary>
        static AddAvailabilityData m_availabilityData;
        /// <summary>
        /// Day tapped in reschedule or booking-time mode. It is stored here because the tap is
        /// processed later, by a callback handed to Pause.
        /// </summary>
        DateTime? m_clickedDT;
        /// <summary>
        /// Orientation saved before a flow locks it. Result and dialog handlers restore it.
        /// </summary>
        private ScreenOrientation m_originalOrientation;


        /// <summary>
        /// Proposed new periods kept between the confirmation dialog and RescheduleThreaded. Their
        /// order matches DataContainer.RescheduleData.Periods index by index.
        /// </summary>
        List<ReschedulePeriod> m_newPeriods;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.DiaryWeekView);
            m_dataLinearLayout = FindViewById<LinearLayout>(Resource.Id.diaryWeekLinearLayout);

            DateTime startDate = new DateTime();

            // After rotation, the week that StoreCurrentWeek saved in OnPause is reused instead of
            // the intent's date.
            if (WasRotated)
            {
                startDate = GetPreviousWeek();
            }
            else
            {
                string dateString = Intent.GetStringExtra("date");

                // An empty "date" extra means the current date. Any other value is parsed as a
                // date, and the next step moves it back to its week's Monday.
                if (dateString == "")
                {
                    startDate = TConverting.GetCurrentDT();
                }
                else
                {
                    startDate = (DateTime)TConverting.ToDateTime(dateString);
                }
            }

            // For example, a start date of Thursday 14th becomes Monday 11th at 00:00.
            m_dtStartWeek = GetStartOfWeek(startDate);

            m_myGestureDetector = new MyGestureDetector(this, this);
            m_gestureDetector = new GestureDetector(m_myGestureDetector);
            m_gestureListener = new MyGestureListener(m_gestureDetector, m_myGestureDetector);

            SetOnTouchListener();

            // These are static events, so they are removed in OnDestroy to stop them calling into
            // a destroyed activity.
            JobListEventHandlers.RefreshJobList += JobListEventHandlers_RefreshJobList;
            AvailabilityManager.RefreshAvailabilityDisplay += AvailabilityManager_RefreshAvailabilityDisplay;
            DiaryNotesManager.RefreshDiaryNotesDisplay += DiaryNotesManager_RefreshDiaryNotesDisplay;

            // The context menu opens on a long press through RespondToLongClick.
            // OnCreateContextMenu fills it.
            RegisterForContextMenu(m_dataLinearLayout);

            // Posting defers the first draw until the container has been laid out. Otherwise the
            // Height and Width that LayoutDone reads would still be zero.
            m_dataLinearLayout.Post(LayoutDone);
        }

        /// <summary>
        /// Notes changed elsewhere, so the screen redraws on the activity thread, but only while
        /// the screen is resumed.
        /// </summary>
        private void DiaryNotesManager_RefreshDiaryNotesDisplay(object sender, EventArgs e)
        {
            if (m_isActive)
            {
                ActivitySupport.RunOnActivityThread(this, () => { LayoutDone(); });
            }
        }

        /// <summary>
        /// Availability changed elsewhere. The same guarded redraw applies as for diary notes.
        /// </summary>
        private void AvailabilityManager_RefreshAvailabilityDisplay(object sender, EventArgs e)
        {
            if (m_isActive)
            {
                ActivitySupport.RunOnActivityThread(this, () => { LayoutDone(); });
            }
        }

        /// <summary>
        /// Job data changed. The handler redraws, refreshes the job navigation items and reacts to
        /// any reschedule or booking-time timeout reported by the event.
        /// </summary>
        private void JobListEventHandlers_RefreshJobList(object sender, EventArgs e)
        {
            if (m_isActive)
            {
                ActivitySupport.RunOnActivityThread(this, () =>
                {
                    bool rescheduleDialogOpen = false;
                    bool addAvailabilityDialogOpen = false;

                    // Only RefreshJobListEventArgs carries the timeout flags. Other argument types
                    // just cause a redraw.
                    if (e is RefreshJobListEventArgs)
                    {
                        rescheduleDialogOpen = ((RefreshJobListEventArgs)e).RescheduleTimeOutExpired;
                        addAvailabilityDialogOpen = ((RefreshJobListEventArgs)e).AddAvailabilityTimeOutExpired;
                    }

                    LayoutDone();

                    if (m_optionsMenuCreated)
                    {
                        TurnOnOffCurrentJobMenuItem();
                        TurnOnOffEarliestJobMenuItem();
                    }

                    // The reschedule timeout has expired, so Stop Rescheduling is hidden. The
                    // booking-time flag below does the same for Stop Booking Time.
                    if (rescheduleDialogOpen)
                    {
                        if (m_reschedulModeMenu != null)
                        {
                            m_reschedulModeMenu.SetVisible(false);
                        }
                    }

                    if (addAvailabilityDialogOpen)
                    {
                        if (m_clearAddAvailabilityMenu != null)
                        {
                            m_clearAddAvailabilityMenu.SetVisible(false);
                        }
                    }
                });
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The first resume follows OnCreate, which has already posted LayoutDone, so only
            // later resumes redraw here.
            if (!m_wasInitialOnResume) 
            {
                LayoutDone();
            }
            else
            {
                m_wasInitialOnResume = false;
            }

            if (m_optionsMenuCreated)
            {
                TurnOnOffCurrentJobMenuItem();
                TurnOnOffEarliestJobMenuItem();
            }

            // Stop Rescheduling is re-shown when the screen resumes while a Reschedule-type
            // reschedule is in progress.
            if (DataContainer.RescheduleData.IsInRescheduleMode &&
                DataContainer.RescheduleData.Type == RescheduleType.Reschedule &&
                m_reschedulModeMenu != null)
            {
                m_reschedulModeMenu.SetVisible(true);
            }

            TemplateBarcodeListViewCollection.Reset();

            // Set last, so refresh events are only acted on once resume work is done.
            m_isActive = true;
        }

        protected override void OnPause()
        {
            // The week is saved before the base pause, so a rotation that recreates the activity
            // can restore it through GetPreviousWeek.
            StoreCurrentWeek();
            base.OnPause();

            m_isActive = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            JobListEventHandlers.RefreshJobList -= JobListEventHandlers_RefreshJobList;
            AvailabilityManager.RefreshAvailabilityDisplay -= AvailabilityManager_RefreshAvailabilityDisplay;
            DiaryNotesManager.RefreshDiaryNotesDisplay -= DiaryNotesManager_RefreshDiaryNotesDisplay;
        }

        /// <summary>
        /// The arrows and the title share the gesture listener, so a swipe anywhere changes the
        /// week. RespondToClick tells the arrow images apart by their view Id.
        /// </summary>
        private void SetOnTouchListener()
        {
            m_dataLinearLayout.SetOnTouchListener(m_gestureListener);
            FindViewById<ImageView>(Resource.Id.leftImage).SetOnTouchListener(m_gestureListener);
            FindViewById<ImageView>(Resource.Id.rightImage).SetOnTouchListener(m_gestureListener);
            FindViewById<TextView>(Resource.Id.dayText).SetOnTouchListener(m_gestureListener);
        }

        /// <summary>
        /// Steps back one day at a time until Monday, then drops the time. A Monday input returns
        /// its own date. For example, Sunday 17th 15:30 becomes Monday 11th 00:00.
        /// </summary>
        private DateTime GetStartOfWeek(DateTime dtStart)
        {
            for (; dtStart.DayOfWeek != DayOfWeek.Monday; dtStart = dtStart.AddDays(-1)) { }

            return dtStart.Date;
        }

        /// <summary>
        /// Container size captured at each redraw. It starts at -1 until the first LayoutDone.
        /// </summary>
        private int m_dataLayoutHeight = -1;
        private int m_dataLayoutWidth = -1;
        /// <summary>
        /// Lets the first OnResume skip a redraw that OnCreate has already scheduled.
        /// </summary>
        private bool m_wasInitialOnResume = true;

        /// <summary>
        /// Full redraw: set the title, clear all rows, measure the container, build the day rows,
        /// then fill them with events. AddDayViews must run before AddDayEvents because it sets the
        /// row height and widths that event placement uses.
        /// </summary>
        void LayoutDone()
        {
            if (JobList.JobsBeingLoaded)
            {
                // A warning only. Drawing goes ahead with whatever data is currently available.
                Toast.MakeText(this, "The data is being loaded. This may take a few seconds.", ToastLength.Short).Show();
            }

            SetTitleBar();

            m_dataLinearLayout.RemoveAllViews();

            m_dataLayoutHeight = m_dataLinearLayout.Height;
            m_dataLayoutWidth = m_dataLinearLayout.Width;

            List<DiaryWeekData> dayData = AddDayViews();
            AddDayEvents(dayData);

            TurnOnOffCurrentJobMenuItem();
        }

        /// <summary>
        /// Loads each displayed day's events and finds one time span wide enough for every day. It
        /// derives pixels per hour from that span, then places each day's events against it.
        /// </summary>
        private void AddDayEvents(List<DiaryWeekData> dayData)
        {
            DateTime startOfDay;
            DateTime endOfDay;

            List<DiaryEventList> initialDataForEachDay = new List<DiaryEventList>();
            foreach (DiaryWeekData wd in dayData)
            {
                LoadStartAndEndOfDay(out startOfDay, out endOfDay, wd.Date.Date);
                initialDataForEachDay.Add(DiaryEventList.LoadDataForGivenDay(wd.Date.Date, startOfDay, endOfDay));
            }

            // Booking-time placeholders are added before the span is computed, so the span also
            // covers them.
            AddTemporaryAvailabilityData(initialDataForEachDay, dayData);

            // The span starts from the configured working hours for the Monday and then only
            // widens. All rows share it, so equal times line up vertically.
            LoadStartAndEndOfDay(out startOfDay, out endOfDay, m_dtStartWeek);

            foreach (DiaryEventList initialDataForDay in initialDataForEachDay)
            {
                DateTime earliestStart;
                DateTime latestEnd;

                initialDataForDay.GetEarliestStartLatestEnd(out earliestStart, out latestEnd);

                // DateTime.MinValue is treated as no value, so that bound is left unchanged for
                // this day.
                if (earliestStart != DateTime.MinValue)
                {
                    if (earliestStart.TimeOfDay < startOfDay.TimeOfDay)
                    {
                        startOfDay = new DateTime(startOfDay.Year, startOfDay.Month,
                                startOfDay.Day, earliestStart.Hour, earliestStart.Minute, earliestStart.Second);
                    }
                }

                if (latestEnd != DateTime.MinValue)
                {
                    if (latestEnd.TimeOfDay > endOfDay.TimeOfDay)
                    {
                        endOfDay = new DateTime(endOfDay.Year, endOfDay.Month,
                                endOfDay.Day, latestEnd.Hour, latestEnd.Minute, latestEnd.Second);
                    }
                }
            }

            // For example, 08:00–17:00 gives 9 hours, and with 864 px for events that is 96 px per
            // hour. One event starting at 07:30 widens the span to 9.5 hours, which gives 90 px
            // per hour after truncation.
            double totalHours = (endOfDay - startOfDay).TotalHours;

            m_noPixelsPerHour = (int)(m_dayEventsWidth / totalHours);

            // Stops at the first day that fails. By then AddEventsForDay has opened the escalation
            // list and finished this activity.
            for (int index = 0; index < dayData.Count; index++)
            {
                if (!AddEventsForDay(dayData[index], initialDataForEachDay[index], startOfDay))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// While booking-time mode is active, adds one placeholder availability event per affected
        /// day to the loaded data, so the pending selection is drawn before anything is saved.
        /// </summary>
        void AddTemporaryAvailabilityData(List<DiaryEventList> initialDataPerDay, List<DiaryWeekData> dayData)
        {
            if (m_availabilityData != null)
            {
                List<DateTime> daysToBookOut = new List<DateTime>();

                // With both taps recorded, every date from start to end inclusive is booked. With
                // only the first tap, just that date is booked.
                if (m_availabilityData.FirstClickDT != null && m_availabilityData.SecondClickDT != null)
                {
                    for (DateTime day = m_availabilityData.GetStartDT().Date; day <= m_availabilityData.GetEndDT().Date; day = day.AddDays(1))
                    {
                        daysToBookOut.Add(day);
                    }
                }
                else if (m_availabilityData.FirstClickDT != null && m_availabilityData.SecondClickDT == null)
                {
                    daysToBookOut.Add(m_availabilityData.FirstClickDT.Value.Date);
                }

                if (daysToBookOut.Count > 0)
                {
                    // The type is looked up by its display name. Single throws if no type, or more
                    // than one type, has that name.
                    int availabilityTypeToAdd = AvailabilityManager.AvailabilityType.Where(a => a.TypeName == m_availabilityData.AvailabilityType).Single().TypeID;

                    DateTime startOfDay;
                    DateTime endOfDay;
                    // The working hours of the first booked day are used for every placeholder.
                    LoadStartAndEndOfDay(out startOfDay, out endOfDay, daysToBookOut[0]);

                    foreach (DateTime dayToAdd in daysToBookOut)
                    {
                        DiaryEvent temporaryEvent = new DiaryEvent(DiaryEventType.Availability);
                        temporaryEvent.Start = dayToAdd.Date.Add(startOfDay.TimeOfDay);
                        temporaryEvent.End = dayToAdd.Date.Add(endOfDay.TimeOfDay);
                        temporaryEvent.BackColour = AvailabilityManager.GetAvailabilityColour(availabilityTypeToAdd);
                        temporaryEvent.ForeColour = JobColourManager.JobForegroundColour;

                        // Booked days outside the displayed week have no row and are skipped.
                        DiaryWeekData day = dayData.SingleOrDefault(d => d.Date.Date == dayToAdd.Date);

                        if (day != null)
                        {
                            int dayOfInterest = dayData.IndexOf(day);
                            initialDataPerDay[dayOfInterest].Add(temporaryEvent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lays out one day's events. It returns false only when DiaryDataManager reports failure;
        /// empty days and successful days return true.
        /// </summary>
        private bool AddEventsForDay(DiaryWeekData day, DiaryEventList initialData, DateTime startOfDay)
        {
            // The span start computed for Monday is moved onto this row's date, keeping the time
            // of day. For example, Monday 07:30 becomes Wednesday 07:30 for the Wednesday row.
            startOfDay = new DateTime(day.Date.Year, day.Date.Month, day.Date.Day, startOfDay.Hour, startOfDay.Minute, startOfDay.Second);

            if (initialData.Count > 0)
            {
                DiaryDataManager dm = new DiaryDataManager(startOfDay, m_heightPerDay);

                DiaryEventList dataToPlot = dm.CreateData(initialData, true);

                // A successful result that still has feedback shows a toast and carries on. A
                // failed result shows the feedback, then switches to the escalation list.
                if (!dm.Status.WasSuccessful || dm.Status.Feedback != null)
                {
                    Toast.MakeText(this, dm.Status.Feedback, ToastLength.Long).Show();

                    if (!dm.Status.WasSuccessful)
                    {
                        ShowEscalationList();
                        return false;
                    }
                }

                AddEvents(day, dataToPlot);

                return true;
            }

            return true;
        }

        private void AddEvents(DiaryWeekData day, DiaryEventList dataToPlot)
        {
            AddEventsSetProperties(dataToPlot);
            AddEventsSetLayout(day, dataToPlot);
        }

        /// <summary>
        /// Creates one view per event and stores it on the event, so the layout pass can anchor
        /// views to one another by Id.
        /// </summary>
        private void AddEventsSetProperties(DiaryEventList eventsToAdd)
        {
            foreach (DiaryEvent dv in eventsToAdd)
            {
                m_idCounter++;
                var tv = new DiaryTextView(this);
                tv.Id = m_idCounter;

                // White text on a black background, black text on any other colour.
                if (dv.BackColour == Color.Black)
                {
                    tv.SetTextColor(Color.White);
                }
                else
                {
                    tv.SetTextColor(Color.Black);
                }

                // Filler events get no background, so they take up space without being drawn as a
                // box.
                if (dv.EventType != DiaryEventType.Filler)
                {
                    Drawable drawableFile = ContextCompat.GetDrawable(this, Resource.Drawable.border);
                    // The multiply filter tints the shared border drawable with the event's
                    // colour.
                    drawableFile.SetColorFilter(dv.BackColour, PorterDuff.Mode.Multiply);
                    tv.Background = drawableFile;
                }

                dv.TView = tv;
            }
        }

        /// <summary>
        /// Sizes each event view and positions it relative to the day label or to neighbouring
        /// event views. Width comes from the duration; height is taken from the event's Right minus
        /// Left.
        /// </summary>
        private void AddEventsSetLayout(DiaryWeekData day, DiaryEventList eventsToAdd)
        {
            foreach (DiaryEvent dv in eventsToAdd)
            {
                // For example, a 90-minute event gives 1 whole hour plus 30/60 = 1.5 hours. At 96
                // px per hour that is 144 px wide.
                double minutes = (dv.End - dv.Start).TotalMinutes;
                float width = ((int)minutes / 60);
                width += (((float)minutes % 60) / 60);
                RelativeLayout.LayoutParams rp = new RelativeLayout.LayoutParams((int)(m_noPixelsPerHour * width), dv.Right - dv.Left);

                // An event with no TopEvent starts right of the day label. Otherwise it starts
                // right of its TopEvent's view, which must already have been created by
                // AddEventsSetProperties.
                if (dv.TopEvent == null)
                {
                    rp.AddRule(LayoutRules.RightOf, day.DayTextView.Id);
                }
                else
                {
                    rp.AddRule(LayoutRules.RightOf, dv.TopEvent.TView.Id);
                }

                if (dv.LeftEvent != null)
                {
                    rp.AddRule(LayoutRules.Below, dv.LeftEvent.TView.Id);
                }

                dv.TView.LayoutParameters = rp;

                dv.TView.SetOnTouchListener(m_gestureListener);
                // The day's date string is stored as the tag, so a tap on the event resolves to
                // its day in GetDayClickedOn.
                dv.TView.SetTag(Resource.String.DIARY_INDEX, day.Date.ToString());

                day.RelativeLayout.AddView(dv.TView);
            }
        }

        /// <summary>
        /// Decides whether the weekend is shown, sizes the rows and columns from the measured
        /// container, and adds a row for each day starting at Monday.
        /// </summary>
        private List<DiaryWeekData> AddDayViews()
        {
            List<DiaryWeekData> dayViews = new List<DiaryWeekData>();

            m_displayWeekEnd = DisplayWeekend();
            // For example, a 1000 px tall container with five days gives 1000/5 - 1 = 199 px per
            // row. With seven days it gives 141.
            m_heightPerDay = ((int)(m_dataLayoutHeight / (m_displayWeekEnd ? 7f : 5f)) - 1);
            // For example, a width of 1080 px gives a 216 px label column and 864 px for events.
            m_dayTextViewWidth = (int)(m_dataLayoutWidth * 0.2);
            m_dayEventsWidth = (int)(m_dataLayoutWidth * 0.8);

            DateTime day = m_dtStartWeek;
            for (int viewNo = 0; viewNo < (m_displayWeekEnd ? 7 : 5); ++viewNo)
            {
                AddDayView(dayViews, day);
                day = day.AddDays(1);
            }

            return dayViews;
        }

        /// <summary>
        /// Builds one day row with its label. Every view is tagged with the day's date so a tap
        /// anywhere on the row identifies the day.
        /// </summary>
        void AddDayView(List<DiaryWeekData> dayViews, DateTime day)
        {
            DiaryWeekData dayData = new DiaryWeekData();
            dayData.Date = day;
            dayViews.Add(dayData);

            RelativeLayout rlo = new RelativeLayout(this);
            rlo.SetOnTouchListener(m_gestureListener);
            rlo.SetTag(Resource.String.DIARY_INDEX, day.ToString());

            dayData.RelativeLayout = rlo;
            // -1 is match-parent, so the row spans the full width and has the fixed per-day
            // height.
            rlo.LayoutParameters = new RelativeLayout.LayoutParams(-1, m_heightPerDay);
            rlo.AddBorderToView(Color.Black, this);

            m_dataLinearLayout.AddView(rlo);
            // Overwritten for each day, so after AddDayViews the container's tag holds the last
            // displayed day.
            m_dataLinearLayout.SetTag(Resource.String.DIARY_INDEX, day.ToString());

            TextView tv = new TextView(this);
            tv.SetOnTouchListener(m_gestureListener);
            tv.SetTag(Resource.String.DIARY_INDEX, day.ToString());
            m_idCounter++;
            tv.Id = m_idCounter;

            dayData.DayTextView = tv;
            tv.LayoutParameters = new RelativeLayout.LayoutParams(m_dayTextViewWidth, -1);
            tv.SetTextSize(ComplexUnitType.Sp, 20);

            // Today's label is drawn in red.
            if (day.Date == TConverting.GetCurrentDT().Date)
            {
                tv.SetTextColor(Color.Red);
            }
            else
            {
                tv.SetTextColor(Color.Black);
            }

            tv.AddBorderToView(Color.Black, this);

            tv.Gravity = GravityFlags.Center;
            // For example, Monday the 11th is labelled "Mon 11".
            tv.SetText(GetShortenedDay(day.DayOfWeek.ToString()) + " " + day.Day.ToString(), TextView.BufferType.Normal);
            tv.SetSingleLine(false);
            rlo.AddView(tv);
        }

        /// <summary>
        /// Shows weekends when the user preference is set. Otherwise it shows them only if Saturday
        /// (Monday plus 5 days) or Sunday (plus 6 days) has at least one event.
        /// </summary>
        private bool DisplayWeekend()
        {
            if (GetAlwaysDisplayWeekends())
            {
                return true;
            }

            for (int dayNo = 5; dayNo <= 6; dayNo++)
            {
                DateTime day = m_dtStartWeek.AddDays(dayNo);
                DateTime startOfDay;
                DateTime endOfDay;

                LoadStartAndEndOfDay(out startOfDay, out endOfDay, day);

                DiaryEventList saturdayEvents = DiaryEventList.LoadDataForGivenDay(day.Date, startOfDay, endOfDay);
                if (saturdayEvents.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The title names the week's Monday, for example "Mon 11" followed by the shortened month.
        /// </summary>
        void SetTitleBar()
        {
            TextView tv = FindViewById<TextView>(Resource.Id.dayText);

            tv.Text = GetShortenedDay(m_dtStartWeek.DayOfWeek.ToString()) + " " +
                      m_dtStartWeek.Day.ToString() + " " +
                      DailyRecordEventsListView.GetShortenedMonth(m_dtStartWeek.Month);
        }

        /// <summary>
        /// DayOfWeek.ToString returns the English enum names, and all of them are at least six
        /// letters long, so taking three characters is always in range.
        /// </summary>
        string GetShortenedDay(string day)
        {
            // Gets the first three letters of a day, e.g. Monday -> Mon
            return day.Substring(0, 3);
        }

        /// <summary>
        /// Builds the configured working-day start and end on the given date, falling back to
        /// 08:00–17:00 when settings are missing or cannot be read.
        /// </summary>
        public static void LoadStartAndEndOfDay(out DateTime startOfDay, out DateTime endOfDay, DateTime date)
        {
            try
            {
                startOfDay = new DateTime();
                endOfDay = new DateTime();

                int hours;
                int minutes;
                string settingString;

                Settings settings = Settings.GetSettings("LoadStartAndEndOfDay");

                bool hasSettingBeenRead = false;

                if (settings != null)
                {
                    // The value is expected as "HH:mm". For example, "08:30" on Wednesday 13th
                    // gives 13th 08:30.
                    settingString = settings.GetSettingValue("StartOfDay", "08:00");

                    if (settingString != null && settingString != "")
                    {
                        ReadHoursAndMinutesFromSettingString(settingString, out hours, out minutes);

                        startOfDay = date.Date;
                        startOfDay = startOfDay.AddHours(hours);
                        startOfDay = startOfDay.AddMinutes(minutes);
                    }

                    settingString = settings.GetSettingValue("EndOfDay", "17:00");

                    if (settingString != null && settingString != "")
                    {
                        ReadHoursAndMinutesFromSettingString(settingString, out hours, out minutes);

                        endOfDay = date.Date;
                        endOfDay = endOfDay.AddHours(hours);
                        endOfDay = endOfDay.AddMinutes(minutes);

                        // The flag is set only once the end time has been read. If settings are
                        // null or the end string is empty, the whole pair falls back to the
                        // defaults.
                        hasSettingBeenRead = true;
                    }
                }

                if (!hasSettingBeenRead)
                {
                    Log.WriteLog("Settings were null in LoadStartAndEndOfDay, using default values", ELogType.Error);
                    SetDefaultValues(out startOfDay, out endOfDay, date);
                }
            }
            catch (Exception ex)
            {
                // Any parse or settings failure also falls back to 08:00–17:00 and raises an
                // alert.
                SetDefaultValues(out startOfDay, out endOfDay, date);

                AlertHandler.SendAlert(5786, "A problem occurred reading the start and end of day settings", ex, AlertType.Task);
            }
        }

        /// <summary>
        /// Default working day of 08:00 to 17:00 on the given date.
        /// </summary>
        private static void SetDefaultValues(out DateTime startOfDay, out DateTime endOfDay, DateTime date)
        {
            startOfDay = date.Date;
            startOfDay = startOfDay.AddHours(8);

            endOfDay = date.Date;
            endOfDay = endOfDay.AddHours(17);
        }

        /// <summary>
        /// Splits at the first colon. For example, "17:45" gives 17 and 45. A string with no colon
        /// makes Substring throw, which the catch in LoadStartAndEndOfDay turns into the defaults.
        /// </summary>
        private static void ReadHoursAndMinutesFromSettingString(string settingString, out int hours, out int minutes)
        {
            hours = settingString.Substring(0, settingString.IndexOf(":")).ToInt();
            minutes = settingString.Substring(settingString.IndexOf(":") + 1).ToInt();
        }

        /// <summary>
        /// Marks the weekend item with a check sign whenever the always-display preference is on,
        /// so the title reflects the stored preference each time the menu is prepared.
        /// </summary>
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            if (m_displayWeekendsItem != null)
            {
                if (GetAlwaysDisplayWeekends())
                    m_displayWeekendsItem.SetTitle("√ Display Weekends");
                else
                    m_displayWeekendsItem.SetTitle("Display Weekends");
            }


            return base.OnPrepareOptionsMenu(menu);
        }

        /// <summary>
        /// The break recorder item's title is refreshed every time the menu opens, while break
        /// recording is enabled.
        /// </summary>
        public override bool OnMenuOpened(int featureId, IMenu menu)
        {
            try
            {
                if (m_recorderMenuItem != null && ExtraTravelEventsManager.RecordBreaks)
                {
                    SetRecorderMenuItemText();
                }

                return base.OnMenuOpened(featureId, menu);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6902, "A problem occurred in DiaryWeekActivity.OnMenuOpened", ex, AlertType.Task);
                return false;
            }
        }

        private void SetRecorderMenuItemText()
        {
            m_recorderMenuItem.SetTitle(ExtraTravelEventsManager.GetBreakMenuText());
        }

        /// <summary>
        /// Inflates the menu, hides items for features that are unavailable, and creates the two
        /// mode-ending items in code. Item references are kept so later refreshes can show or hide
        /// them.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater inflater = new MenuInflater(this);
            inflater.Inflate(Resource.Menu.DiaryWeekMenu, menu);

            if (!TravelHomeManager.IsAvailable())
            {
                menu.FindItem(Resource.Id.diary_week_travel_home).SetVisible(false);
            }

            m_recorderMenuItem = menu.FindItem(Resource.Id.diary_week_recorder);

            if (!ExtraTravelEventsManager.RecordBreaks)
            {
                m_recorderMenuItem.SetVisible(false);
            }

            m_gotoCurrentJobMenuItem = menu.FindItem(Resource.Id.diary_week_goto_current_job);
            m_gotoEarliestJobMenuItem = menu.FindItem(Resource.Id.diary_week_goto_earliest_job);

            m_gotoCurrentJobMenuItem.SetTitle("Go To Current " + JobNameManager.SingularName);
            m_gotoEarliestJobMenuItem.SetTitle("  Go To Next " + JobNameManager.SingularName);


            // OnMenuItemSelected recognises this item by its title text, so the two strings must
            // stay identical. The same applies to "Stop Booking Time".
            m_reschedulModeMenu = menu.Add("Stop Rescheduling");
            m_reschedulModeMenu.SetShowAsAction(ShowAsAction.Always);

            // Hidden only when there is no reschedule timeout and the type is not Reschedule.
            // OnResume and the refresh handler adjust it later.
            if (DataContainer.RescheduleData.RescheduleTimeOut == null && 
                DataContainer.RescheduleData.Type != RescheduleType.Reschedule) 
            {
                m_reschedulModeMenu.SetVisible(false);
            }

            m_clearAddAvailabilityMenu = menu.Add("Stop Booking Time");
            m_clearAddAvailabilityMenu.SetShowAsAction(ShowAsAction.Always);
            m_clearAddAvailabilityMenu.SetVisible(false);

            m_displayWeekendsItem = menu.FindItem(Resource.Id.diary_week_display_weekend);

            TurnOnOffCurrentJobMenuItem();
            TurnOnOffEarliestJobMenuItem();
            ManageNewJobActivitiesMenus(menu);
            ManageAvailabilityMenu(menu);

            // Sets the current-job title again after the earlier SetTitle call, with different
            // capitalisation.
            menu.FindItem(Resource.Id.diary_week_goto_current_job).SetTitle("Go to current " + JobNameManager.SingularName);

            // From here on, the refresh handler and OnResume may toggle the job navigation items.
            m_optionsMenuCreated = true;

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Hides booking time unless block booking is supported and availability types exist.
        /// Otherwise it lists the type names alphabetically as submenu items.
        /// </summary>
        private void ManageAvailabilityMenu(IMenu menu)
        {
            IMenuItem availabilityMenu = menu.FindItem(Resource.Id.diary_week_add_availability);

            if (!DiaryDayActivity.IsBlockBookSupported())
            {
                availabilityMenu.SetVisible(false);
                return; 
            }

            List<AvailabilityType> availableAvailabilities = AvailabilityManager.AvailabilityType;

            if (availableAvailabilities == null || availableAvailabilities.Count == 0)
            {
                availabilityMenu.SetVisible(false);
                return;
            }


            List<string> availabilityTypes = availableAvailabilities.Select(a => a.TypeName)
                .OrderBy(b => b).ToList();

            for (int index = 0; index < availabilityTypes.Count; index++)
            {
                // Items use group 49 with the index as both Id and order. OnMenuItemSelected
                // recognises group 49 and takes the type name from the item's title.
                availabilityMenu.SubMenu.Add(49, index, index, availabilityTypes[index]);
            }
        }

        /// <summary>
        /// Hides the new-activity and new-job items when they do not apply. The parent item is
        /// hidden only when both flags are set.
        /// </summary>
        private void ManageNewJobActivitiesMenus(IMenu menu)
        {
            bool dontDisplayJobs = false;
            bool dontDisplayActivities = false;

            if (!ActivitiesManager.UseActivities())
            {
                menu.FindItem(Resource.Id.diary_week_new_activity).SetVisible(false);
                dontDisplayJobs = true;
            }

            if (!TemplateList.AreThereHHCreatedJobCertTemplates())
            {
                menu.FindItem(Resource.Id.diary_week_new_job).SetVisible(false);
                dontDisplayActivities = true;
            }
            else
            {
                menu.FindItem(Resource.Id.diary_week_new_job).SetTitle("New " + JobNameManager.SingularName);
            }

            if (dontDisplayJobs && dontDisplayActivities)
            {
                menu.FindItem(Resource.Id.diary_week_new_job_activity).SetVisible(false);
            }
        }


        /// <summary>
        /// Shows the next-job item only when EarliestJobManager says so. It does nothing until the
        /// menu exists.
        /// </summary>
        private void TurnOnOffEarliestJobMenuItem()
        {
            if (m_gotoEarliestJobMenuItem == null) return;

            bool turnOn = EarliestJobManager.DisplayEarliestJobMenu();

            m_gotoEarliestJobMenuItem.SetVisible(turnOn);
        }

        /// <summary>
        /// A current job Id of -1 means there is no current job, so the item is hidden.
        /// </summary>
        private void TurnOnOffCurrentJobMenuItem()
        {
            if (m_gotoCurrentJobMenuItem == null) return;

            int currentJobID = CurrentJobManager.GetCurrentJobID();

            if (currentJobID == -1)
            {
                m_gotoCurrentJobMenuItem.SetVisible(false);
            }
            else
            {
                m_gotoCurrentJobMenuItem.SetVisible(true);
            }
        }

        /// <summary>
        /// Persists the always-display-weekends choice in default shared preferences.
        /// GetAlwaysDisplayWeekends reads it, and it defaults to false.
        /// </summary>
        private void SetAlwaysDisplayWeekends(bool alwaysDisplayWeekends)
        {
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
            editor.PutBoolean("DisplayWeekends", alwaysDisplayWeekends);
            editor.Commit();
        }

        private bool GetAlwaysDisplayWeekends()
        {
            return PreferenceManager.GetDefaultSharedPreferences(this).GetBoolean("DisplayWeekends", false);
        }

        /// <summary>
        /// Adds Travel Home with group 14 and Id 15 when available. OnMenuItemSelected matches that
        /// exact pair.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);

            if (TravelHomeManager.IsAvailable())
            {
                menu.Add(14, 15, 0, "Travel Home");
            }
        }

        /// <summary>
        /// The context-menu pair is checked first, then the two mode-ending titles, then the
        /// availability group, and only then the resource Ids. A submenu type name equal to one of
        /// the mode titles would be caught by the title check first.
        /// </summary>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (item.GroupId == 14 && item.ItemId == 15)
            {
                TravelHome();
            }
            else if (item.TitleFormatted.ToString() == "Stop Rescheduling")
            {
                StopRescheduling();
            }
            else if (item.TitleFormatted.ToString() == "Stop Booking Time")
            {
                StopAddingAvailability();
            }
            else if (item.GroupId == 49)
            {
                StartAddAvailability(item.TitleFormatted.ToString());
            }
            else
            {
                switch (item.ItemId)
                {
                    case Resource.Id.diary_week_recorder:
                        ExtraTravelEventsManager.ToggleBreakClicked(this, null);
                        break;

                    // Opens the day view with an empty "date" extra, the same empty-means-today
                    // convention this activity's OnCreate reads. With ClearTop and Finish, the
                    // week screen does not stay on the back stack.
                    case Resource.Id.diary_week_to_day:
                        Intent day = new Intent();

                        Bundle dateBundle = new Bundle();
                        dateBundle.PutString("date", "");

                        day.PutExtras(dateBundle);
                        day.SetFlags(ActivityFlags.ClearTop);
                        day.SetClass(this, typeof(DiaryDayActivity));
                        StartActivity(day);
                        Finish();
                        break;

                    case Resource.Id.diary_week_new_job:
                        Intent j = new Intent();
                        j.SetClass(this, typeof(Aldator.ConnectMobile4.JobActivities.SelectNewJob));
                        StartActivity(j);
                        break;

                    case Resource.Id.diary_week_new_activity:
                        Intent a = new Intent();
                        a.SetClass(this, typeof(Aldator.ConnectMobile4.Activities.ActivitiesList));
                        StartActivity(a);
                        break;

                    case Resource.Id.diary_week_sync:
                        ViewSupport.UserInitiatedSync();
                        break;

                    case Resource.Id.diary_week_escalation_list:
                        ShowEscalationList();
                        break;

                    case Resource.Id.diary_week_travel_home:
                        TravelHome();
                        break;

                    // Flips the stored preference and redraws. With the preference off, weekends
                    // still appear whenever they contain events.
                    case Resource.Id.diary_week_display_weekend:
                        bool weekendOption = GetAlwaysDisplayWeekends();
                        SetAlwaysDisplayWeekends(!weekendOption);
                        LayoutDone();
                        break;

                    case Resource.Id.diary_week_goto_current_job:
                        GoToCurrentJob();
                        break;

                    case Resource.Id.diary_week_goto_earliest_job:
                        GoToEarliestJob();
                        break;
                }
            }
            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// Clearing the static data ends booking-time mode. The timer thread later finds it null
        /// and does nothing.
        /// </summary>
        void StopAddingAvailability()
        {
            if (m_clearAddAvailabilityMenu != null)
            {
                m_clearAddAvailabilityMenu.SetVisible(false);
            }

            m_availabilityData = null;
            Toast.MakeText(this, "Booking time mode stopped", ToastLength.Short).Show();
        }

        /// <summary>
        /// Starts booking-time mode for the chosen type. It locks orientation to the value
        /// ViewSupport.GetOrientation returns and starts the timeout thread.
        /// </summary>
        void StartAddAvailability(string availabilityType)
        {
            m_originalOrientation = RequestedOrientation;
            RequestedOrientation = ViewSupport.GetOrientation(this);
            
            Toast.MakeText(this, "Tap where you want the " + availabilityType +
                            " to start", ToastLength.Short).Show();

            m_clearAddAvailabilityMenu.SetVisible(true);

            m_availabilityData = new AddAvailabilityData();
            m_availabilityData.AvailabilityType = availabilityType;
            // The timer runs on a separate thread, so the UI stays responsive while it sleeps
            // until the timeout.
            var clearAvailability = new Thread(ClearAddAvailability);
            clearAvailability.Start();
        }

        /// <summary>
        /// Sleeps until one second past the data's TimeOut, then ends booking-time mode, unless the
        /// mode was stopped or restarted, or a confirmation dialog is open.
        /// </summary>
        static void ClearAddAvailability()
        {
            try
            {
                if (m_availabilityData != null)
                {
                    DateTime timeOut = m_availabilityData.TimeOut;
                    // For example, with TimeOut 30 seconds away, the thread sleeps (30 + 1) * 1000
                    // = 31000 ms.
                    Thread.Sleep((int)(((timeOut - TConverting.GetCurrentDT()).TotalSeconds + 1) * 1000));

                    // A TimeOut that differs from the captured value means the mode was restarted
                    // with new data, so this timer leaves it alone.
                    if (m_availabilityData != null && m_availabilityData.TimeOut == timeOut)
                    {
                        if (!m_availabilityData.IsConfirmationDialogOpen)
                        {
                            // This runs off the UI thread, so the toast goes to whatever activity
                            // is current and is posted onto its UI thread.
                            Context context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;

                            if (context is Activity)
                            {
                                Activity activity = (Activity)context;
                                activity.RunOnUiThread(() =>
                                {
                                    Toast.MakeText(activity, "Booking Time mode has finished", ToastLength.Short).Show();
                                });
                            }

                            // Raises the refresh event; this activity's handler hides Stop Booking
                            // Time when the args report the expiry.
                            JobListEventHandlers.AddAvailabilityTimeOutExpired();
                            m_availabilityData = null;
                        }
                        else
                        {
                            // With the dialog open, the mode is only flagged as expired.
                            // UserChoseNotToAddAvailability then ends it.
                            m_availabilityData.HasTimeOutExpired = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Replacing the cache with a None-type instance leaves reschedule mode. The redraw then
        /// reflects that.
        /// </summary>
        private void StopRescheduling()
        {
            try
            {
                m_reschedulModeMenu.SetVisible(false);
                DataContainer.RescheduleData = new RescheduleCache(RescheduleType.None);
                LayoutDone();
                Toast.MakeText(this, "Rescheduling mode stopped", ToastLength.Short).Show();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6737, "A problem occurred in StopRescheduling", ex, AlertType.Task);
            }
        }

        /// <summary>
        /// Finishes this screen after opening the escalation list. AddEventsForDay relies on that
        /// when it stops drawing.
        /// </summary>
        private void ShowEscalationList()
        {
            Intent escalation = new Intent();
            escalation.SetClass(this, typeof(JobsEscalation));
            StartActivity(escalation);
            Finish();
        }

        /// <summary>
        /// Jumps to the week holding the earliest scheduled period and redraws only if that week
        /// differs. An empty, non-null list makes Min throw.
        /// </summary>
        private void GoToEarliestJob()
        {
            if (JobList.JobDetailPeriods != null)
            {
                DateTime earliestDT = JobList.JobDetailPeriods.Select(p => p.ScheduledDT).Min();
                DateTime weekStart = GetStartOfWeek(earliestDT);

                if (weekStart == this.m_dtStartWeek)
                {
                    return;
                }
                else
                {
                    this.m_dtStartWeek = weekStart;
                    LayoutDone();
                }
            }
        }

        /// <summary>
        /// Jumps to the week of the first listed period for the current job, in list order. It does
        /// nothing when no period matches or the week is already shown.
        /// </summary>
        private void GoToCurrentJob()
        {
            int jobId = CurrentJobManager.GetCurrentJobID();

            List<JobDetailPeriod> temp = JobList.JobDetailPeriods;
            temp = temp.Where(p => p.JobID == jobId).ToList();

            if (temp.Count == 0)
            {
                return;
            }

            DateTime scheduledDT = temp[0].ScheduledDT;
            DateTime startOfWeek = GetStartOfWeek(scheduledDT);
            if (startOfWeek == this.m_dtStartWeek)
            {
                return;
            }
            else
            {
                this.m_dtStartWeek = startOfWeek;
                LayoutDone();
            }
        }

        private void TravelHome()
        {
            TravelHomeActivity.ShowTravelHomeActivity(this);
        }

        /// <summary>
        /// A swipe to the left moves forward one week, and a swipe to the right moves back one
        /// week.
        /// </summary>
        public void RespondLeft()
        {
            ChangeWeek(1);
        }

        public void RespondRight()
        {
            ChangeWeek(-1);
        }

        /// <summary>
        /// A long press opens the context menu registered on the container, but not while the
        /// activity is finishing.
        /// </summary>
        public void RespondToLongClick(View v, float x, float y)
        {
            try
            {
                if (!this.IsFinishing)
                {
                    m_dataLinearLayout.ShowContextMenu();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6414, "A problem occurred in RespondToLongClick in the DiaryWeekActivity", ex, AlertType.Task);
            }
        }

        /// <summary>
        /// Arrow taps change the week. Otherwise the tapped view's day tag decides the action: open
        /// the day view normally, or feed the reschedule or booking-time flow when one of those
        /// modes is active.
        /// </summary>
        public void RespondToClick(View v, float x, float y)
        {
            bool inRescheduleMode = DataContainer.RescheduleData.IsInRescheduleMode && DataContainer.RescheduleData.Type == RescheduleType.Reschedule;
            bool inAvailabilityMode = m_availabilityData != null;
            // Views without a day tag, such as the title, give null, and a null tap outside the
            // modes does nothing.
            DateTime? clickedDT = GetDayClickedOn(v);

            if (v.Id == Resource.Id.rightImage)
            {
                ChangeWeek(1);
                return;
            }
            else if (v.Id == Resource.Id.leftImage)
            {
                ChangeWeek(-1);
                return;
            }
            else if (!inRescheduleMode && !inAvailabilityMode)
            {
                if (clickedDT != null)
                {
                    Intent day = new Intent();

                    Bundle dateBundle = new Bundle();
                    dateBundle.PutString("date", ((DateTime)clickedDT).ToString());

                    day.PutExtras(dateBundle);
                    day.SetFlags(ActivityFlags.ClearTop);
                    day.SetClass(this, typeof(DiaryDayActivity));
                    StartActivity(day);
                    this.Finish();
                    return;
                }
            }
            else
            {
                if (inRescheduleMode && clickedDT != null)
                {
                    // The comparison uses dates only. A tap on today is allowed, but any earlier
                    // day is rejected.
                    if (((DateTime)clickedDT).Date < TConverting.GetCurrentDT().Date)
                    {
                        Toast.MakeText(this, "You cannot reschedule to a time in the past.", ToastLength.Long).Show();
                        return;
                    }

                    // The earliest original period date is rejected as a target day. For example,
                    // periods originally starting Monday 11th cannot be moved to Monday 11th.
                    if (((DateTime)clickedDT).Date == DataContainer.RescheduleData.Periods.Select(d => d.OriginalScheduledDT).Min().Date)
                    {
                        Toast.MakeText(this, "You cannot reschedule to the same day as the start of the job.", ToastLength.Long).Show();
                        return;
                    }

                    this.m_clickedDT = clickedDT;

                    // The day is stored, then processed by ProcessRescheduleClick through a Pause
                    // object built with 500 and this activity.
                    Pause pause = new Pause(500, new Pause.CallBack(ProcessRescheduleClick), this);
                    pause.PauseOnAnotherThread();
                }
                else if (inAvailabilityMode)
                {
                    // Booking-time taps are stored the same way and handled by
                    // ProcessAvailabilityClick.
                    m_clickedDT = clickedDT;

                    Pause pause = new Pause(500, new Pause.CallBack(ProcessAvailabilityClick), this);
                    pause.PauseOnAnotherThread();
                }
            }
        }

        /// <summary>
        /// Handles the two taps of booking-time mode. The first picks a free start day; the second
        /// picks the end, checks the whole range for clashes and asks for confirmation.
        /// </summary>
        private void ProcessAvailabilityClick()
        {
            try
            {
                if (m_clickedDT != null)
                {
                    DateTime clickedDT = ((DateTime)m_clickedDT).Date;

                    if (m_availabilityData.FirstClickDT == null)
                    {
                        DateTime startOfDay;
                        DateTime endOfDay;
                        LoadStartAndEndOfDay(out startOfDay, out endOfDay, clickedDT);

                        DiaryEventList events = DiaryEventList.LoadDataForGivenDay(((DateTime)m_clickedDT).Date, startOfDay, endOfDay);

                        // A day with any Availability or Job event cannot be the start. Other
                        // event types do not block it.
                        if (events.Where(d => d.EventType == DiaryEventType.Availability ||
                                              d.EventType == DiaryEventType.Job).Count() > 0)
                        {
                            Toast.MakeText(this, "This day has other events on it - please choose another start day", ToastLength.Short).Show();
                        }
                        else
                        {
                            m_availabilityData.FirstClickDT = clickedDT;

                            Toast.MakeText(this, "Please select the end of the " + m_availabilityData.AvailabilityType, ToastLength.Short).Show();
                            // The redraw shows the single-day placeholder from
                            // AddTemporaryAvailabilityData.
                            LayoutDone();
                        }
                    }
                    else
                    {
                        m_availabilityData.SecondClickDT = clickedDT;

                        DateTime start = m_availabilityData.GetStartDT();
                        DateTime end = m_availabilityData.GetEndDT();
                        
                        DateTime startOfDay;
                        DateTime endOfDay;
                        bool hasError = false;

                        // Every day in the range is checked. The first clash clears the second
                        // tap, so the next tap is again taken as the end.
                        for (; start <= end; start = start.AddDays(1))
                        {
                            LoadStartAndEndOfDay(out startOfDay, out endOfDay, start);
                            DiaryEventList events = DiaryEventList.LoadDataForGivenDay(start, startOfDay, endOfDay);

                            if (events.Where(d => d.EventType == DiaryEventType.Availability ||
                                                  d.EventType == DiaryEventType.Job).Count() > 0)
                            {
                                Toast.MakeText(this, "The period you have chosen clashes or overlaps with another event. Please choose another period.", ToastLength.Long).Show();

                                m_availabilityData.SecondClickDT = null;
                                hasError = true;
                                break;
                            }
                        }

                        if (!hasError)
                        {
                            // After the loop, start is one day past the end. Only the time of day
                            // from this lookup is used.
                            LoadStartAndEndOfDay(out startOfDay, out endOfDay, start);
                            
                            start = m_availabilityData.GetStartDT();
                            start = start.Date.Add(startOfDay.TimeOfDay);

                            end = m_availabilityData.GetEndDT();
                            end = end.Date.Add(endOfDay.TimeOfDay);

                            // The taps become full timestamps. For example, Monday 11th to
                            // Wednesday 13th becomes 11th 08:00 to 13th 17:00 with default hours.
                            m_availabilityData.FirstClickDT = start;
                            m_availabilityData.SecondClickDT = end;
                            // While this flag is set, the timeout thread only marks the data as
                            // expired instead of clearing it.
                            m_availabilityData.IsConfirmationDialogOpen = true;

                            AndroidDialogBox.ShowDialogBox(this, 
                                                            "Add Availability?", 
                                                            m_availabilityData.GetConfirmationMessage(false), 
                                                            "Yes", "No", 
                                                            UserChoseToAddAvailability, 
                                                            UserChoseNotToAddAvailability);
                            LayoutDone();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6740, "A problem occurred in ProcessAvailabilityClick", ex, AlertType.Task);
            }
        }

        /// <summary>
        /// Saving runs on a background thread. The result comes back through AddAvailabilityResult.
        /// </summary>
        private void UserChoseToAddAvailability(object sender, DialogClickEventArgs e)
        {
            var addAvailabilityThread = new Thread(AddAvailabilityThreaded);
            addAvailabilityThread.Start();
        }

        private void AddAvailabilityThreaded()
        {
            Diary.Management.AddAvailability add = new Diary.Management.AddAvailability(m_availabilityData, this);
            add.Add();
        }

        /// <summary>
        /// Called from the saving thread, so all UI work is marshalled onto the UI thread. Success
        /// ends booking-time mode; failure keeps the selection and redraws. Either way the locked
        /// orientation is restored.
        /// </summary>
        public void AddAvailabilityResult(bool wasSuccessful, string feedback)
        {
            RunOnUiThread(() =>
            {
                try
                {
                    if (feedback != null && feedback != "")
                    {
                        Toast.MakeText(this, feedback, ToastLength.Long).Show();
                    }

                    if (wasSuccessful)
                    {
                        m_availabilityData = null;
                        m_clearAddAvailabilityMenu.SetVisible(false);
                    }
                    else
                    {
                        LayoutDone();
                    }

                    RequestedOrientation = m_originalOrientation;
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(6742, "A problem occurred in DiaryDayActivity.AddAvailabilityResult", ex, AlertType.Task);
                }
            });
        }

        /// <summary>
        /// If the timeout passed while the dialog was open, booking-time mode ends now. Otherwise
        /// the start tap is kept and the user is asked for a new end.
        /// </summary>
        private void UserChoseNotToAddAvailability(object sender, DialogClickEventArgs e)
        {
            try
            {
                if (m_availabilityData != null)
                {
                    if (m_availabilityData.HasTimeOutExpired)
                    {
                        if (m_clearAddAvailabilityMenu != null)
                        {
                            m_clearAddAvailabilityMenu.SetVisible(false);
                        }

                        m_availabilityData = null;
                    }
                    else
                    {
                        m_availabilityData.IsConfirmationDialogOpen = false;
                        Toast.MakeText(this, "Please choose another end time.", ToastLength.Long).Show();
                        m_availabilityData.SecondClickDT = null;
                    }
                }

                LayoutDone();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6757, "A problem occurred in DiaryWeekActivity.UserChoseNotToAddAvailability", ex, AlertType.Task);
            }
        }

        /// <summary>
        /// Works out where the periods would move for the stored tap and checks each new time
        /// against the valid times. It then either reports a clash or asks for confirmation.
        /// </summary>
        private void ProcessRescheduleClick()
        {
            try
            {
                if (m_clickedDT != null)
                {
                    List<ReschedulePeriod> periods = DataContainer.RescheduleData.Periods;
                    List<ReschedulePeriod> newPeriods = CalculateNewPeriods(periods);

                    bool hasError = false;

                    foreach (ReschedulePeriod rp in newPeriods)
                    {
                        // A period fits only if its exact new time of day is among the valid start
                        // times for that day, job and duration.
                        List<TimeSpan> validTimes = DataContainer.GetValidTimesForADay(
                            rp.OriginalScheduledDT, DataContainer.RescheduleData.JobID, rp.Duration, DataContainer.RescheduleData.Periods);

                        if (!validTimes.Contains(rp.OriginalScheduledDT.TimeOfDay))
                        {
                            hasError = true;
                            break;
                        }
                    }

                    if (hasError)
                    {
                        // This can run off the UI thread, so the toast is posted to it.
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, "One or more period(s) clash with other diary events, please choose another start date.", ToastLength.Long).Show();
                        });
                    }
                    else
                    {
                        m_newPeriods = newPeriods;

                        // For example, the message lists one line per period, such as "09:00 on
                        // 21/01/2025" (the time text comes from GetTimespanString).
                        StringBuilder message = new StringBuilder();
                        message.Append("Are you sure you want to move these periods to ");
                        message.Append(Environment.NewLine);

                        for (int index = 0; index < newPeriods.Count; index++)
                        {
                            message.Append(ReschedulePeriodListAdapter.GetTimespanString(newPeriods[index].OriginalScheduledDT.TimeOfDay));
                            message.Append(" on ");
                            message.Append(newPeriods[index].OriginalScheduledDT.ToString("dd/MM/yyyy"));

                            if (index != newPeriods.Count -1)
                            {
                                message.Append(Environment.NewLine);
                            }
                        }

                        // Orientation is locked during the dialog. Both the No handler and
                        // ReschedulerResults restore it.
                        m_originalOrientation = RequestedOrientation;
                        RequestedOrientation = ViewSupport.GetOrientation(this);

                        DataContainer.RescheduleData.IsDialogDisplayed = true;
                        AndroidDialogBox.ShowDialogBox(this,"Reschedule Periods?", message.ToString(),
                                                       "Yes", "No",
                                                        UserChoseToReschedulePeriods, UserChoseNotToReschedulePeriods);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6736, "A problem occurred in ProcessRescheduleClick", ex, AlertType.Task);
            }
        }

        /// <summary>
        /// Moves the periods so the first lands on the tapped day. Without weekends shown, the gaps
        /// are counted in working days and any period landing on a weekend is pushed to Monday,
        /// shifting later periods by the same amount. For example, Thu 14th and Mon 18th tapped to
        /// Thu 21st gives Thu 21st and Mon 25th.
        /// </summary>
        private List<ReschedulePeriod> CalculateNewPeriods(List<ReschedulePeriod> periods)
        {
            DateTime clickedDay = m_clickedDT.Value.Date;

            if (m_displayWeekEnd)
            {
                return CalculateNewPeriodsWeekends(periods);
            }

            List<int> offsetFirstDayWeek = GetOffset(periods);

            List<ReschedulePeriod> newPeriods = new List<ReschedulePeriod>();
            int extraDays = 0;

            for (int index = 0; index < periods.Count; index++)
            {
                // Offsets come from GetOffset relative to periods[0]. extraDays carries earlier
                // weekend pushes forward to later periods.
                DateTime offset = clickedDay.AddDays(offsetFirstDayWeek[index] + extraDays);

                if (offset.DayOfWeek == DayOfWeek.Saturday)
                {
                    extraDays += 2;
                    offset = offset.AddDays(2);
                }
                else if (offset.DayOfWeek == DayOfWeek.Sunday)
                {
                    extraDays += 1;
                    offset = offset.AddDays(1);
                }

                newPeriods.Add(new ReschedulePeriod()
                {
                    Duration = periods[index].Duration,
                    OriginalScheduledDT = offset.Add(periods[index].OriginalScheduledDT.TimeOfDay)
                });
            }

            return newPeriods;
        }

        /// <summary>
        /// Shifts every period by the same number of calendar days, so the earliest one lands on
        /// the tapped day. For example, Mon 11th 09:00 and Wed 13th 14:00 tapped to Thu 21st gives
        /// Thu 21st 09:00 and Sat 23rd 14:00.
        /// </summary>
        private List<ReschedulePeriod> CalculateNewPeriodsWeekends(List<ReschedulePeriod> periods)
        {
            // Periods are sorted here, so the returned list follows time order.
            periods = periods.OrderBy(p => p.OriginalScheduledDT).ToList();
            DateTime dayZero = periods.Select(p => p.OriginalScheduledDT).Min().Date;
            int difference = (m_clickedDT.Value - dayZero).Days;

            List<ReschedulePeriod> newPeriods = new List<ReschedulePeriod>();

            DateTime dt;

            foreach (ReschedulePeriod rp in periods)
            {
                dt = rp.OriginalScheduledDT.AddDays(difference);
                newPeriods.Add(new ReschedulePeriod()
                {
                    Duration = rp.Duration,
                    OriginalScheduledDT = dt
                });
            }

            return newPeriods;
        }

        /// <summary>
        /// Gives each period's day distance from periods[0]: calendar days when weekends are shown,
        /// working days otherwise. For example, Thu 14th to Mon 18th counts Friday and then Monday,
        /// which gives 2.
        /// </summary>
        private List<int> GetOffset(List<ReschedulePeriod> periods)
        {
            List<int> offsets = new List<int>();
            offsets.Add(0);

            for (int index = 1; index < periods.Count; index++)
            {
                if (m_displayWeekEnd)
                {
                    offsets.Add((periods[index].OriginalScheduledDT.Date - periods[0].OriginalScheduledDT.Date).Days);
                }
                else
                {
                    DateTime dt = periods[0].OriginalScheduledDT.Date;
                    int newOffset = 0;

                    while (dt.Date < periods[index].OriginalScheduledDT.Date)
                    {
                        newOffset++;
                        dt = dt.AddDays(1);

                        // A step landing on Saturday jumps to Monday, and the Sunday check covers
                        // a start date that is itself on a weekend.
                        if (dt.DayOfWeek == DayOfWeek.Saturday)
                        {
                            dt = dt.AddDays(2);
                        }

                        if (dt.DayOfWeek == DayOfWeek.Sunday)
                        {
                            dt = dt.AddDays(1);
                        }
                    }

                    offsets.Add(newOffset);
                }
            }

            return offsets;
        }

        /// <summary>
        /// Restores orientation and clears the dialog flag. If the timeout passed meanwhile,
        /// reschedule mode ends and the screen redraws.
        /// </summary>
        private void UserChoseNotToReschedulePeriods(object sender, DialogClickEventArgs e)
        {
            try
            {
                RequestedOrientation = m_originalOrientation;

                if (DataContainer.RescheduleData != null)
                {
                    DataContainer.RescheduleData.IsDialogDisplayed = false;

                    if (DataContainer.RescheduleData.HasTimeOutExpired)
                    {
                        if (m_reschedulModeMenu != null)
                        {
                            m_reschedulModeMenu.SetVisible(false);
                        }

                        DataContainer.RescheduleData = null;
                        LayoutDone();
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6759, "A problem occurred in DiaryWeekActivity.UserChoseNotToReschedulePeriods", ex, AlertType.Task);
            }
        }

        /// <summary>
        /// Rescheduling runs on a background thread. The result comes back through
        /// ReschedulerResults.
        /// </summary>
        private void UserChoseToReschedulePeriods(object sender, DialogClickEventArgs e)
        {
            var rescheduleThread = new Thread(RescheduleThreaded);
            rescheduleThread.Start();
        }

        private void RescheduleThreaded()
        {
            // Pairs by index: m_newPeriods[i] is taken as the new time for
            // RescheduleData.Periods[i].
            int jobID = DataContainer.RescheduleData.JobID;

            List<ReschedulerData> reschedulePeriods = new List<ReschedulerData>();


            for (int index = 0; index < m_newPeriods.Count; index++)
            {
                reschedulePeriods.Add(new ReschedulerData()
                {
                    Duration = m_newPeriods[index].Duration,
                    NewDT = m_newPeriods[index].OriginalScheduledDT,
                    OriginalDT = DataContainer.RescheduleData.Periods[index].OriginalScheduledDT
                });
            }

            Rescheduler r = new Rescheduler(jobID, reschedulePeriods, this);
            r.Reschedule();
        }

        /// <summary>
        /// Called from the rescheduling thread, so it posts to the UI thread. It shows any
        /// feedback, hides Stop Rescheduling on success and restores the locked orientation.
        /// </summary>
        public void ReschedulerResults(string feedback, bool wasSuccessful)
        {
            RunOnUiThread(() =>
            {
                try
                {
                    if (feedback != null && feedback != "")
                    {
                        Toast.MakeText(this, feedback, ToastLength.Long).Show();
                    }

                    if (wasSuccessful)
                    {
                        m_reschedulModeMenu.SetVisible(false);
                    }

                    RequestedOrientation = m_originalOrientation;
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(6739, "A problem occurred in DiaryWeekActivity.ReschedulerResults", ex, AlertType.Task);
                }
            });
        }

        /// <summary>
        /// Reads the day-date string tag that AddDayView and AddEventsSetLayout store. Views
        /// without it return null.
        /// </summary>
        private DateTime? GetDayClickedOn(View v)
        {
            DateTime? dt = null;
            Java.Lang.Object tag = v.GetTag(Resource.String.DIARY_INDEX);

            if (tag != null)
            {
                dt = tag.ToString().ToDateTime();
            }

            return dt;
        }

        /// <summary>
        /// Moving back goes to the Saturday before the current Monday, and moving forward goes to
        /// the following Tuesday. GetStartOfWeek then snaps to that week's Monday. For example,
        /// Monday 11th becomes Monday 4th or Monday 18th.
        /// </summary>
        void ChangeWeek(int direction)
        {
            m_dataLinearLayout.RemoveAllViews();

            DateTime newDT;
            if (direction < 0)
            {
                newDT = m_dtStartWeek.AddDays(-2);
            }
            else
            {
                newDT = m_dtStartWeek.AddDays(8);
            }

            m_dtStartWeek = GetStartOfWeek(newDT);

            LayoutDone();
        }

        /// <summary>
        /// Reads the week saved by StoreCurrentWeek. Without a saved week, it uses today's date,
        /// which OnCreate then moves back to its Monday.
        /// </summary>
        private DateTime GetPreviousWeek()
        {
            string dateString = PreferenceManager.GetDefaultSharedPreferences(this).GetString("ViewedWeek", null);

            if (dateString != null && dateString != "")
            {
                return dateString.ToDateTime();
            }
            else
            {
                return TConverting.GetCurrentDT().Date;
            }
        }

        /// <summary>
        /// Saves the displayed Monday in default shared preferences under "ViewedWeek", for
        /// GetPreviousWeek after rotation.
        /// </summary>
        private void StoreCurrentWeek()
        {
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
            editor.PutString("ViewedWeek", m_dtStartWeek.ToString());
            editor.Commit();
        }
    }
}
