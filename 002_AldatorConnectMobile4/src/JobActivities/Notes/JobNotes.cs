/*
 * Shows a job's notes newest first and lets the user add a note. Each OnResume loads the notes for
 * the job and its project, merges them with NotesManager.ConsolidateForDisplay, sorts them by
 * EnteredDT descending and wraps each in a prebuilt JobNoteItem view. "Add" opens
 * SimpleTextInputActivity; an OK result with request code 1 hands the typed text to
 * NotesManager.ProcessHHAddedNote and rebuilds the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.Notes;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.JobActivities.Notes
{
    /// <summary>
    /// The items are already views, so GetView ignores convertView and returns the stored item for
    /// each position.
    /// </summary>
    public class JobNoteListAdapter : BaseAdapter<JobNoteItem>
    {
        private Activity context;
        public List<JobNoteItem> Items;

        public JobNoteListAdapter(Activity context, List<JobNoteItem> items)
        {
            this.context = context;
            this.Items = items;
        }

        public override int Count
        {
            get
            {
                return Items.Count;
            }
        }

        public override JobNoteItem this[int position]
        {
            get
            {
                return Items[position];
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return Items[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }
    }

    [Activity(Label = "Job Notes")]
    public class JobNoteViewer : BaseListActivity
    {
        private NoteList m_Notes;
        private int m_jobID;
        private int m_projectID;

        protected override void OnCreate(Bundle bundle)
        {            
            base.OnCreate(bundle);           

            SetContentView(Resource.Layout.jobnoteviewer);

            // Defaults to job 0 when the intent has no "jobid" extra.
            m_jobID = Intent.GetIntExtra("jobid", 0);

            JobDetails details = JobDetails.GetJobDetails(m_jobID);
            
            // The project ID stays 0 when no job details are found, and that 0 is passed to
            // LoadNotesForAJob.
            if(details!=null)
            {
                m_projectID = details.ProjectID;
            }
        }

        /// <summary>
        /// Called from OnResume, so the list is rebuilt whenever the activity returns to the
        /// foreground.
        /// </summary>
        private void PopulateData()
        {
            m_Notes = NoteList.LoadNotesForAJob(m_jobID, m_projectID);
            m_Notes = new NoteList(NotesManager.ConsolidateForDisplay(m_Notes).OrderByDescending(d => d.EnteredDT));
            if (m_Notes == null)
            {
                Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
                Log.WriteLog("There was a problem with the [" + ComponentName + "] data in the method [" + System.Reflection.MethodBase.GetCurrentMethod().Name + "]", ELogType.Exception);
                Finish();
                return;
            }
            List<JobNoteItem> items = GetListViewItems();

            JobNoteListAdapter adapter = new JobNoteListAdapter(this, items);

            ListAdapter = adapter;
        }

        private List<JobNoteItem> GetListViewItems()
        {
            List<JobNoteItem> items = new List<JobNoteItem>();

            JobNoteItem item;
            for (int count = 0; count < m_Notes.Count; count++)
            {
                item = new JobNoteItem(this, m_Notes[count]);
                items.Add(item);
            }

            return items;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add("Add").SetShowAsAction(ShowAsAction.Always);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            // Items are matched by title text, so this case must match the string added in
            // OnCreateOptionsMenu.
            switch (item.TitleFormatted.ToString())
            {
                case "Add":
                    AddNote();
                    break;
            }

            return base.OnMenuItemSelected(featureId, item);
        }
        
        private void AddNote()
        {
            Intent intent = new Intent();
            intent.SetClass(this, typeof(SimpleTextInputActivity));
            Bundle extras = new Bundle();
            extras.PutString("title", "Enter Note");
            extras.PutString("prompt", "Please enter a note:");
            // The input starts empty; request code 1 is what OnActivityResult checks for.
            extras.PutString("text", "");
            intent.PutExtras(extras);
            StartActivityForResult(intent, 1);
        }

        protected override void OnResume()
        {
            base.OnResume();

            PopulateData();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok && requestCode == 1)
            {
                NotesManager.ProcessHHAddedNote(data.GetStringExtra("text"),m_jobID);
                PopulateData();
            }
        }
    }

    /// <summary>
    /// The header line shows the author and time in 20 sp, and the body shows the note text in 15
    /// sp.
    /// </summary>
    public class JobNoteItem : LinearLayout
    {
        public JobNoteItem(Context context, Note note)
            : base(context)
        {
            this.Orientation = Orientation.Vertical;
            this.SetBackgroundColor(Android.Graphics.Color.White);

            LinearLayout internalLayout = new LinearLayout(context);
            internalLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            internalLayout.Orientation = Orientation.Vertical;

            this.AddView(internalLayout);

            // Notes entered as "oldserver" get the generic header "Recently added:" instead of an
            // author and time.
            if (note.Enteredby != "oldserver")
            {
                string user;

                // The current user's own notes say "You"; other authors are shown by the full name
                // ConnectUser finds.
                if (note.Enteredby == TSetupBase.User.UserID)
                {
                    user = "You";
                }
                else
                {
                    user = ConnectUser.GetFullName(note.Enteredby);
                }

                internalLayout.AddView(GetTextView(user + ", " + note.EnteredDT.ToString("dd MMM HH:mm"), context, 20));
            }
            else
            {
                internalLayout.AddView(GetTextView("Recently added:", context, 20));
            }

            internalLayout.AddView(GetTextView(note.NoteText, context, 15));
        }

        /// <summary>
        /// Builds black, left-aligned text that fills the width and sizes its height to the text,
        /// with the size given in sp.
        /// </summary>
        private TextView GetTextView(string text, Context context, int textSize)
        {
            TextView textView = new TextView(context);
            textView.Text = text;
            textView.SetTextColor(Color.Black);
            textView.SetTextSize(Android.Util.ComplexUnitType.Sp, textSize);
            textView.Gravity = GravityFlags.Left;
            textView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            return textView;
        }
    }
}
