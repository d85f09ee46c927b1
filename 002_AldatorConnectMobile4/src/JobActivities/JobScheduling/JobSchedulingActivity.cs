/*
 * Lets the user pick a future time slot for a new visit to a job, then returns the slot's start
 * and the duration to the calling screen. JobSchedulingManager supplies the slots, using a slot
 * mode read from settings, for a span from tomorrow through the number of weeks chosen. Changing
 * either the duration or the weeks spinner rebuilds the list and clears the selection.
 * JobSchedulingAdapter draws each slot as a day, date and time range. It shares the highlighted
 * row with the activity through HighlightedIndex and the public m_previouslyHighlightedView field,
 * with view tags "Y" and "N" marking highlighted rows. A confirm dialog returns Ok with "startdt"
 * and "duration", and the back key asks before returning Canceled.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.OS;
using Android.Widget;
using Aldator.Connect.JobLibrary.JobData.JobScheduling;
using Android.Graphics;
using Aldator.Common;
using Android.Views;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.JobActivities;
using Android.Content;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.JobActivities.JobScheduling
{
    [Activity(Label="Schedule a Job")]			
    public class JobSchedulingActivity : BaseListActivity
    {
        /// <summary>
        /// The number of weeks ahead to search, from 1 to 7, set by the weeks spinner.
        /// </summary>
        int m_noWeek = 1;
        /// <summary>
        /// The duration in minutes, taken from the "duration" extra (default 60) and then from the
        /// duration spinner.
        /// </summary>
        int m_duration;
        string m_jobTitle;
        JobSchedulingSlotList m_slotList;
        /// <summary>
        /// GetSlotMode in OnCreate replaces this default before the first list is built.
        /// </summary>
        JobSchedulingSlotMode m_slotMode = JobSchedulingSlotMode.Max;
        JobSchedulingSlot m_selectedItem;
        Spinner m_durationSpinner;
        Spinner m_noWeeksSpinner;
        JobSchedulingAdapter m_adapter;

        /// <summary>
        /// Public so the adapter can record the row it painted gray while drawing, which lets
        /// HighlightView repaint that row white later.
        /// </summary>
        public LinearLayout m_previouslyHighlightedView;

        List<string> m_noWeeks;
        List<string> m_durations;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.JobSchedulingLayout);

            m_duration = Intent.GetIntExtra("duration",60);
            m_jobTitle = Intent.GetStringExtra("jobtitle");
            Title = "Reschedule " + m_jobTitle;

            SetUpDurationSpinner();
            SetUpNoWeeksSpinner();

            // Must come before Refresh, because GetData builds the manager with m_slotMode.
            GetSlotMode();
            Refresh();

            ListView.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(ListView_ItemClick);

            Button button = FindViewById<Button>(Resource.Id.jobSchedulingSelectSlotButton);
            button.Click +=new EventHandler(button_Click);

            // Delayed by 100 ms so ResizeSpinners reads widths after the layout has been measured.
            Pause p = new Pause(100, new Pause.CallBack(ResizeSpinners), this);
            p.PauseOnAnotherThread();            
        }

        private void GetSlotMode()
        {
            // Only a stored value of 2 selects Min; every other value gives Max.
            int intMode = Connect.Common.Settings.GetSettings("GetSlotMode").GetSettingValueInt("JobSchedulingSlotMode",(int)JobSchedulingSlotMode.MinPlusNoCallOuts);
            if (intMode == 2)
            {
                m_slotMode = JobSchedulingSlotMode.Min;
            }
            else
            {
                m_slotMode = JobSchedulingSlotMode.Max;
            }
        }

        private void button_Click(object sender, EventArgs e)
        {
            if (m_selectedItem == null)
            {
                Toast.MakeText(this, "You must choose a slot!", ToastLength.Short).Show();
                return;
            }
            // The dialog shows the slot start as day, short month and 24-hour time.
            AndroidDialogBox.ShowDialogBox(this, "Reschedule Job?", "Are you sure you want to create a visit at " + m_selectedItem.StartDT.ToString("dd MMM HH:mm") + "?", "Yes", "No", UserChoseToCreateVisit);
        }

        private void UserChoseToCreateVisit(object sender, DialogClickEventArgs e)
        {
            Intent intent = new Intent();
            Bundle bundle = new Bundle();
            // ToString with no format uses the current culture's default date format, so whoever
            // reads "startdt" must parse it in a compatible culture.
            bundle.PutString("startdt", m_selectedItem.StartDT.ToString());
            // Returns the duration spinner's current value, or the incoming extra if the spinner
            // was never changed.
            bundle.PutInt("duration", GetSelectedDuration());
            intent.PutExtras(bundle);

            SetResult(Result.Ok, intent);

            Finish();
        }

        private int GetSelectedDuration()
        {
            return m_duration;
        }

        public override void OnBackPressed()
        {
            // Back never closes the screen directly; only choosing Yes in the dialog does.
            AndroidDialogBox.ShowDialogBox(this, "Exit?", "Are you sure you don't want to create another visit?", "Yes", "No", UserChoseNotToCreateVisit);
        }

        private void UserChoseNotToCreateVisit(object sender, DialogClickEventArgs e)
        {
            Intent intent = new Intent();

            SetResult(Result.Canceled, intent);

            Finish();
        }

        private void Refresh()
        {
            // Selection and highlight are cleared because the rebuilt list may hold different
            // slots at the same positions.
            m_previouslyHighlightedView = null;
            m_selectedItem = null;

            GetData();
            PopulateListView();
        }

        void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Positions in the ListView match m_slotList, because the adapter is built from that
            // same list.
            m_selectedItem = m_slotList[e.Position];
            HighlightView(e.View, e.Position);
        }

        private void HighlightView(View view, int position)
        {
            LinearLayout layout = (LinearLayout)view;
            // The adapter keeps the index so that rows redrawn while scrolling show the highlight
            // on the right slot.
            m_adapter.HighlightedIndex = position;

            // The row highlighted before is repainted white, so only one row is gray.
            if (m_previouslyHighlightedView != null)
            {
                m_previouslyHighlightedView.SetBackgroundColor(Color.White);
                view.Tag = "N";
                m_previouslyHighlightedView = null;
            }
            layout.SetBackgroundColor(Color.Gray);
            view.Tag = "Y";
            m_previouslyHighlightedView = layout;
        }

        private void PopulateListView()
        {
            m_adapter = new JobSchedulingAdapter(this, m_slotList);
            ListAdapter = m_adapter;
        }

        private void SetUpDurationSpinner()
        {
            m_durationSpinner = FindViewById<Spinner>(Resource.Id.jobSchedulingDurationSpinner);
            ViewSupport.AddBorderToView(m_durationSpinner, this);

            m_durations = new List<string>();
            // Yields 14 values: 30, 45 and so on up to 225; 240 is excluded.
            for (int i = 30; i < 240; i += 15)
            {
                m_durations.Add(i.ToString());
            }

            ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, m_durationSpinner, m_durations);
            adapter.TextGravity = GravityFlags.CenterHorizontal;
            m_durationSpinner.Adapter = adapter;
            // IndexOf finds the incoming duration only if it is a multiple of 15 from 30 to 225,
            // as the default 60 is.
            m_durationSpinner.SetSelection(m_durations.IndexOf(m_duration.ToString()));

            m_durationSpinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(m_durationSpinner_ItemSelected);
        }

        void m_durationSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            string duration = m_durations[e.Position];
            m_duration = duration.ToInt();

            Refresh();
        }

        private void SetUpNoWeeksSpinner()
        {
            m_noWeeksSpinner = FindViewById<Spinner>(Resource.Id.jobSchedulingNoWeeksSpinner);
            ViewSupport.AddBorderToView(m_noWeeksSpinner, this);

            m_noWeeks = new List<string>();
            // Offers 1 to 7 weeks, and 1 is selected first.
            for (int i = 1; i < 8; i++)
            {
                m_noWeeks.Add(i.ToString());
            }

            ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, m_noWeeksSpinner, m_noWeeks);
            adapter.TextGravity = GravityFlags.CenterHorizontal;
            m_noWeeksSpinner.Adapter = adapter;
            m_noWeeksSpinner.SetSelection(m_noWeeks.IndexOf("1"));

            m_noWeeksSpinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(m_noWeeksSpinner_ItemSelected);
        }

        void m_noWeeksSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            string noWeek = m_noWeeks[e.Position];
            m_noWeek = noWeek.ToInt();
            
            Refresh();
        }

        private void GetData()
        {
            JobSchedulingManager mgr = new JobSchedulingManager(m_slotMode);
            // The window runs from one day ahead to noWeek*7+1 days ahead; for example, 2 weeks
            // searches from 1 to 15 days out.
            m_slotList = mgr.GetSchedulingSlots(TConverting.GetCurrentDT().AddDays(1), TConverting.GetCurrentDT().AddDays((m_noWeek*7) + 1),m_duration);
        }

        private void ResizeSpinners()
        {
            TextView durationTextView = FindViewById<TextView>(Resource.Id.jobSchedulingDurationTextTextView);
            TextView noWeeksTextView = FindViewById<TextView>(Resource.Id.jobSchedulingNoWeeksTextView);
            RelativeLayout topLayout = FindViewById<RelativeLayout>(Resource.Id.jobSchedulingTopLayout);

            // Each spinner gets 75% of the width left beside its label: for example, an 800 px
            // layout and a 200 px label give 450 px.
            int durationSpinnerWidth = (int)((topLayout.Width - durationTextView.Width) * 0.75f);
            int noWeeksSpinnerWidth = (int)((topLayout.Width - noWeeksTextView.Width) * 0.75f);

            LinearLayout.LayoutParams parameters = new LinearLayout.LayoutParams(durationSpinnerWidth, ViewGroup.LayoutParams.WrapContent);
            m_durationSpinner.LayoutParameters = parameters;

            parameters = new LinearLayout.LayoutParams(noWeeksSpinnerWidth, ViewGroup.LayoutParams.WrapContent);
            m_noWeeksSpinner.LayoutParameters = parameters;
        }
    }

    public class JobSchedulingAdapter : BaseAdapter<JobSchedulingSlot>
    {
        Activity m_context;
        JobSchedulingSlotList m_data;
        /// <summary>
        /// -1 means no row is highlighted; every Refresh builds a new adapter, so it starts at -1
        /// again.
        /// </summary>
        int m_highlightedIndex = -1;

        public int HighlightedIndex
        {
            set { m_highlightedIndex = value; }
        }

        public JobSchedulingAdapter(Activity context, JobSchedulingSlotList data)
            : base()
        {
            m_context = context;
            m_data = data;
        }

        public override JobSchedulingSlot this[int position]
        {
            get { return m_data[position]; }
        }

        public override int Count
        {
            get { return m_data.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            JobSchedulingSlot slot = m_data[position];
            LinearLayout view;
            bool showSeparator = true;

            // A new row is inflated when there is no recycled LinearLayout, and a separator is
            // then added to it.
            if ((convertView == null) || !(convertView is LinearLayout))
            {
                showSeparator = true;
                view = (LinearLayout)m_context.LayoutInflater.Inflate(Resource.Layout.JobSchedulingListItemLayout, parent, false);
            }
            else
            {
                view = (LinearLayout)convertView;
                // A recycled row tagged "Y" is not reused; a fresh row is inflated instead. Every
                // view returned below has a tag, so recycled views always have one.
                if (view.Tag.ToString() == "Y")
                {
                    showSeparator = true;
                    view = (LinearLayout)m_context.LayoutInflater.Inflate(Resource.Layout.JobSchedulingListItemLayout, parent, false);
                }
                else
                {
                    // A reused row tagged "N" already has its separator, so none is added again.
                    showSeparator = false;
                }
            }

            if (position == m_highlightedIndex)
            {
                view.SetBackgroundColor(Color.Gray);
                // Writes the activity's field so HighlightView can later repaint this row white;
                // the cast requires the context to be a JobSchedulingActivity.
                view.Tag = "Y";
                ((JobSchedulingActivity)m_context).m_previouslyHighlightedView = view;
            }
            else
            {
                view.SetBackgroundColor(Color.White);
                view.Tag = "N";
            }

            if (showSeparator)
            {
                View separator = VIEWFuncs.GetSeperator(m_context, Color.Black);
                view.AddView(separator);
            }

            TextView txtView = (TextView)view.FindViewById(Resource.Id.jobSchedulingListItemTextView);

            // Builds the short day name, then "dd MMM: HH:mm to HH:mm" from the slot's start and
            // stop.
            StringBuilder sb = new StringBuilder();
            sb.Append(GetShortDayOfWeek(slot.StartDT.DayOfWeek) + " ");
            sb.Append(slot.StartDT.ToString("dd MMM"));
            sb.Append(": ");
            sb.Append(slot.StartDT.ToString("HH:mm"));
            sb.Append(" to ");
            sb.Append(slot.StopDT.ToString("HH:mm"));

            txtView.SetText(sb.ToString(), TextView.BufferType.Normal);

            return view;
        }

        private string GetShortDayOfWeek(DayOfWeek day)
        {
            // The abbreviations differ in length ("Tues", "Thurs"); the default case is reached
            // only by a value outside the defined days.
            switch(day)
            {
                case DayOfWeek.Monday:
                    return "Mon";
                case DayOfWeek.Tuesday:
                    return "Tues";
                case DayOfWeek.Wednesday:
                    return "Wed";
                case DayOfWeek.Thursday:
                    return "Thurs";
                case DayOfWeek.Friday:
                    return "Fri";
                case DayOfWeek.Saturday:
                    return "Sat";
                case DayOfWeek.Sunday:
                    return "Sun";
                default:
                    throw new ArgumentException("Unrecognised day of week: " + day.ToString());
            }
        }
    }
}
