/*
 * Shows one day of a diary as a vertically scrolling timeline, with an hour column on the left and
 * positioned event views on the right, both scaled by a pixels-per-hour zoom value kept in shared
 * preferences. LoadDataForDay is the central refresh path: it sets the day's bounds, widens them
 * to fit the loaded events, and rebuilds the hour rows and event views. It runs again on day
 * navigation, zoom, menu actions and the external refresh events subscribed in OnCreate. Touches
 * go through a gesture detector to RespondToClick, RespondToLongClick, RespondLeft and
 * RespondRight, which turn a tap's y position into a time with GetTimeOfClick. Two modes share
 * that path: rescheduling a job, with state in DataContainer.RescheduleData, and booking
 * availability, with state in the static m_availabilityData. Each mode is confirmed by a dialog,
 * finished on a worker thread that reports back through the caller interfaces, and locks screen
 * orientation until it is restored from m_originalOrientation.
 */
using System;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Util;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Content;
using System.Data;
using Aldator.Common;
using System.Xml.Linq;
using Aldator.Connect.Common;
using Aldator.ConnectMobile4.Daily_Records.Events;
using Aldator.Connect.JobLibrary.JobData;
using Android.Preferences;
using Aldator.ConnectMobile4.Diary.Management;
using Aldator.ConnectMobile4.JobActivities;
using Aldator.ConnectMobile4.Activities;
using System.Collections.Generic;
using Aldator.ConnectMobile4.Support;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Android.Support.V4.Content;
using Aldator.Common.DataStorage;
using Aldator.ConnectMobile4.StartUpCloseRoutines;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using Aldator.Connect.Common.ServerCommunication;
using System.Threading;
using Android.Content.PM;
using System.Linq;
using Availability = Aldator.Connect.JobLibrary.Availability;
using Activity = Android.App.Activity;

namespace Aldator.ConnectMobile4.Diary
{
    /// <summary>
    /// SingleTop means that an intent aimed at an instance already at the top of the task goes to
    /// that instance instead of creating a second diary day screen.
    /// </summary>
    [Activity(Label = "Diary", LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
	public class DiaryDayActivity : BaseActivity, IGestureRespondable, Aldator.ConnectMobile4.Diary.Management.IAddAvailabilityCaller, Aldator.ConnectMobile4.Diary.Management.IReschedulerCaller
	{
        /// <summary>
        /// Group and item ID pairs for context menu entries added in OnCreateContextMenu;
        /// OnMenuItemSelected recognises those entries only when both the group and the item ID
        /// match.
        /// </summary>
        private const int TravelHomeMenuGID = 10;
        private const int TravelHomeMenuID = 11;
        private const int OpenJobLSMenuGID = 12;
        private const int OpenJobLSMenuID = 13;
        /// <summary>
        /// Submenu entries for availability types share this group, and each entry's item ID is its
        /// index in the sorted type-name list. OnMenuItemSelected matches on the group alone and
        /// then reads the entry's title as the type name.
        /// </summary>
        private const int AvailabilitySubMenuGroupID = 49;
        private const int AddNewScheduledJobGID = 50;
        private const int AddNewScheduledJobID = 51;

        /// <summary>
        /// Number of hour rows added by the last AddTimes call; it is reset to zero at the start of
        /// every rebuild.
        /// </summary>
        private int m_totalNoTimes;
        private RelativeLayout m_eventsLayout;
        private LinearLayout m_timesLayout;
        private int m_deviceWidth;
        private int m_deviceHeight;
        /// <summary>
        /// The 250 default is always replaced in OnCreate, either by the saved zoom preference or
        /// by a quarter of the screen height.
        /// </summary>
        private int m_noPixelsPerHour = 250;
        /// <summary>
        /// Pixel width of the events column, set by SetDimensions and passed to DiaryDataManager so
        /// it can work out each event's Left and Right edges.
        /// </summary>
        private int m_eventsViewWidth;
        /// <summary>
        /// Increasing view ID given to each event view so RelativeLayout rules (Below, RightOf) can
        /// name a neighbour. It is not reset between reloads, so IDs keep growing for the life of
        /// the activity.
        /// </summary>
        private int m_idCounter;
        /// <summary>
        /// Bounds of the displayed time range. Every conversion between pixels and time
        /// (GetTimeOfClick, scroll targets, event heights) is measured from m_startOfDay, so it
        /// must be current before those run.
        /// </summary>
        private DateTime m_startOfDay, m_endOfDay;
        private IMenuItem m_gotoCurrentJobMenuItem;
        private IMenuItem m_gotoEarliestJobMenuItem;
        /// <summary>
        /// -1 when the last long press was not on a job view; otherwise the job ID read from the
        /// view's tag.
        /// </summary>
        private int m_longClickJobID = -1;
        private VerticalScrollView m_vScrollView;
        /// <summary>
        /// Pixel change per zoom step, set in OnCreate to 5% of the screen height.
        /// </summary>
        private int m_zoomStep;
        private int m_timesLayoutWidth;
        private DateTime m_displayedDate;
        private DateTime DisplayedDate
        {
            get
            {
                return m_displayedDate;
            }
            set
            {
                m_displayedDate = value;
            }
        }
        private IMenuItem m_recorderMenuItem;
        private GestureDetector m_gestureDetector;
        private View.IOnTouchListener m_gestureListener;
        private MyGestureDetector m_myGestureDetector;
        /// <summary>
        /// Set only when OnCreate had an empty "date" extra, so that OnResume scrolls to the
        /// current time for a diary opened on today.
        /// </summary>
        private bool m_scrollToTime;
        /// <summary>
        /// Makes ScrollToCurrentTime run its scroll only once per activity instance, even though
        /// OnResume calls it on every resume.
        /// </summary>
        private bool m_hasCurrentTimeBeenScrolledTo = false;
        /// <summary>
        /// True from OnCreate or OnResume until OnPause; refresh events that arrive while it is
        /// false are ignored, so nothing is rebuilt off screen.
        /// </summary>
        private bool m_isActive = false;
        private IMenuItem m_displayWeekendsItem;
        private IMenuItem m_reschedulModeMenu;
        private IMenuItem m_clearAddAvailabilityMenu;
        /// <summary>
        /// Set at the end of OnCreateOptionsMenu; the menu-item visibility toggles are skipped
        /// until then because the item fields are still null.
        /// </summary>
        private bool m_optionsMenuCreated;
        /// <summary>
        /// Static, so the state is shared with the static ClearAddAvailability timer thread and
        /// survives a new activity instance. Null means booking mode is off; FirstClickDT and
        /// SecondClickDT record the two taps of a booking.
        /// </summary>
        private static AddAvailabilityData m_availabilityData;
        /// <summary>
        /// Scroll target in pixels computed by GoToGivenJob and read by ScrollToPoint after a short
        /// pause.
        /// </summary>
        private int m_noPixels = 0;
        /// <summary>
        /// Start time of the long-pressed job period, passed to OpenJob from the context menu; it
        /// is the default DateTime when no job was pressed.
        /// </summary>
        private DateTime m_longClickDT;
        /// <summary>
        /// Availability picked for deletion in AvailabilityItemLongClicked and read later by the
        /// DeleteAvailabilityThreaded worker thread.
        /// </summary>
        private Availability m_availabilityToDelete;
        /// <summary>
        /// -1 unless the last long press hit an availability view; a non -1 value stops
        /// OnCreateContextMenu from offering a new scheduled job there.
        /// </summary>
        private int m_longClickAvailabilityID = -1;
        /// <summary>
        /// Time worked out from the last tap or long press. It is null until the first press and is
        /// replaced by its rounded value once a reschedule time is accepted.
        /// </summary>
        private DateTime? m_clickedDT;
        /// <summary>
        /// Orientation saved before it is pinned for a dialog or a server request, and put back
        /// when the result is handled.
        /// </summary>
        private ScreenOrientation m_originalOrientation;

        /// <summary>
        /// Picks the date to show, sizes the zoom from the screen, swaps in the custom scroll view,
        /// wires up gestures and subscribes to refresh events. The day itself is first drawn by
        /// OnResume through LoadDataForDay, not here.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                // The "date" extra is a date string from the caller; an empty string means open on
                // today.
                var dateExtra = Intent.GetStringExtra("date");

                // After a rotation the day saved by StoreCurrentDay in OnPause is shown again
                // instead of the intent's date, so the user stays on the day they navigated to.
                if (WasRotated)
                {
                    DisplayedDate = GetPreviousDay();
                }
                else
                {
                    if(dateExtra == "")
                    {
                        // Only this path asks OnResume to scroll to the current time.
                        m_scrollToTime = true;
                        DisplayedDate = TConverting.GetCurrentDT().Date;
                    }
                    else
                    {
                        DisplayedDate = TConverting.ToDateTime(dateExtra);
                    }
                }
                
                var display = WindowManager.DefaultDisplay;

                var size = new Android.Graphics.Point();
                
                display.GetSize(size);
                
                m_deviceWidth = size.X;
                m_deviceHeight = size.Y;

                // For example, a 1920 pixel high screen gives a zoom step of 96 pixels.
                m_zoomStep = (int)(m_deviceHeight * 0.05);

                // -1 means no zoom has been saved yet. The default is a quarter of the screen
                // height, for example 480 pixels per hour on a 1920 pixel screen, so about four
                // hours fill the display.
                var pixelsPerHour = PreferenceManager.GetDefaultSharedPreferences(this).GetInt("PIXELSPERHOUR", -1);
                if (pixelsPerHour == -1)
                {
                    m_noPixelsPerHour = (int)(m_deviceHeight * 0.25);
                }
                else
                {
                    m_noPixelsPerHour = pixelsPerHour;
                }

                SetContentView(Resource.Layout.DiaryDayLayout);

                // The ScrollView from the layout file is replaced by a VerticalScrollView.
                // mainLayout must be removed from its old parent before AddView, and the old
                // ScrollView must be removed from spLayout before the new one takes its place,
                // because Android refuses to add a view that still has a parent.
                var scrollView = FindViewById<ScrollView>(Resource.Id.scrollView);

                m_vScrollView = new VerticalScrollView(this);

                var mainLayout = FindViewById<LinearLayout>(Resource.Id.mainLayout);

                scrollView.RemoveView(mainLayout);

                m_vScrollView.AddView(mainLayout);

                var viewGroup = FindViewById<LinearLayout>(Resource.Id.spLayout);

                viewGroup.RemoveView(scrollView);

                viewGroup.AddView(m_vScrollView);

                // MyGestureDetector calls back into this activity as IGestureRespondable, and
                // MyGestureListener feeds touches to the GestureDetector. This chain must exist
                // before LoadControls, which attaches m_gestureListener to the views.
                m_myGestureDetector = new MyGestureDetector(this, this);
                m_gestureDetector = new GestureDetector(m_myGestureDetector);
                m_gestureListener = new MyGestureListener(m_gestureDetector, m_myGestureDetector);

                LoadControls();

                // All three sources trigger the same handler. They are subscribed through type
                // names, so OnDestroy removes the handler; otherwise the publisher keeps a
                // reference to the finished activity.
                JobListEventHandlers.RefreshJobList += JobListEventHandlers_RefreshDiary;

                AvailabilityManager.RefreshAvailabilityDisplay += JobListEventHandlers_RefreshDiary;
                DiaryNotesManager.RefreshDiaryNotesDisplay += JobListEventHandlers_RefreshDiary;
                
                // For demo users a background thread jumps to the job scheduled nearest to now
                // once the screen has settled.
                UserInfo u = TSetupBase.User;
                if (u != null)
                {
                    if (u.IsDemo)
                    {
                        var t = new Thread(ScrollToClosestJobToCurrentTime);
                        t.Start();
                    }
                }

                // Registered so that RespondToLongClick can open the context menu with
                // m_vScrollView.ShowContextMenu; the menu is built in OnCreateContextMenu.
                RegisterForContextMenu(m_vScrollView);

                m_isActive = true;
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Clears this activity's private preferences (GetPreferences) when the user backs out.
        /// These are separate from the default shared preferences that hold the zoom, the weekend
        /// setting and ViewedDay.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();

            var editor = GetPreferences(FileCreationMode.Private).Edit();
            editor.Clear();
            editor.Commit();
        }

        /// <summary>
        /// Unsubscribes the handlers added in OnCreate before the base teardown.
        /// </summary>
        protected override void OnDestroy()
        {
            JobListEventHandlers.RefreshJobList -= JobListEventHandlers_RefreshDiary;

            AvailabilityManager.RefreshAvailabilityDisplay -= JobListEventHandlers_RefreshDiary;
            DiaryNotesManager.RefreshDiaryNotesDisplay -= JobListEventHandlers_RefreshDiary;

            base.OnDestroy();
        }

        /// <summary>
        /// Rebuilds the whole day view. The order matters: the bounds are fixed, then widened to
        /// cover the events, then the widths and hour rows are built from them, and only then are
        /// the events laid out against m_startOfDay and m_eventsViewWidth.
        /// </summary>
        private void LoadDataForDay()
		{
            SetTheDate();
            // Loads the configured start and end for this date into the bounds; the events below
            // may widen them.
            DiaryWeekActivity.LoadStartAndEndOfDay(out m_startOfDay, out m_endOfDay, DisplayedDate);
            var events = DiaryEventList.LoadDataForGivenDay(DisplayedDate.Date, m_startOfDay, m_endOfDay);

            // The in-progress booking block is added before sorting so it is placed among the real
            // events in time order.
            AddTemporaryAvailabilityItem(events);


            // Sorted by start time and stripped of zero-length items before layout, because a
            // zero-length event would produce a zero-height view.
            events = new DiaryEventList(events.OrderBy(v => v.Start));
            events.RemoveDataWithDurationOf0();

            // Widens the range to fit the events. For example, with a day of 08:00 to 18:00 and a
            // job from 07:30 to 09:00, m_startOfDay becomes 07:30 and the hour column starts at
            // hour 7.
            if(events.Count > 0)
            {
                DateTime minStart, maxEnd;
                events.GetEarliestStartLatestEnd(out minStart, out maxEnd);

                if(minStart < m_startOfDay)
                {
                    m_startOfDay = minStart;
                }

                if(maxEnd > m_endOfDay)
                {
                    m_endOfDay = maxEnd;
                }
            }

            // Must run before AddTimes and DiaryDataManager, which use m_timesLayoutWidth and
            // m_eventsViewWidth.
            SetDimensions();
            
            AddTimes();

            m_eventsLayout.RemoveAllViews();

            if(events.Count > 0)
            {
                // DiaryDataManager turns the sorted events into positioned ones, filling in Left,
                // Right, TopEvent and LeftEvent, which AddEventsSetLayout reads.
                var ddm = new DiaryDataManager(m_startOfDay, m_eventsViewWidth);
                var fixedEvents = ddm.CreateData(events, false);

                // Feedback is shown even after a successful run. On failure the screen hands over
                // to the escalation list, which finishes this activity, so nothing more is drawn.
                if(!ddm.Status.WasSuccessful || ddm.Status.Feedback != null)
                {
                    Toast.MakeText(this, ddm.Status.Feedback, ToastLength.Long).Show();
                    if (!ddm.Status.WasSuccessful)
                    {
                        ShowEscalationList();
                        return;
                    }
                }

                AddEvents(fixedEvents);
            }

            TurnOnOffCurrentJobMenuItem();

            // Posted so that CheckTextIsVisible runs after the layout pass, when the event views
            // have real heights.
            m_eventsLayout.Post(CheckTextIsVisible);
		}

        /// <summary>
        /// Adds a block showing the booking in progress to the day's events. After only the first
        /// tap it is a two-minute marker at that time; after both taps it spans GetStartDT to
        /// GetEndDT. It is coloured by the booking's availability type.
        /// </summary>
        private void AddTemporaryAvailabilityItem(DiaryEventList initialData)
        {
            if (m_availabilityData != null)
            {
                if (m_availabilityData.FirstClickDT.HasValue)
                {
                    DateTime start, end;

                    if (m_availabilityData.SecondClickDT.HasValue)
                    {
                        start = m_availabilityData.GetStartDT();
                        end = m_availabilityData.GetEndDT();
                    }
                    else
                    {
                        start = m_availabilityData.FirstClickDT.Value;
                        end = m_availabilityData.FirstClickDT.Value.AddMinutes(2);
                    }

                    // Single throws unless exactly one availability type has this name. The name
                    // comes from the submenu built from the same AvailabilityType list.
                    int availType = AvailabilityManager.AvailabilityType.Single(a => a.TypeName == m_availabilityData.AvailabilityType).TypeID;

                    DiaryEvent newEvent = new DiaryEvent(DiaryEventType.Availability)
                    {
                        Start = start,
                        End = end,
                        BackColour = AvailabilityManager.GetAvailabilityColour(availType),
                        ForeColour = JobColourManager.JobForegroundColour
                    };

                    // The block is added only when the booking starts on the displayed date, so it
                    // disappears when the user moves to another day.
                    if (start.Date == DisplayedDate.Date)
                    {
                        initialData.Add(newEvent);
                    }
                }
            }
        }

        /// <summary>
        /// The title is the three-letter weekday, the day number and the month text from
        /// DailyRecordEventsListView.GetShortenedMonth; for example, Tuesday the 5th gives "Tue 5 "
        /// followed by that month text.
        /// </summary>
        private void SetTheDate()
        {
            var tv = FindViewById<TextView>(Resource.Id.title);
            tv.SetText(GetShortenedDay(DisplayedDate.DayOfWeek.ToString()) + " " + DisplayedDate.Day.ToString() + " " + DailyRecordEventsListView.GetShortenedMonth(DisplayedDate.Month), TextView.BufferType.Normal);
        }

        /// <summary>
        /// Takes the first three characters of the English DayOfWeek name; every such name has at
        /// least six characters, so Substring cannot run past the end.
        /// </summary>
        private string GetShortenedDay(string day)
        {
            return day.Substring(0, 3);
        }

        /// <summary>
        /// The arrows, the title and the events column all share one gesture listener, so taps,
        /// long presses and swipes on any of them reach the Respond methods.
        /// </summary>
        private void LoadControls()
        {
			FindViewById<ImageView>(Resource.Id.prevDay).SetOnTouchListener(m_gestureListener);
			FindViewById<TextView>(Resource.Id.title).SetOnTouchListener(m_gestureListener);
			FindViewById<ImageView>(Resource.Id.nextDay).SetOnTouchListener(m_gestureListener);

			m_eventsLayout = FindViewById<RelativeLayout>(Resource.Id.eventsLayout);
			// Marked clickable so the events column itself takes presses on areas with no event
			// view; those presses are how new bookings and reschedule times are chosen.
			m_eventsLayout.Clickable = true;
            m_eventsLayout.SetOnTouchListener(m_gestureListener);

			m_timesLayout = FindViewById<LinearLayout>(Resource.Id.timesLayout);
        }

        /// <summary>
        /// Moves back one day. Unless weekends are always shown, an empty weekend day is skipped:
        /// an empty Sunday jumps two more days to Friday, and an empty Saturday jumps one more to
        /// Friday. The Saturday before an empty Sunday is skipped without being checked.
        /// </summary>
        public void ShowPreviousDay()
        {
            // The default DateTime guard stops AddDays(-1) from running on DateTime.MinValue,
            // which would throw ArgumentOutOfRangeException.
            if (DisplayedDate != default(DateTime))
            {
                DisplayedDate = DisplayedDate.AddDays(-1).Date;
                if (GetAlwaysDisplayWeekends() == false)
                {
                    if(DisplayedDate.DayOfWeek == DayOfWeek.Sunday || DisplayedDate.DayOfWeek == DayOfWeek.Saturday)
                    {
                        // The weekend check loads with the previous day's m_startOfDay and
                        // m_endOfDay, because the new day's bounds are not set until
                        // LoadDataForDay.
                        DiaryEventList events = DiaryEventList.LoadDataForGivenDay(DisplayedDate.Date, m_startOfDay, m_endOfDay);

                        events.RemoveDataWithDurationOf0();
                        if(events.Count == 0)
                        {
                            if(DisplayedDate.DayOfWeek == DayOfWeek.Sunday)
                            {
                                DisplayedDate = DisplayedDate.AddDays(-2).Date;
                            }
                            else if(DisplayedDate.DayOfWeek == DayOfWeek.Saturday)
                            {
                                DisplayedDate = DisplayedDate.AddDays(-1).Date;
                            }
                        }

                    }
                }

                LoadDataForDay();
            }
        }

        /// <summary>
        /// Moves forward one day with the mirrored weekend rule: an empty Saturday jumps two more
        /// days to Monday, and an empty Sunday jumps one more to Monday.
        /// </summary>
        public void ShowNextDay()
        {
            DisplayedDate = DisplayedDate.AddDays(1).Date;
			if (GetAlwaysDisplayWeekends() == false)
			{
				if (DisplayedDate.DayOfWeek == DayOfWeek.Sunday || DisplayedDate.DayOfWeek == DayOfWeek.Saturday)
				{
					DiaryEventList events = DiaryEventList.LoadDataForGivenDay(DisplayedDate.Date, m_startOfDay, m_endOfDay);

					events.RemoveDataWithDurationOf0();
					if (events.Count == 0)
					{
						if (DisplayedDate.DayOfWeek == DayOfWeek.Sunday)
						{
							DisplayedDate = DisplayedDate.AddDays(1).Date;
						}
						else if (DisplayedDate.DayOfWeek == DayOfWeek.Saturday)
						{
							DisplayedDate = DisplayedDate.AddDays(2).Date;
						}
					}

				}
			}

			LoadDataForDay();
		}

		/// <summary>
		/// Splits the screen width 20/80 between the hour column and the events column; for
		/// example, 1080 pixels gives 216 and 864.
		/// </summary>
		private void SetDimensions()
		{
			m_timesLayoutWidth = (int)(m_deviceWidth * 0.2);
			var layoutInfo = new LinearLayout.LayoutParams(m_timesLayoutWidth, ViewGroup.LayoutParams.MatchParent);
			m_timesLayout.LayoutParameters = layoutInfo;

			m_eventsViewWidth = (int)(m_deviceWidth * 0.8);
			layoutInfo = new LinearLayout.LayoutParams(m_eventsViewWidth, ViewGroup.LayoutParams.MatchParent);
			m_eventsLayout.LayoutParameters = layoutInfo;
		}

		/// <summary>
		/// Builds one row per hour, each m_noPixelsPerHour tall. The rows run from the start hour
		/// up to, but not including, endHour.
		/// </summary>
		private void AddTimes()
		{
            m_timesLayout.RemoveAllViews();

			m_totalNoTimes = 0;

            DrawView v;
            string time;
            int endHour;

            // A part hour at the end rounds up so the last event is covered: an end of 17:30 gives
            // endHour 18 and rows for hours 8 to 17.
            if(m_endOfDay.Minute > 0)
            {
                endHour = m_endOfDay.Hour + 1;
            }
            else
            {
                endHour = m_endOfDay.Hour;
            }

            // A range that ends on the next date counts hours past 23. For example, an end of
            // 01:15 the next day gives 2 + 24 = 26, so rows run to i = 25.
            if(m_endOfDay.Date > m_startOfDay.Date)
            {
                endHour = 24 + endHour;
            }

            System.DateTime currentDT = TConverting.GetDisplayTime();
            for (int i = m_startOfDay.Hour; i < endHour; i++)
            {
                int hourToUse = i;
                // Labels wrap past midnight, so i = 24 shows 00:00 and i = 25 shows 01:00, while
                // DrawView still receives the unwrapped i.
                if (hourToUse > 23)
                {
                    hourToUse -= 24;
                }

                time = hourToUse.ToString();

                m_totalNoTimes++;
                // Each row also gets the current display time and the displayed date so it can
                // draw the red current-time line.
                v = new DrawView(this, m_timesLayoutWidth, m_noPixelsPerHour, i, currentDT, DisplayedDate);
                v.SetOnTouchListener(m_gestureListener);
                // Zero-pads one-digit hours, so 7 shows as 07:00.
                if (time.Length == 1)
                {
                    time = "0" + time;
                }
                
                v.SetText(time + ":00", TextView.BufferType.Normal);
                v.SetTextSize(ComplexUnitType.Sp, 20);
                v.SetTextColor(Color.Black);
                Aldator.ConnectMobile4.Support.ViewSupport.AddBorderToView(v, Color.Black, this);
                v.Gravity = GravityFlags.CenterHorizontal;

                LinearLayout.LayoutParams layoutInfo = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, m_noPixelsPerHour);
                v.LayoutParameters = layoutInfo;

                m_timesLayout.AddView(v);
            }
		}

        /// <summary>
        /// Builds the event views in two passes. Every event needs its TView and view ID before the
        /// layout pass adds Below and RightOf rules that refer to other events' views.
        /// </summary>
        private void AddEvents(DiaryEventList eventsToAdd)
        {
            m_eventsLayout.RemoveAllViews();

            AddEventsSetProperties(eventsToAdd);
            AddEventsSetLayout(eventsToAdd);
        }

        /// <summary>
        /// Creates and styles one DiaryTextView per event and stores identifying tags that the
        /// click handlers read back.
        /// </summary>
        private void AddEventsSetProperties(DiaryEventList eventsToAdd)
        {
            int textSize;
            DiaryTextView OneEvent;
            foreach (DiaryEvent item in eventsToAdd)
            {
                // A fresh ID per view keeps the RelativeLayout rules unambiguous within the
                // rebuilt layout.
                m_idCounter++;

                textSize = GetTextHeightPX(item);

                OneEvent = new DiaryTextView(this);
                OneEvent.SetOnTouchListener(m_gestureListener);
                OneEvent.Id = m_idCounter;

                // When there is bold text it becomes a bold first line, spanning characters 0 to
                // BoldText.Length, above the normal display text.
                if (item.BoldText != null && item.BoldText != "")
                {
                    var ss = new SpannableStringBuilder(item.BoldText + System.Environment.NewLine + item.DisplayText);

                    ss.SetSpan(new StyleSpan(TypefaceStyle.Bold), 0, item.BoldText.Length, SpanTypes.ExclusiveExclusive);
                    OneEvent.SetText(ss, TextView.BufferType.Normal);
                }
                else
                {
                    OneEvent.SetText(item.DisplayText, TextView.BufferType.Normal);
                }

                OneEvent.SetTextSize(Android.Util.ComplexUnitType.Px, textSize);
                // Black backgrounds always get white text so the text stays readable whatever
                // ForeColour says.
                if (item.BackColour == Color.Black)
                {
                    OneEvent.SetTextColor(Color.White);
                }
                else
                {
                    OneEvent.SetTextColor(item.ForeColour);
                }

                // Filler events get no background and no tags. They only hold space so the
                // relative layout rules place real events at the right height.
                if(item.EventType != DiaryEventType.Filler)
                {
                    // The GreenRightArrow drawable is tinted with the event's colour by a Multiply
                    // colour filter, which gives each event type its colour on a shared shape.
                    var backgroundDrawable = ContextCompat.GetDrawable(this, Resource.Drawable.GreenRightArrow);

                    backgroundDrawable.SetColorFilter(new PorterDuffColorFilter(item.BackColour, PorterDuff.Mode.Multiply));

                    OneEvent.Background = backgroundDrawable;

                    if(item.EventType == DiaryEventType.Job)
                    {
                        // Job views carry the job ID and their start as a string;
                        // GetJobIDFromClickedView, GetJobDTFromClickedView and RespondToClick read
                        // these tags back.
                        OneEvent.SetTag(Resource.String.diaryTextJobId, item.JobId);
                        OneEvent.SetTag(Resource.String.diaryTextStart, item.Start.ToString());
                    }
                    else if (item.EventType == DiaryEventType.Note)
                    {
                        // Note views carry their text and start so a tap can open
                        // ShowNoteActivity.
                        OneEvent.SetTag(Resource.String.diaryTextNote, item.DisplayText);
                        OneEvent.SetTag(Resource.String.diaryTextNoteStart, item.Start.ToString());
                    }
                    else if(item.EventType == DiaryEventType.Availability)
                    {
                        // Availability views carry their ID; RespondToLongClick uses this tag to
                        // offer deletion instead of the context menu.
                        OneEvent.SetTag(Resource.String.diaryTextAvailabilityId, item.AvailibilityID.ToString());
                    }
                }

                // Links the event to its view for AddEventsSetLayout and for events that name this
                // one as TopEvent or LeftEvent.
                item.TView = OneEvent;
            }
        }

        /// <summary>
        /// Picks a text size for one event. The target is 20sp; if that text would be taller than
        /// 75% of the event's view, it shrinks to 70% of the largest size that fits. For example, a
        /// 15-minute job at 240 pixels per hour is 60 pixels tall, so any text taller than 45
        /// pixels is shrunk.
        /// </summary>
        private int GetTextHeightPX(DiaryEvent dEvent)
        {           
            float heightOfView = GetHeightOfTextView(dEvent);
            float pixelsHeightNeededForText = SPToPixels.GetHeightPixelsForSP(20, this);

            var textHeight = PixelsToTextSize.GetHeightTextForPixels(pixelsHeightNeededForText, this);
            if (textHeight > heightOfView * 0.75)
            {
                return (int)(PixelsToTextSize.GetMaxTextHeightForPixels(heightOfView, this) * 0.7); 
            }
            
            return (int)pixelsHeightNeededForText;
        }

        /// <summary>
        /// Same sizing rule as the single-event overload, but based on the smallest positive view
        /// height in the list so that one size suits every event.
        /// </summary>
        private int GetTextHeightPX(DiaryEventList eventsToAdd)
        {
            float heightOfSmallestView = GetHeightOfSmallestTextView(eventsToAdd);

            float pixelsHeightNeededForText = SPToPixels.GetHeightPixelsForSP(20, this);

            var textHeight = PixelsToTextSize.GetHeightTextForPixels(pixelsHeightNeededForText, this);
            if (textHeight > heightOfSmallestView * 0.75)
            {
                return (int)(PixelsToTextSize.GetMaxTextHeightForPixels(heightOfSmallestView, this) * 0.7);
            }

            return (int)pixelsHeightNeededForText;
        }

        /// <summary>
        /// Height in pixels for an event's duration. For example, 90 minutes at 240 pixels per hour
        /// is 4 pixels per minute, giving 360; zero or negative durations give 0.
        /// </summary>
        private float GetHeightOfTextView(DiaryEvent dEvent)
        {
            double timeDifferenceMinutes = (dEvent.End - dEvent.Start).TotalMinutes;

            if (timeDifferenceMinutes > 0)
            {
                return ((float)m_noPixelsPerHour / 60) * (float)timeDifferenceMinutes;
            }

            return 0;
        }

        /// <summary>
        /// Returns float.MaxValue when the list is empty or every event has zero height, because
        /// only positive heights replace the starting value.
        /// </summary>
        private float GetHeightOfSmallestTextView(DiaryEventList eventsToAdd)
        {
            float height = float.MaxValue;
            
            float currentHeight;
            for (int i = 0; i < eventsToAdd.Count; i++)
            {
                currentHeight = GetHeightOfTextView(eventsToAdd[i]);
                if (currentHeight > 0 && currentHeight < height)
                {
                    height = currentHeight;
                }
            }

            return height;
        }

        /// <summary>
        /// Sizes each event view and positions it with RelativeLayout rules; events are placed by
        /// chaining relative to their neighbours, not by absolute coordinates.
        /// </summary>
        private void AddEventsSetLayout(DiaryEventList eventsToAdd)
        {
            int width;
            int height;
            float hoursToDisplay;
            int traverseRight;
            int halfCMInPixels = GetHalfCMInPixels();

            foreach (DiaryEvent item in eventsToAdd)
            {
                // Integer hours plus the leftover fraction. For example, 135 minutes gives 2 +
                // 15/60 = 2.25 hours, which at 240 pixels per hour is 540 pixels tall.
                double minutesToDisplay = (item.End - item.Start).TotalMinutes;
                hoursToDisplay = (int)minutesToDisplay / 60;
                hoursToDisplay += (((float)minutesToDisplay % 60) / 60);

                // Left and Right were computed by DiaryDataManager within m_eventsViewWidth.
                width = item.Right - item.Left;

                height = (int)(m_noPixelsPerHour * hoursToDisplay);

                RelativeLayout.LayoutParams layoutInfo = new RelativeLayout.LayoutParams(width, height);

                traverseRight = 0;
                // An icon is layered over the tinted background in a half-centimetre square at the
                // top-right corner. The insets are left = width - half cm, top 5, right 5, bottom
                // = height - half cm, and the right padding below keeps the text clear of the
                // icon.
                if (item.IconResourceID.HasValue)
                {
                    traverseRight = halfCMInPixels;

                    var backgroundDrawable = ContextCompat.GetDrawable(this, Resource.Drawable.GreenRightArrow);

                    backgroundDrawable.SetColorFilter(new PorterDuffColorFilter(item.BackColour, PorterDuff.Mode.Multiply));

                    var imageDrawable = ContextCompat.GetDrawable(this, item.IconResourceID.Value);

                    var layerDrawable = new LayerDrawable(new Drawable[] { backgroundDrawable, imageDrawable });

                    layerDrawable.SetLayerInset(1, width - halfCMInPixels, 5, 5, height - halfCMInPixels);

                    item.TView.Background = layerDrawable;
                }
                
                // With no event above, the view sits at the top of the column; otherwise it sits
                // directly below the view of its TopEvent, which must already have an ID.
                if (item.TopEvent == null)
                {
                    layoutInfo.AddRule(LayoutRules.AlignParentTop);
                }
                else
                {
                    layoutInfo.AddRule(LayoutRules.Below, item.TopEvent.TView.Id);
                }

                // Side-by-side events sit to the right of their LeftEvent's view.
                if (item.LeftEvent != null)
                {
                    layoutInfo.AddRule(LayoutRules.RightOf, item.LeftEvent.TView.Id);
                }

                item.TView.LayoutParameters = layoutInfo;

                item.TView.SetPadding(0, 0, traverseRight, 0);

                m_eventsLayout.AddView(item.TView);
            }
        }

        /// <summary>
        /// Converts half a centimetre to pixels from the screen's physical width. For example, 1080
        /// pixels across 2.5 inches is 6.35 cm, about 170 pixels per cm, giving 85.
        /// </summary>
        private int GetHalfCMInPixels()
        {
            var screenSizeInches = ViewSupport.GetScreenSizeInches(this);
            var screenSizePixels = ViewSupport.GetScreenSizePixels(this);

            var width = screenSizeInches.Width * 2.54;

            return (int)((screenSizePixels.Width / width) * 0.5);
        }

        /// <summary>
        /// Saves the displayed day so that a rotation restores it through GetPreviousDay, and stops
        /// refresh events from rebuilding the hidden screen.
        /// </summary>
        protected override void OnPause()
        {
            StoreCurrentDay();
            base.OnPause();
            m_isActive = false;
        }

        /// <summary>
        /// Redraws the day on every return to the screen, unless rescheduling by week, which hands
        /// over to the week view. Any failure is logged and the activity closes.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                if (JobList.JobsBeingLoaded)
                {
                    Toast.MakeText(this, "The data is being loaded. This may take a few seconds.", ToastLength.Short).Show();
                }
                base.OnResume();

                // In day reschedule mode the first resume jumps to the period being moved, at its
                // original scheduled time. Later resumes just reload, so the user's navigation is
                // kept.
                if (DataContainer.RescheduleData.IsInRescheduleMode)
                {
                    if (DataContainer.RescheduleData.Type == RescheduleType.Day)
                    {
                        if (DataContainer.RescheduleData.HasJobBeenNavigatedTo == false)
                        {
                            GoToGivenJob(DataContainer.RescheduleData.JobID, DataContainer.RescheduleData.Periods[0].OriginalScheduledDT);
                            DataContainer.RescheduleData.HasJobBeenNavigatedTo = true;
                        }
                        else
                        {
                            LoadDataForDay();
                        }

                        if (m_reschedulModeMenu != null)
                        {
                            m_reschedulModeMenu.SetVisible(true);
                        }
                    }
                    else if (DataContainer.RescheduleData.Type == RescheduleType.Week)
                    {
                        // Week reschedule mode belongs to the week view, which this call starts
                        // before finishing this activity; the return skips the rest.
                        ShowDiaryWeekActivity();
                        return;
                    }
                }
                else
                {
                    if (m_reschedulModeMenu != null)
                    {
                        m_reschedulModeMenu.SetVisible(false);
                    }
                    LoadDataForDay();
                }

                m_isActive = true;

                if (m_scrollToTime)
                {
                    ScrollToCurrentTime();
                }
                if (m_optionsMenuCreated)
                {
                    TurnOnOffCurrentJobMenuItem();
                    TurnOnOffEarliestJobMenuItem();
                }

                // Called on every successful resume.
                TemplateBarcodeListViewCollection.Reset();
            }
            catch (Exception e)
            {
                string msg = "A problem occurred in OnResume in DiaryDayActivity: " + e.Message;
                Aldator.Common.Log.WriteLog(msg, ELogType.Error);
                Finish();
            }
        }

        /// <summary>
        /// Starts the scroll to now on a worker thread, at most once per instance.
        /// </summary>
        private void ScrollToCurrentTime()
        {
            if(!m_hasCurrentTimeBeenScrolledTo)
            {
                Thread t = new Thread(ScrollToCurrentTimeThreaded);
                t.Start();
                m_hasCurrentTimeBeenScrolledTo = true;
            }
        }

        /// <summary>
        /// Waits 500 ms so the layout exists, then scrolls so the current time sits about
        /// mid-screen. For example, with a start of 08:00, 240 pixels per hour and a screen 1920
        /// high, 14:00 is 1440 pixels down, minus 960 gives 480. At 10:30 the result, 600 - 960, is
        /// negative and clamps to 0.
        /// </summary>
        private void ScrollToCurrentTimeThreaded()
        {
            try
            {
                var noThousandths = 500;

                Thread.Sleep(noThousandths);
                System.DateTime now = TConverting.GetCurrentDT();

                // No scroll when now is before the displayed range; the view stays at the top.
                if (now < m_startOfDay)
                {
                    return;
                }

                System.TimeSpan timeDiff = now - m_startOfDay;
                double minutesFromStart = timeDiff.TotalMinutes;
                int noPixels = (int)((((double)m_noPixelsPerHour) / 60) * minutesFromStart);

                noPixels = (int)(noPixels - ((float)m_deviceHeight / 2));

                if (noPixels < 0)
                {
                    noPixels = 0;
                }

                // The scroll must happen on the UI thread, so it is marshalled there.
                ActivitySupport.RunOnActivityThread(this, () => { m_vScrollView.SmoothScrollTo(0, noPixels); });
            }
            catch(Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(6570, "A problem occurred in DiaryDayActivity.ScrollToCurrentTimeThreaded", ex, Aldator.Connect.JobLibrary.AlertType.TechnicalAlert);
            }
        }

        /// <summary>
        /// Refreshes the tick mark on the weekend item each time the menu is shown, so it matches
        /// the saved preference.
        /// </summary>
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            if (m_displayWeekendsItem != null)
            {
                if (GetAlwaysDisplayWeekends())
                {
                    m_displayWeekendsItem.SetTitle("√ Display Weekends");
                }
                else
                {
                    m_displayWeekendsItem.SetTitle("Display Weekends");
                }
            }

            return base.OnPrepareOptionsMenu(menu);
        }

        /// <summary>
        /// Refreshes the break recorder title when the menu opens, but only while break recording
        /// is on; otherwise the item is hidden anyway.
        /// </summary>
        public override bool OnMenuOpened(int featureId, IMenu menu)
        {
            try
            {
                if (m_recorderMenuItem != null)
                {
                    if (ExtraTravelEventsManager.RecordBreaks)
                    {
                        SetRecorderMenuItemText();
                    }
                }

                return base.OnMenuOpened(featureId, menu);
            }
            catch (Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(6901, "A problem occurred in DiaryDayMenu.OnMenuOpened", ex, Aldator.Connect.JobLibrary.AlertType.TechnicalAlert);
                return false;
            }
        }

        private void SetRecorderMenuItemText()
        {
            m_recorderMenuItem.SetTitle(ExtraTravelEventsManager.GetBreakMenuText());
        }

        /// <summary>
        /// Inflates the options menu and adds the two items that end modes. m_optionsMenuCreated is
        /// set only if every step succeeds.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                var menuFromXMLFile = new MenuInflater(this);
                menuFromXMLFile.Inflate(Resource.Menu.DiaryDayMenu, menu);

                m_gotoCurrentJobMenuItem = menu.FindItem(Resource.Id.goToJob);
                m_gotoEarliestJobMenuItem = menu.FindItem(Resource.Id.goToEarliestJob);

                // Titles use the configured singular job name instead of fixed text.
                m_gotoCurrentJobMenuItem.SetTitle("Go To Current " + JobNameManager.SingularName);
                m_gotoEarliestJobMenuItem.SetTitle("  Go To Next " + JobNameManager.SingularName);

                // OnMenuItemSelected recognises this item by its title, so the text here and the
                // string compared there must stay the same.
                m_reschedulModeMenu = menu.Add("Stop Rescheduling");
                m_reschedulModeMenu.SetShowAsAction(ShowAsAction.Always);
                // Hidden only when there is no reschedule timeout and the mode is not Day;
                // OnResume, RefreshDiary and the reschedule callbacks change its visibility later.
                if (DataContainer.RescheduleData.RescheduleTimeOut == null && DataContainer.RescheduleData.Type != RescheduleType.Day)
                {
                    m_reschedulModeMenu.SetVisible(false);
                }

                m_recorderMenuItem = menu.FindItem(Resource.Id.toggleBreaks);
                if (ExtraTravelEventsManager.RecordBreaks == false)
                {
                    m_recorderMenuItem.SetVisible(false);
                }

                // Hidden until StartAddAvailability shows it; it is also recognised by its title.
                m_clearAddAvailabilityMenu = menu.Add("Stop Booking Time");
                m_clearAddAvailabilityMenu.SetShowAsAction(ShowAsAction.Always);
                m_clearAddAvailabilityMenu.SetVisible(false);

                TurnOnOffCurrentJobMenuItem();
                TurnOnOffEarliestJobMenuItem();

                if (TravelHomeManager.IsAvailable() == false)
                {
                    menu.FindItem(Resource.Id.travelHome).SetVisible(false);
                }

                m_displayWeekendsItem = menu.FindItem(Resource.Id.alwaysDisplayWeekends);

                ManageNewJobActivitiesMenus(menu);

                ManageAvailabilityMenu(menu);

                m_optionsMenuCreated = true;
            }
            catch (Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(6147, "A problem occurred running OnCreateOptionsMenu in DiaryDayActivity", ex, Aldator.Connect.JobLibrary.AlertType.TechnicalAlert);
            }
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Fills the booking submenu with availability type names sorted alphabetically, or hides
        /// it when block booking is not supported or no types exist.
        /// </summary>
        private void ManageAvailabilityMenu(IMenu menu)
        {
            //we use this if the admin has set the ability for the hh to book time for lunch, etc
            var availabilityMenu = menu.FindItem(Resource.Id.addAvailabilityMenu);

            if (IsBlockBookSupported() == false)
            {
                availabilityMenu.SetVisible(false);
                return;
            }

            var availabilityTypes = AvailabilityManager.AvailabilityType;

            if (availabilityTypes == null || availabilityTypes.Count == 0)
            {
                availabilityMenu.SetVisible(false);
                return;
            }

            var types = (from a in availabilityTypes select a.TypeName).OrderBy(b => b).ToList();

            for (int i = 0; i < types.Count; i++)
            {
                availabilityMenu.SubMenu.Add(AvailabilitySubMenuGroupID, i, i, types[i]);
            }
            
        }

        public static bool IsBlockBookSupported()
        {
            var settings = Settings.GetSettings("IsBlockBookSupported");
            if (settings.GetSettingValueBoolean("AllowAddAvailability", false) == true)
            {
                if (TSetupBase.IsFirstServerVersionLessThanSecond(new Version(1, 1, 5, 20), TSetupBase.ConnectServerVersion, true))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Hides the new activity and new job entries when they have nothing to offer, and hides
        /// their parent item when both are hidden.
        /// </summary>
        private void ManageNewJobActivitiesMenus(IMenu menu)
        {
            bool activitiesInvisible = false;
            bool createJobInvisible = false;

            if (ActivitiesManager.UseActivities() == false)
            {
                menu.FindItem(Resource.Id.newActivity).SetVisible(false);
                activitiesInvisible = true;
            }

            if(TemplateList.AreThereHHCreatedJobCertTemplates() == false)
            {
                menu.FindItem(Resource.Id.newJob).SetVisible(false);
                createJobInvisible = true;
            }
            else
            {
                menu.FindItem(Resource.Id.newJob).SetTitle("New " + JobNameManager.SingularName);
            }

            if(activitiesInvisible && createJobInvisible)
            {
                menu.FindItem(Resource.Id.newMenuItem).SetVisible(false);
            }
        }

        /// <summary>
        /// Saved in the default shared preferences and committed at once, so later navigation reads
        /// the new value.
        /// </summary>
        private void SetAlwaysDisplayWeekends(bool alwaysDisplayWeekends)
        {
            var editor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
            editor.PutBoolean("DisplayWeekends", alwaysDisplayWeekends);
            editor.Commit();
        }

        /// <summary>
        /// Defaults to false, which means empty weekend days are skipped while navigating.
        /// </summary>
        private bool GetAlwaysDisplayWeekends()
        {
            return PreferenceManager.GetDefaultSharedPreferences(this).GetBoolean("DisplayWeekends", false);
        }

        /// <summary>
        /// Does nothing before the options menu exists; EarliestJobManager decides whether the item
        /// shows.
        /// </summary>
        private void TurnOnOffEarliestJobMenuItem()
        {
            if (m_gotoEarliestJobMenuItem == null)
            {
                return;
            }

            var turnOn = EarliestJobManager.DisplayEarliestJobMenu();

            m_gotoEarliestJobMenuItem.SetVisible(turnOn);
        }

        /// <summary>
        /// The item shows only while CurrentJobManager reports a current job, meaning an ID other
        /// than -1.
        /// </summary>
        private void TurnOnOffCurrentJobMenuItem()
        {
            if (m_gotoCurrentJobMenuItem == null)
            {
                return;
            }

            var id = CurrentJobManager.GetCurrentJobID();
            if (id == -1)
            {
                m_gotoCurrentJobMenuItem.SetVisible(false);
            }
            else
            {
                m_gotoCurrentJobMenuItem.SetVisible(true);
            }
        }
        
        /// <summary>
        /// Handles both the options menu and the context menu. Context items are matched first by
        /// group and item ID pairs, then the two mode-ending items by title, then booking types by
        /// group, then the inflated items by resource ID. The base call always runs at the end.
        /// </summary>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            try
            {
                
                if(item.GroupId == TravelHomeMenuGID && item.ItemId == TravelHomeMenuID)
                {
                    TravelHome();
                }
                else if(item.GroupId == OpenJobLSMenuGID && item.ItemId == OpenJobLSMenuID)
                {
                    OpenJobLongScroll();
                }
                else if(item.GroupId == AddNewScheduledJobGID && item.ItemId == AddNewScheduledJobID)
                {
                    AddNewScheduledJob();
                }
                else if(item.TitleFormatted.ToString() == "Stop Rescheduling")
                {
                    StopRescheduling();
                }
                else if(item.TitleFormatted.ToString() == "Stop Booking Time")
                {
                    StopAddingAvailability();
                }
                else if(item.GroupId == AvailabilitySubMenuGroupID)
                {
                    // The submenu title is the availability type name that starts booking mode.
                    StartAddAvailability(item.TitleFormatted.ToString());
                }
                else
                {
                    switch (item.ItemId)
                    {
                        case Resource.Id.toggleBreaks:
                            ExtraTravelEventsManager.ToggleBreakClicked(this, null);
                            break;
                        case Resource.Id.syncMenuItem:
                            ViewSupport.UserInitiatedSync();
                            break;
                        case Resource.Id.newJob:
                            Intent newJobActivity = new Intent();
                            newJobActivity.SetClass(this, typeof(SelectNewJob));
                            this.StartActivity(newJobActivity);
                            break;
                        case Resource.Id.newActivity:
                            Intent newActivityActivity = new Intent();
                            newActivityActivity.SetClass(this, typeof(Aldator.ConnectMobile4.Activities.ActivitiesList));
                            this.StartActivity(newActivityActivity);
                            break;
                        case Resource.Id.escalationList:
                            ShowEscalationList();
                            break;
                        case Resource.Id.weekViewItem:
                            ShowDiaryWeekActivity();
                            break;
                        case Resource.Id.goToJob:
                            GoToCurrentJob();
                            break;
                        case Resource.Id.goToEarliestJob:
                            GoToEarliestJob();
                            break;
                        case Resource.Id.zoomIn:
                            Zoom(1);
                            break;
                        case Resource.Id.zoomOut:
                            Zoom(-1);
                            break;
                        case Resource.Id.travelHome:
                            TravelHome();
                            break;
                        case Resource.Id.alwaysDisplayWeekends:
                            // alwayDisplayWeekends holds the value before the toggle. When
                            // weekends were shown and now become hidden while an empty weekend day
                            // is on screen, the view moves off it: Saturday goes back to Friday
                            // and Sunday forward to Monday.
                            bool alwayDisplayWeekends = GetAlwaysDisplayWeekends();
                            SetAlwaysDisplayWeekends(!alwayDisplayWeekends);
                            if (alwayDisplayWeekends)
                            {
                                if (DisplayedDate.DayOfWeek == DayOfWeek.Saturday || DisplayedDate.DayOfWeek == DayOfWeek.Sunday)
                                {
                                    DiaryEventList events = DiaryEventList.LoadDataForGivenDay(DisplayedDate.Date, m_startOfDay, m_endOfDay);

                                    events.RemoveDataWithDurationOf0();
                                    if (events.Count == 0)
                                    {
                                        if (DisplayedDate.DayOfWeek == DayOfWeek.Saturday)
                                        {
                                            ShowPreviousDay();
                                        }
                                        else
                                        {
                                            ShowNextDay();
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch(Exception ex)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6584, "A problem occurred in OnMenuItemSelected", ex, Aldator.Connect.JobLibrary.AlertType.TechnicalAlert);
            }
            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// Opens the new scheduled job screen at the long-pressed time, rounded with
        /// RoundDateTime(15), the same rounding IsTimeValidForAddingNewScheduledJob checks. The
        /// time travels as a string in the "dt" extra.
        /// </summary>
        private void AddNewScheduledJob()
        {
            if (m_clickedDT == null)
            {
                return;
            }

            DateTime addJobDT = m_clickedDT.Value.RoundDateTime(15);
            Intent startAddNewScheduledJobIntent = new Intent();
            startAddNewScheduledJobIntent.SetClass(this, typeof(Aldator.ConnectMobile4.Diary.Management.AddNewScheduledJob));
            Bundle b = new Bundle();
            b.PutString("dt", addJobDT.ToString());
            startAddNewScheduledJobIntent.PutExtras(b);
            this.StartActivity(startAddNewScheduledJobIntent);
        }

        /// <summary>
        /// Ends booking mode by clearing the shared state; the reload removes the temporary block.
        /// </summary>
        private void StopAddingAvailability()
        {
            if (m_clearAddAvailabilityMenu != null)
            {
                m_clearAddAvailabilityMenu.SetVisible(false);
            }
            m_availabilityData = null;
            LoadDataForDay();
            Toast.MakeText(this, "Booking time mode stopped", ToastLength.Short).Show();
        }

        /// <summary>
        /// Starts booking mode for the chosen type, pins the orientation, shows the stop item and
        /// starts a thread that ends the mode when its timeout passes.
        /// </summary>
        private void StartAddAvailability(string availabilityType)
        {
            m_originalOrientation = RequestedOrientation;
            RequestedOrientation = ViewSupport.GetOrientation(this);

			Toast.MakeText(this, "Tap where you want the " + availabilityType + " to start", ToastLength.Short).Show();
            m_clearAddAvailabilityMenu.SetVisible(true);
            m_availabilityData = new AddAvailabilityData() {AvailabilityType = availabilityType };
			Thread t = new Thread(ClearAddAvailability);
			t.Start();
		}

		/// <summary>
		/// Timer for booking mode, running on its own thread. It sleeps until one second past
		/// TimeOut; for example, a TimeOut 30 seconds away sleeps 31000 ms. It then acts only if
		/// the same session is still active, checked by the TimeOut value being unchanged.
		/// </summary>
		private static void ClearAddAvailability()
		{
			try
			{
				if (m_availabilityData != null)
				{
					DateTime checkDT = m_availabilityData.TimeOut;
					Thread.Sleep((int)(((checkDT - TConverting.GetCurrentDT()).TotalSeconds + 1) * 1000));

					if (m_availabilityData != null)
					{
						if (m_availabilityData.TimeOut == checkDT)
						{
							// When a confirmation dialog is open, the mode is not ended here.
							// HasTimeOutExpired is set instead, and UserChoseNotToAddAvailability
							// ends the mode if the user declines.
							if (m_availabilityData.IsConfirmationDialogOpen == false)
							{
								// The toast goes to whichever activity is current, because this
								// static thread has no reference to this screen.
								var context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
								if (context is Activity)
								{
									var activity = (Activity)context;
									activity.RunOnUiThread(() =>
									{
										Toast.MakeText(activity, "Booking Time mode has finished", ToastLength.Short).Show();
									});
								}

								// Raises the refresh event with the booking-timeout flag, so
								// RefreshDiary hides the stop item and redraws.
								JobListEventHandlers.AddAvailabilityTimeOutExpired();
								m_availabilityData = null;
							}
							else
							{
								m_availabilityData.HasTimeOutExpired = true;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Aldator.Common.Log.WriteErrorLog(ex);
			}
		}

		/// <summary>
		/// Opens the week view on the displayed date with ClearTop and finishes this screen, so the
		/// two views do not pile up on the back stack.
		/// </summary>
		private void ShowDiaryWeekActivity()
        {
            Intent intent = new Intent();
            Bundle b = new Bundle();
            b.PutString("date", DisplayedDate.ToString());
            intent.PutExtras(b);
            intent.SetFlags(ActivityFlags.ClearTop);
            intent.SetClass(this, typeof(DiaryWeekActivity));
            this.StartActivity(intent);
            Finish();
        }

        /// <summary>
        /// Ends reschedule mode by replacing the shared cache with a new one of type None, which
        /// OnResume and RespondToClick read as not rescheduling.
        /// </summary>
        private void StopRescheduling()
        {
            try
            {
                m_reschedulModeMenu.SetVisible(false);
                DataContainer.RescheduleData = new Common.DataStorage.RescheduleCache(RescheduleType.None);
                LoadDataForDay();
                Toast.MakeText(this, "Rescheduling mode stopped", ToastLength.Short).Show();
            }
            catch(Exception ex)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6737, "A problem occurred in StopRescheduling", ex, Aldator.Connect.JobLibrary.AlertType.TechnicalAlert);
            }
        }

        /// <summary>
        /// Context menu action; it uses the job and period time stored by RespondToLongClick.
        /// </summary>
        private void OpenJobLongScroll()
        {
            if (m_longClickJobID != -1)
            {
                OpenJob(m_longClickJobID, m_longClickDT);
            }
        }

        /// <summary>
        /// Opens a job in the web viewer at the given period. While notes are being moved out of
        /// job XML by the refresh thread, it refuses, asks the user to retry and sets
        /// ThreadHasBeenProbed.
        /// </summary>
        private void OpenJob(int jobID, System.DateTime? periodDT)
        {
            if (DataRefreshingRoutines.DataRefreshingThread != null)
            {
                if (DataRefreshingRoutines.AreNotesBeingMovedFromJobXML)
                {
                    DataRefreshingRoutines.ThreadHasBeenProbed = true;
                    Toast.MakeText(this, "Some job data is being loaded. Please try again in a few seconds.", ToastLength.Short).Show();
                    return;
                }
            }

            DisplayWebViewer vWeb = new DisplayWebViewer(this);
            vWeb.Go(jobID, periodDT);
        }

        /// <summary>
        /// Shows the escalation list and finishes this screen; LoadDataForDay also uses this when
        /// the day's data cannot be laid out.
        /// </summary>
        private void ShowEscalationList()
        {
            Intent escalationListActivity = new Intent();
            escalationListActivity.SetClass(this, typeof(JobsEscalation));
            this.StartActivity(escalationListActivity);
            Finish();
        }

        private void TravelHome()
        {
            Aldator.ConnectMobile4.Daily_Records.TravelHome.TravelHomeActivity.ShowTravelHomeActivity(this);
        }

        /// <summary>
        /// Zoom out is floored so the whole range still fills at least 80% of the screen height.
        /// For example, a 10-hour range on a 1920 pixel screen needs at least 1536 pixels, so 200 -
        /// 96 = 104 per hour is raised to 153. Zoom in has no upper limit, and the new value is
        /// saved and the day redrawn.
        /// </summary>
        private void Zoom(int direction)
        {
            if (direction < 0)
            {
                int newPixels = m_noPixelsPerHour - m_zoomStep;
                double totalHours = (m_endOfDay - m_startOfDay).TotalHours;
                double deviceHeightFullScreen = m_deviceHeight * 0.8;

                if ((newPixels * totalHours) < deviceHeightFullScreen)
                {
                    newPixels = (int)(deviceHeightFullScreen / totalHours);
                }

                m_noPixelsPerHour = newPixels;
            }
            else
            {
                m_noPixelsPerHour += m_zoomStep;
            }

            var editor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
            editor.PutInt("PIXELSPERHOUR", m_noPixelsPerHour);
            editor.Commit();

            LoadDataForDay();
        }

        /// <summary>
        /// Shared handler for the job list, availability and diary note refresh events, which may
        /// fire off the UI thread. The work is marshalled to the UI thread, and
        /// RefreshJobListEventArgs can also carry timeout flags that hide the mode-ending menu
        /// items.
        /// </summary>
        private void JobListEventHandlers_RefreshDiary(Object sender, EventArgs e)
        {
            if (m_isActive)
            {
                ActivitySupport.RunOnActivityThread(this, () =>
                {
                    try
                    {
                        bool rescheduleTimedOut = false;
                        bool addAvailabilityTimedOut = false;
                        if (e is RefreshJobListEventArgs)
                        {
                            rescheduleTimedOut = ((RefreshJobListEventArgs)e).RescheduleTimeOutExpired;
                            addAvailabilityTimedOut = ((RefreshJobListEventArgs)e).AddAvailabilityTimeOutExpired;
                        }

                        LoadDataForDay();
                        if (m_optionsMenuCreated)
                        {
                            TurnOnOffCurrentJobMenuItem();
                            TurnOnOffEarliestJobMenuItem();

                            if (rescheduleTimedOut)
                            {
                                if (m_reschedulModeMenu != null)
                                {
                                    m_reschedulModeMenu.SetVisible(false);
                                }
                            }

                            if (addAvailabilityTimedOut)
                            {
                                if (m_clearAddAvailabilityMenu != null)
                                {
                                    m_clearAddAvailabilityMenu.SetVisible(false);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Connect.Common.AlertHandler.SendAlert(6575, "A problem occurred in DiaryDayActivity.JobListEventHandlers_RefreshDiary", ex, Aldator.Connect.JobLibrary.AlertType.TechnicalAlert);
                    }
                });
            }
        }

        /// <summary>
        /// GoToGivenJob ignores the -1 returned when there is no current job.
        /// </summary>
        private void GoToCurrentJob()
        {
            var currentJobID = CurrentJobManager.GetCurrentJobID();
            GoToGivenJob(currentJobID);
        }

        private void GoToEarliestJob()
        {
            //get the earliest job and go to the date it is on and then scroll to it
            var jobID = EarliestJobManager.GetEarliestJob();
            if (jobID != -1)
            {
                GoToGivenJob(jobID);
            }
        }

        /// <summary>
        /// For demo users: after a 500 ms wait on a worker thread, finds the job whose scheduled
        /// period is closest to now, before or after it, and goes to it on the UI thread. A jobId
        /// of 0 means no period was found.
        /// </summary>
        private void ScrollToClosestJobToCurrentTime()
        {
            Thread.Sleep(500);
            DateTime now = TConverting.GetCurrentDT();

            TimeSpan ts;
            double mins;
            double leastMins = Double.MaxValue;
            int jobId = 0;
            foreach (Aldator.Connect.JobLibrary.JobData.JobDetails job in JobList.JobDetails)
            {
                foreach (Aldator.Connect.JobLibrary.JobData.JobDetailPeriod period in job.JobPeriods)
                {
                    ts = period.ScheduledDT - now;
                    mins = Math.Abs(ts.TotalMinutes);
                    if (mins < leastMins)
                    {
                        leastMins = mins;
                        jobId = job.JobID;
                    }
                }
            }

            if (jobId != 0)
            {
                ActivitySupport.RunOnActivityThread(this, () => { this.GoToGivenJob(jobId); });                
            }
        }

        /// <summary>
        /// Shows the day of a job's period and scrolls to it. IDs 0 and -1 and unassigned jobs are
        /// ignored, and a job with no periods is opened directly.
        /// </summary>
        private void GoToGivenJob(int jobId, DateTime? periodDT = null)
        {
            if (jobId == 0 || jobId == -1 || JobList.UnassignedJobs.Contains(jobId))
            {
                return;
            }
            List<JobDetailPeriod> periodInfo = JobList.GetDetailsForGivenJob(jobId);
            if (periodInfo.Count != 0)
            {
                DateTime dateToUse = new DateTime();
                bool wasPeriodDateLocated = false;
				JobDetailPeriod periodToUse = null;
				if(periodDT != null)
                {
                    // A period matching periodDT exactly is preferred; SingleOrDefault throws if
                    // two periods share that time. Otherwise the first period after sorting is
                    // used.
                    periodToUse = periodInfo.SingleOrDefault(p => p.ScheduledDT == periodDT.Value);
                    if (periodToUse != null)
                    {
                        dateToUse = periodToUse.ScheduledDT.Date;
                        wasPeriodDateLocated = true;
                    }
                }

                if (!wasPeriodDateLocated)
                {
                    periodInfo.Sort();

                    periodToUse = periodInfo[0];

                    dateToUse = periodToUse.ScheduledDT.Date;
                }

                DisplayedDate = dateToUse;
                LoadDataForDay();

                // Computed after LoadDataForDay because the reload may move m_startOfDay. For
                // example, a start of 08:00, a period at 11:15 and 240 pixels per hour give 780.
                System.TimeSpan timeDiff = periodToUse.ScheduledDT - m_startOfDay;
                double minutesFromStart = timeDiff.TotalMinutes;
                m_noPixels = (int)((((double)m_noPixelsPerHour) / 60) * minutesFromStart);

                // The 100 ms pause lets the rebuilt views lay out before the scroll.
                new Pause(100, ScrollToPoint, this).PauseOnAnotherThread();
            }
            else
            {
                OpenJob(jobId, null);
            }
        }

        private void ScrollToPoint()
        {
            m_vScrollView.SmoothScrollTo(0, m_noPixels);
        }

		/// <summary>
		/// A left swipe moves forward a day and a right swipe moves back.
		/// </summary>
		public void RespondLeft()
		{
			ShowNextDay();
		}

		public void RespondRight()
		{
			ShowPreviousDay();
		}

		/// <summary>
		/// Records what was long-pressed and where, then either opens the period reschedule screen,
		/// offers availability deletion, or shows the context menu.
		/// </summary>
		public void RespondToLongClick(View v, float x, float y)
		{
            try
            {
                m_longClickJobID = GetJobIDFromClickedView(v);
                if(m_longClickJobID != -1)
                {
                    m_longClickDT = GetJobDTFromClickedView(v);
                }
                else
                {
                    m_longClickDT = new DateTime();
                }

                // In a beta version during day rescheduling, a long press on the title opens the
                // period reschedule screen instead of any menu.
                if (TSetupBase.GeneralInfo.IsBetaVersion && DataContainer.RescheduleData.IsInRescheduleMode && DataContainer.RescheduleData.Type == RescheduleType.Day && v.Id == Resource.Id.title)
                {
                    ShowReschedulePeriodActivity();
                    return;
                }

                m_longClickAvailabilityID = -1;
                bool canDisplayDialog = true;
                // A long press on an availability view offers deletion and suppresses the context
                // menu.
                if (v is TextView)
                {
                    var tag = ((TextView)v).GetTag(Resource.String.diaryTextAvailabilityId); 
                    if(tag != null)
                    {
                        var availabilityIdString = tag.ToString();
                        m_longClickAvailabilityID = availabilityIdString.ToInt();
                        AvailabilityItemLongClicked(m_longClickAvailabilityID);
                        canDisplayDialog = false;
                    }
                }

                // Saved for OnCreateContextMenu and AddNewScheduledJob.
                m_clickedDT = GetTimeOfClick(y, v);

                // No menu is shown while the activity is finishing.
                if (!IsFinishing & canDisplayDialog)
                {
                    m_vScrollView.ShowContextMenu();
                }
            }
            catch(Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(6413, "A problem occurred in RespondToLongClick in the DiaryDayActivity", ex, Aldator.Connect.JobLibrary.AlertType.TechnicalAlert);
            }
        }

        /// <summary>
        /// Asks whether to delete the availability, naming its type. Single throws unless exactly
        /// one type has the availability's type ID.
        /// </summary>
        private void AvailabilityItemLongClicked(int availabilityID)
        {
            if (availabilityID != -1)
            {
                Availability availability = AvailabilityManager.GetAvailability(availabilityID);
                if (availability != null)
                {
                    m_availabilityToDelete = availability;
                    AndroidDialogBox.ShowDialogBox(this, "Delete?", "Do you want to delete this " + AvailabilityManager.AvailabilityType.Single(t => t.TypeID == availability.AvailabilityType).TypeName + "?", "Yes", "No", UserChoseToDeleteAvailability);
                }
            }
        }

        /// <summary>
        /// Pins the orientation and removes the item on a worker thread; DeleteAvailabilityThreaded
        /// restores the orientation when it finishes.
        /// </summary>
        private void UserChoseToDeleteAvailability(Object sender, DialogClickEventArgs e)
        {
            if (m_availabilityToDelete != null)
            {
                m_originalOrientation = RequestedOrientation;
                RequestedOrientation = ViewSupport.GetOrientation(this);
                Thread t = new Thread(DeleteAvailabilityThreaded);
                t.Start();
            }
        }

        /// <summary>
        /// Sends the delete request to the server with a progress display. Success needs both a
        /// sent message and an OK reply, and then triggers a server sync. A send failure adds the
        /// problem description to errors; a sent message without an OK reply sets neither, so no
        /// toast appears.
        /// </summary>
        private void DeleteAvailabilityThreaded()
        {
            var errors = new List<String>();
            string feedback = null;
            bool didDeleteAvailabilityWork = false;
            try
            {
                // Runs after a 500 ms wait.
                Thread.Sleep(500);

                Processing.Setup(2);
                Processing.Update("Querying server");

                var request = new Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Availability.Modify(m_availabilityToDelete);
                ServerResponseData reply = request.SendMessage("Adding availability", true);

                if (reply.WasMessageSentSuccessfully())
                {
                    var response = reply.GetConnectReplyMatchingSentCommandList();
                    if (response.ResultOK)
                    {
                        didDeleteAvailabilityWork = true;
                        feedback = "The availability was successfully deleted";
                    }
                }
                else
                {
                    didDeleteAvailabilityWork = false;
                    errors.Add(reply.GetProblemDescription());
                }

                if (didDeleteAvailabilityWork)
                {
                    Aldator.Connect.Common.ServerCommunication.BaseHttpFuncs.SynchronizeWithServer();
                }

            }
            catch(Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(6743, "A problem occurred in DeleteAvailabilityThreaded", ex, Aldator.Connect.JobLibrary.AlertType.TechnicalAlert);
            }
            finally
            {
                Processing.Complete();

                if (errors.Count > 0)
                {
                    feedback = "There was a problem adding the availability:";
                    feedback += System.Environment.NewLine;
                    for (int i = 0; i < errors.Count; i++)
                    {
                        feedback += errors[i];
                        if (i != errors.Count - 1)
                        {
                            feedback += System.Environment.NewLine;
                        }
                    }
                }

                RunOnUiThread(() =>
                {
                    if (didDeleteAvailabilityWork)
                    {
                        Toast.MakeText(this, "The item has been deleted", ToastLength.Short).Show();
                    }
                    else if(errors.Count > 0)
                    {
                        Toast.MakeText(this, feedback, ToastLength.Short).Show();
                    }
                    RequestedOrientation = m_originalOrientation;
                });
            }
        }

        /// <summary>
        /// Passes the job, its first period's original time and the displayed date to
        /// ReschedulePeriod, formatting both dates as yyyy-MM-ddTHH:mm:ss.
        /// </summary>
        private void ShowReschedulePeriodActivity()
        {
            Intent startReschedule = new Intent();
            Bundle b = new Bundle();
            b.PutInt("jobId", DataContainer.RescheduleData.JobID);
            b.PutString("dt", DataContainer.RescheduleData.Periods[0].OriginalScheduledDT.ToString("yyyy-MM-ddTHH:mm:ss"));
            b.PutString("dttodisplay", m_displayedDate.ToString("yyyy-MM-ddTHH:mm:ss"));
            startReschedule.PutExtras(b);
            startReschedule.SetClass(this, typeof(Aldator.ConnectMobile4.Diary.Management.ReschedulePeriod));
            this.StartActivity(startReschedule);
        }

        /// <summary>
        /// Builds the long-press menu. Schedule New is offered only on empty space, meaning neither
        /// a job nor an availability was pressed, and only when the setting allows it, job
        /// templates exist and the pressed time passes validation. Open appears only for a pressed
        /// job.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);

            if (m_longClickJobID == -1 && m_longClickAvailabilityID == -1 && IsAddNewScheduledJobEnabled() && TemplateList.AreThereHHCreatedJobTemplates() && IsTimeValidForAddingNewScheduledJob())
            {
                menu.Add(AddNewScheduledJobGID, AddNewScheduledJobID, 0, "Schedule New " + JobNameManager.SingularName);
            }

            if (TravelHomeManager.IsAvailable())
            {
                menu.Add(TravelHomeMenuGID, TravelHomeMenuID, 0, "Travel Home");
            }
            if (m_longClickJobID != -1)
            {
                menu.Add(OpenJobLSMenuGID, OpenJobLSMenuID, 0, "Open " + JobNameManager.SingularName);
            }
        }

        /// <summary>
        /// False until a press has recorded a time; otherwise the time is rounded as in
        /// AddNewScheduledJob and checked by NewScheduledJobManager.
        /// </summary>
        private bool IsTimeValidForAddingNewScheduledJob()
        {
            if (m_clickedDT == null)
            {
                return false;
            }
            return Aldator.ConnectMobile4.Diary.Management.NewScheduledJobManager.IsTimeValidToAddNewJob(m_clickedDT.Value.RoundDateTime(15));
        }

        /// <summary>
        /// Off unless the AllowAddScheduledJobs setting is true.
        /// </summary>
        private bool IsAddNewScheduledJobEnabled()
        {
            var settings = Settings.GetSettings("IsAddNewScheduledJobEnabled");
            return settings.GetSettingValueBoolean("AllowAddScheduledJobs", false);
        }

		/// <summary>
		/// Handles a tap. The arrows navigate and end all other handling. A job tap opens the job
		/// outside the modes, and a note tap opens the note. In reschedule or booking mode the
		/// tap's time is worked out and processed after a 500 ms pause.
		/// </summary>
		public void RespondToClick(View v, float x, float y)
		{
            //first work out whether we are in resched mode and which day/date we are in
            bool isReschedMode = DataContainer.RescheduleData.IsInRescheduleMode && DataContainer.RescheduleData.Type == RescheduleType.Day;
            bool otherTimeIsValid = true;
            bool doingOtherStuff = m_availabilityData != null;

            int jobNumber = -1;
            string availabilityText = null;

            if (v != null)
            {
                // Gives brief visual feedback on the tapped view for 1000 ms.
                new ShowViewClicked(v, this, x, y).ShowClicked(1000);
            }

            //if it is the next or back arrows then let it do its thing and ignore everything else.
            if (v.Id == Resource.Id.prevDay)
            {
                isReschedMode = false;
                otherTimeIsValid = false;
                doingOtherStuff = false;
                ShowPreviousDay();
            }
            else if (v.Id == Resource.Id.nextDay)
            {
                isReschedMode = false;
                otherTimeIsValid = false;
                doingOtherStuff = false;
                ShowNextDay();
            }
            else
            {
                if(v is TextView)
                {
                    TextView textView = (TextView)v;
                    // The whole view text is kept so booking mode can tell existing availability
                    // blocks by their type-name text.
                    availabilityText = textView.Text;
                    var j = textView.GetTag(Resource.String.diaryTextJobId);
                    if(j != null)
                    {
                        jobNumber = ((string)j).ToInt();

                        // During day rescheduling only the job being moved is a valid tap target,
                        // so its own slot can be chosen; tapping another job is reported as a
                        // clash.
                        if (isReschedMode)
                        {
                            if (jobNumber == DataContainer.RescheduleData.JobID)
                            {
                                otherTimeIsValid = true;
                            }
                            else
                            {
                                otherTimeIsValid = false;
                            }
                        }
                        else
                        {
                            if (!doingOtherStuff)
                            {
                                // The start tag, not the job's scheduled time, picks the period to
                                // open.
                                var jobDtString = ((string)textView.GetTag(Resource.String.diaryTextStart)).ToDateTime(); //the job DT (which in the demo wont be the same as the scheduledDT
                                OpenJob(jobNumber, jobDtString);
                            }
                        }
                    }
                    else
                    {
                        var noteJ = textView.GetTag(Resource.String.diaryTextNote);
                        // Notes open only outside reschedule mode.
                        if(noteJ != null && !isReschedMode)
                        {
                            string noteText = (string)noteJ;
                            string noteDT = ((string)textView.GetTag(Resource.String.diaryTextNoteStart));
                            Intent noteDisplayActivity = new Intent();
                            noteDisplayActivity.SetClass(this, typeof(ShowNoteActivity));
                            Bundle b = new Bundle();
                            b.PutString("note", noteText);
                            b.PutString("dt", noteDT);
                            b.PutString("title", "Diary Note");
                            noteDisplayActivity.PutExtras(b);
                            this.StartActivity(noteDisplayActivity);
                        }
                    }
                }
            }

            // Taps on the title and on the hour column are ignored for rescheduling. Times in the
            // past are refused before the 500 ms pause and ProcessRescheduleClick.
            if (isReschedMode && v.Id != Resource.Id.title && !(v is DrawView))
            {
                if (otherTimeIsValid)
                {
                    m_clickedDT = GetTimeOfClick(y, v);
                    if(m_clickedDT < TConverting.GetCurrentDT())
                    {
                        Toast.MakeText(this, "You cannot reschedule to a time in the past.", ToastLength.Long).Show();
                        return;
                    }
                    new Pause(500, ProcessRescheduleClick, this).PauseOnAnotherThread();
                }
                else
                {
                    Toast.MakeText(this, "The time you have chosen clashes or overlaps with another event. Please choose another time.", ToastLength.Long).Show();
                }
            }
            else if(doingOtherStuff)
            {
                // A booking cannot be placed by tapping a job or an existing availability block;
                // any other tap records its time for ProcessAvailabilityClick.
                if(jobNumber != -1)
                {
                    Toast.MakeText(this, m_availabilityData.AvailabilityType + " cannot clash with a job", ToastLength.Long).Show();
                    return;
                }

                if(availabilityText != null)
                {
                    if (AvailabilityManager.AvailabilityType.Select(a => a.TypeName).Contains(availabilityText))
                    {
                        Toast.MakeText(this, m_availabilityData.AvailabilityType + " cannot clash with an existing item", ToastLength.Long).Show();
                        return;
                    }
                }

                m_clickedDT = GetTimeOfClick(y, v);

                new Pause(500, ProcessAvailabilityClick, this).PauseOnAnotherThread();
            }
		}

        /// <summary>
        /// Handles the booking taps. The first tap is the start and the second the end; both are
        /// rounded with RoundDateTime(15), and the day redraws after each accepted tap to show the
        /// block.
        /// </summary>
        private void ProcessAvailabilityClick()
        {
            try
            {
                if (m_clickedDT != null)
                {
                    DateTime start = m_clickedDT.Value.RoundDateTime(15);
                    if (m_availabilityData.FirstClickDT == null)
                    {
                        DateTime dayStart, dayEnd;
                        DiaryWeekActivity.LoadStartAndEndOfDay(out dayStart, out dayEnd, start);

                        bool isFirstTimeValid;

                        var dataForDay = DiaryEventList.LoadDataForGivenDay(m_clickedDT.Value.Date, dayStart, dayEnd);

                        isFirstTimeValid = true;
                        foreach (var d in dataForDay)
                        {
                            // The start may not fall strictly inside a job or availability. For
                            // example, with a job from 09:00 to 10:00, 09:30 is refused but 10:00
                            // is accepted.
                            if (d.EventType == DiaryEventType.Availability || d.EventType == DiaryEventType.Job)
                            {
                                if (start > d.Start && start < d.End)
                                {
                                    Toast.MakeText(this, "This time clashes with another event - please choose another start time", ToastLength.Short).Show();
                                    isFirstTimeValid = false;
                                    break;
                                }
                            }
                        }

                        if (isFirstTimeValid)
                        {
                            //we are first in
                            m_availabilityData.FirstClickDT = start;
                            Toast.MakeText(this, "Please select the end of the " + m_availabilityData.AvailabilityType, ToastLength.Short).Show();
                            LoadDataForDay();
                        }
                    }
                    else
                    {
                        // An end equal to the start would give a zero-length block, so the user
                        // must choose another time.
                        if (m_availabilityData.FirstClickDT.Value == start)
                        {
                            Toast.MakeText(this, "Please select another time - the end time is the same as the start time", ToastLength.Short).Show();
                        }
                        else
                        {
                            m_availabilityData.SecondClickDT = start;

                            var dt = m_availabilityData.GetStartDT();
                            var dur = m_availabilityData.GetDuration();

                            // The period from GetStartDT with length GetDuration is checked
                            // against the day's free times, with job ID -1 and no periods to leave
                            // out. A clash clears only the second tap, so the start is kept.
                            var validTimes = DataContainer.GetValidTimesForADay(m_displayedDate, -1, dur, new List<Common.DataStorage.ReschedulePeriod>());

                            if (!validTimes.Contains(dt.TimeOfDay))
                            {
                                Toast.MakeText(this, "The period you have chosen clashes or overlaps with another event. Please choose another period.", ToastLength.Long).Show();
                                m_availabilityData.SecondClickDT = null;
                            }
                            else
                            {
                                // The open-dialog flag tells the timeout thread not to end the
                                // mode under the dialog.
                                m_availabilityData.IsConfirmationDialogOpen = true;
                                AndroidDialogBox.ShowDialogBox(this, "Add Availability?", m_availabilityData.GetConfirmationMessage(true), "Yes", "No", UserChoseToAddAvailability, UserChoseNotToAddAvailability);
                                LoadDataForDay();
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(6740, "A problem occurred in ProcessAvailabilityClick", ex, Aldator.Connect.JobLibrary.AlertType.TechnicalAlert);
            }
        }
        /// <summary>
        /// Adds the booking on a worker thread; AddAvailability reports back through
        /// AddAvailabilityResult.
        /// </summary>
        private void UserChoseToAddAvailability(Object sender, DialogClickEventArgs e)
        {
            Thread t = new Thread(AddAvailabilityThreaded);
            t.Start();
        }

        private void AddAvailabilityThreaded()
        {
            Aldator.ConnectMobile4.Diary.Management.AddAvailability avail = new Aldator.ConnectMobile4.Diary.Management.AddAvailability(m_availabilityData, this);
            avail.Add();
        }

        /// <summary>
        /// Runs the booking result on the UI thread. Non-empty feedback is shown; success ends
        /// booking mode, while failure redraws and keeps the mode for another try. The orientation
        /// pinned for the booking is always restored.
        /// </summary>
        public void AddAvailabilityResult(bool wasSuccessful, string feedback)
        {
            RunOnUiThread(() =>
            {
                try
                {
                    if (feedback != null)
                    {
                        if (feedback != "")
                        {
                            Toast.MakeText(this, feedback, ToastLength.Long).Show();
                        }
                    }

                    if (wasSuccessful)
                    {
                        m_availabilityData = null;
                        m_clearAddAvailabilityMenu.SetVisible(false);
                    }
                    else
                    {
                        LoadDataForDay();
                    }

                    RequestedOrientation = m_originalOrientation;
                }
                catch (Exception ex)
                {
                    Connect.Common.AlertHandler.SendAlert(6742, "A problem occurred in DiaryDayActivity.AddAvailabilityResult", ex, Aldator.Connect.JobLibrary.AlertType.TechnicalAlert);
                }
            });
        }


        /// <summary>
        /// On decline, a booking whose timeout already passed ends the mode. Otherwise the end tap
        /// is cleared and the user picks a new end, keeping the start.
        /// </summary>
        private void UserChoseNotToAddAvailability(Object sender, DialogClickEventArgs e)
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

                LoadDataForDay();
            }
            catch (Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(6756, "A problem occurred in DiaryDayActivity.UserChoseNotToAddAvailability", ex, Aldator.Connect.JobLibrary.AlertType.TechnicalAlert);
            }
        }

        /// <summary>
        /// Checks the tapped time against the free times for the displayed day and asks for
        /// confirmation. The job's ID, first period duration and original time are passed to
        /// GetValidTimesForADay, and the rounded time is stored for RescheduleThreaded.
        /// </summary>
        private void ProcessRescheduleClick()
        {
            try
            {
                if (m_clickedDT != null)
                {
                    DateTime addJobDT = m_clickedDT.Value.RoundDateTime(15);

                    var availableTimes = DataContainer.GetValidTimesForADay(m_displayedDate, DataContainer.RescheduleData.JobID, DataContainer.RescheduleData.Periods[0].Duration, DataContainer.RescheduleData.Periods[0].OriginalScheduledDT);

                    if (!availableTimes.Contains(addJobDT.TimeOfDay))
                    {
                        Toast.MakeText(this, "The time you have chosen clashes or overlaps with another event. Please choose another time.", ToastLength.Long).Show();
                    }
                    else
                    {
                        m_clickedDT = addJobDT;

                        // The confirmation names the new time and the date in dd/MM/yyyy form.
                        string message = "Are you sure you want to move this job to " + ReschedulePeriodListAdapter.GetTimespanString(addJobDT.TimeOfDay) + " on " + addJobDT.ToString(@"dd/MM/yyyy") + "?";

                        m_originalOrientation = RequestedOrientation;
                        RequestedOrientation = ViewSupport.GetOrientation(this);
                        // IsDialogDisplayed marks that the reschedule confirmation is on screen;
                        // UserChoseNotToRescheduleJob clears it.
                        DataContainer.RescheduleData.IsDialogDisplayed = true;
                        AndroidDialogBox.ShowDialogBox(this, "Reschedule Job?", message, "Yes", "No", UserChoseToRescheduleJob, UserChoseNotToRescheduleJob);
                    }
                }
            }
            catch (Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(6736, "A problem occurred in ProcessRescheduleClick", ex, Aldator.Connect.JobLibrary.AlertType.TechnicalAlert);
            }
        }

        /// <summary>
        /// Restores the orientation. If the reschedule timeout passed while the dialog was open,
        /// reschedule mode ends here and the day redraws.
        /// </summary>
        private void UserChoseNotToRescheduleJob(Object sender, DialogClickEventArgs e)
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
                        LoadDataForDay();
                    }
                }
            }
            catch (Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(6758, "A problem occurred in DiaryDayActivity.UserChoseNotToRescheduleJob", ex, Aldator.Connect.JobLibrary.AlertType.TechnicalAlert);
            }
        }

        /// <summary>
        /// Moves the job on a worker thread so the server call does not block the UI.
        /// </summary>
        private void UserChoseToRescheduleJob(Object sender, DialogClickEventArgs e)
        {
            Thread t = new Thread(RescheduleThreaded);
            t.Start();
        }

        /// <summary>
        /// Uses the first period's original time and duration with the confirmed time; Rescheduler
        /// reports back through ReschedulerResults.
        /// </summary>
        private void RescheduleThreaded()
        {
            int jobID = DataContainer.RescheduleData.JobID;
            DateTime originalDT = DataContainer.RescheduleData.Periods[0].OriginalScheduledDT;
            int duration = DataContainer.RescheduleData.Periods[0].Duration;

            Aldator.ConnectMobile4.Diary.Management.Rescheduler resched = new Aldator.ConnectMobile4.Diary.Management.Rescheduler(jobID, originalDT, m_clickedDT.Value, duration, this);
            resched.Reschedule();
        }

        /// <summary>
        /// Runs the reschedule result on the UI thread. Non-empty feedback is shown; success hides
        /// the stop item, and the orientation is always restored.
        /// </summary>
        public void ReschedulerResults(string feedback, bool wasSuccessful)
        {
            RunOnUiThread(() =>
            {
                try
                {
                    if (feedback != null)
                    {
                        if (feedback != "")
                        {
                            Toast.MakeText(this, feedback, ToastLength.Long).Show();
                        }
                    }

                    if (wasSuccessful)
                    {
                        m_reschedulModeMenu.SetVisible(false);
                    }

                    RequestedOrientation = m_originalOrientation;
                }
                catch (Exception ex)
                {
                    Connect.Common.AlertHandler.SendAlert(6738, "A problem occurred in DiaryDayActivity.ReschedulerResults", ex, Aldator.Connect.JobLibrary.AlertType.TechnicalAlert);
                }
            });
        }

        /// <summary>
        /// Converts a tap's y position to a time in the displayed range. For an event view inside
        /// the events column, its Top is added because y is relative to that view; other views use
        /// y as is. For example, with a start of 08:00, 240 pixels per hour, a view top of 600 and
        /// y 90, the total is 690, giving 2 hours plus 210/240 of 60 minutes, truncated to 52, so
        /// 10:52.
        /// </summary>
        private DateTime GetTimeOfClick(float y, View v)
        {
            DateTime timeOfClick = m_startOfDay;
            
            int pixelsToUse = (int)y;

            if(m_eventsLayout.IndexOfChild(v) != -1)
            {
                pixelsToUse += v.Top;
            }

            int hoursToAdd = (int)(pixelsToUse / m_noPixelsPerHour);
            int minutesToAdd = (int)(((float)(pixelsToUse % m_noPixelsPerHour) / (float)m_noPixelsPerHour) * (float)60);

            return timeOfClick.AddHours(hoursToAdd).AddMinutes(minutesToAdd);
        }

        /// <summary>
        /// Returns the job ID tag of a tapped job view, or -1 for the arrows and every other view.
        /// </summary>
        private int GetJobIDFromClickedView(View v)
        {
            var retID = -1;

            if (v.Id != Resource.Id.prevDay && v.Id != Resource.Id.nextDay)
            {
                if (v is TextView)
                {
                    TextView textClicked = (TextView)v;

                    var j = textClicked.GetTag(Resource.String.diaryTextJobId);
                    if (j != null)
                    {
                        retID = ((string)j).ToInt();
                    }
                }
            }
            return retID;
        }

        /// <summary>
        /// Returns the start tag of a tapped job view, or the default DateTime when there is none.
        /// </summary>
        private DateTime GetJobDTFromClickedView(View v)
        {
            DateTime retDT = new DateTime();
            if (v.Id != Resource.Id.prevDay && v.Id != Resource.Id.nextDay)
            {
                if (v is TextView)
                {
                    TextView textClicked = (TextView)v;

                    var j = textClicked.GetTag(Resource.String.diaryTextStart);
                    if (j != null)
                    {
                        retDT = ((string)j).ToDateTime();
                    }
                }
            }
            return retDT;
        }

        /// <summary>
        /// After layout, limits each event's text to the number of whole lines its height can hold,
        /// with at least one, so text is not drawn past the view. Views with empty text, such as
        /// fillers, are skipped.
        /// </summary>
        private void CheckTextIsVisible()
        {
            for(int i = 0; i < m_eventsLayout.ChildCount; i++)
            {
                var v = m_eventsLayout.GetChildAt(i);
                if(v is TextView)
                {
                    TextView tv = (TextView)v;
                    if (tv.Text != "") //only for events
                    {
                        TextPaint tp = tv.Paint;
                        var heightOfText = CalculateTextHeight(tp.GetFontMetrics());
                        int estNumLines = (int)((float)v.Height / heightOfText);
                        if (estNumLines < 1)
                        {
                            estNumLines = 1;
                        }
                        tv.SetMaxLines(estNumLines);
                    }                    
                }
            }
        }

        /// <summary>
        /// Font metric Top is negative above the baseline and Bottom is positive below it, so the
        /// difference is the full line height; for example, -40 and 10 give 50.
        /// </summary>
        private float CalculateTextHeight(Paint.FontMetrics fm)
        {
            return fm.Bottom - fm.Top;
        }

        /// <summary>
        /// Reads the day saved by StoreCurrentDay; a missing or empty value falls back to today.
        /// </summary>
        private DateTime GetPreviousDay()
        {
            string date = PreferenceManager.GetDefaultSharedPreferences(this).GetString("ViewedDay", null);
            if (date != null && date != "")
            {
                return date.ToDateTime();
            }

            return TConverting.GetCurrentDT().Date;
        }

        /// <summary>
        /// Saved as DisplayedDate.ToString() and parsed back by ToDateTime in GetPreviousDay.
        /// </summary>
        private void StoreCurrentDay()
        {
            var editor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
            editor.PutString("ViewedDay", DisplayedDate.ToString());
            editor.Commit();
        }

        /// <summary>
        /// An hour row that draws a red current-time line when it is the current hour on the
        /// current date.
        /// </summary>
        private class DrawView : TextView
        {
            public DrawView(Context context) : base(context)
            {

            }

            private int m_width, m_height, m_hour;
            private DateTime m_dt, m_diaryDate;
            private bool m_isDayValid;

            public DrawView(Context context, int width, int height, int hour, DateTime dt, DateTime diaryDate) : this(context)
            {
                m_width = width;
                m_height = height;
                m_hour = hour;
                m_dt = dt;
                m_diaryDate = diaryDate;
                // The line can only appear when the diary date is the date of the supplied time.
                m_isDayValid = m_diaryDate.Date == dt.Date;
            }

            protected override void OnDraw(Canvas canvas)
            {
                base.OnDraw(canvas);
                if (m_isDayValid && m_dt.Hour == m_hour)
                {
                    // The line's height follows the minutes; for example, 10:45 in a 240 pixel row
                    // is 0.75 × 240 = 180 pixels down.
                    float fraction = (float)m_dt.Minute / (float)60;
                    int yCoord = (int)(m_height * fraction);

                    Paint paint = new Paint();
                    paint.StrokeWidth = 10;
                    paint.Color = Android.Graphics.Color.Red;
                    canvas.DrawLine(0, yCoord, m_width, yCoord, paint);
                }
            }
        }

        /// <summary>
        /// Brief tap feedback: a DiaryTextView gets the touch point as its circle position and is
        /// redrawn, and any other view turns grey. After the pause, Revert runs on the activity.
        /// </summary>
        private class ShowViewClicked
        {
            View m_view;
            Android.App.Activity m_activity;
            /// <summary>
            /// The background saved before greying, so Revert can put it back.
            /// </summary>
            Drawable m_oldDrawable;
            float m_x, m_y;
            public ShowViewClicked(View view, Android.App.Activity activity, float x, float y)
            {
                m_view = view;
                m_activity = activity;
                m_x = x;
                m_y = y;
            }

            public void ShowClicked(int msPause)
            {
                m_oldDrawable = m_view.Background;

                if (m_view is DiaryTextView)
                {
                    DiaryTextView dtv = (DiaryTextView)m_view;

                    dtv.CircleX = m_x;
                    dtv.CircleY = m_y;

                    dtv.Invalidate();
                }
                else
                {
                    m_view.SetBackgroundColor(Color.Gray);
                }

                Aldator.Common.Pause pause = new Aldator.Common.Pause(msPause, Revert, m_activity);
                pause.PauseOnAnotherThread();
            }

            /// <summary>
            /// Restores the saved background for plain views; a DiaryTextView is only asked to
            /// redraw.
            /// </summary>
            public void Revert()
            {
                if (m_view is DiaryTextView)
                {
                    m_view.Invalidate();
                }
                else
                {
                    m_view.Background = m_oldDrawable;
                }
            }
        }
    }
}
