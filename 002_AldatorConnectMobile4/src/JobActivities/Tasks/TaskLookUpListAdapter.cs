/*
 * Binds the filtered task list to the lookup screen's rows. Each row shows the description
 * followed by the code in blue, with a separator under it. At most one row is highlighted gray:
 * the owning TaskLookup sets HighlightedIndex when a row is clicked, and GetView repaints that row
 * whenever it is rebuilt. GetView also hands that row back to the activity through its
 * m_previouslyHighlightedView field. Each row's Tag holds "Y" or "N" to record whether it was last
 * drawn highlighted.
 */
using Android.App;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Aldator.Common;


namespace Aldator.ConnectMobile4.JobActivities.Tasks
{


    public class TaskLookUpListAdapter : BaseAdapter<TaskLookUpItem>
    {

        private Activity context;
        public List<TaskLookUpItem> Tasks;
        private TaskLookup m_parentActivity;


        public TaskLookUpListAdapter(Activity context, List<TaskLookUpItem> tasks, int positionToHighlight)
            : this(context, tasks)
        {
            m_posToHighlight = positionToHighlight;
        }
        private int m_posToHighlight = -1;
        /// <summary>
        /// -1 matches no position, so no row is highlighted until HighlightedIndex is set.
        /// </summary>
        private int m_highlightedIndex = -1;

        /// <summary>
        /// The context must be the TaskLookup activity itself, because the cast to TaskLookup
        /// throws for any other activity.
        /// </summary>
        public TaskLookUpListAdapter(Activity context, List<TaskLookUpItem> tasks)
        {
            this.context = context;
            this.Tasks = tasks;
            this.m_parentActivity = (TaskLookup)context;
        }
        public override int Count
        {
            get { return this.Tasks.Count; }
        }

        public override TaskLookUpItem this[int position]
        {
            get { return this.Tasks[position]; }
        }


        public int HighlightedIndex {
            set {
                this.m_highlightedIndex = value;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            TaskLookUpItem item = this.Tasks[position];

            LinearLayout view;
            bool wasReused = false;

            // A recycled row that was last drawn highlighted is thrown away and a fresh one is
            // inflated. Only freshly inflated rows get the separator added below, so a reused row
            // keeps the one it already has and never gains a second.
            if (convertView == null || !(convertView is LinearLayout))
            {
                wasReused = false;
                view = (LinearLayout)context.LayoutInflater.Inflate(Resource.Layout.TaskLookUpListItem, parent, false);
            }
            else
            {
                view = (LinearLayout)convertView;

                if (view.Tag.ToString() == "Y")
                {
                    //reused was previously highlighted
                    wasReused = false;
                    view = (LinearLayout)context.LayoutInflater.Inflate(Resource.Layout.TaskLookUpListItem, parent, false);
                }
                else
                {
                    wasReused = true;
                }

            }

            if (position == m_highlightedIndex)
            {
                view.SetBackgroundColor(Color.Gray);
                view.Tag = "Y";
                m_parentActivity.m_previouslyHighlightedView = view;
            }
            else
            {
                //un-highlighted it. 
                view.SetBackgroundColor(Color.White);
                view.Tag = "N";
            }

            if (wasReused == false)
            {
                LinearLayout itemsLayout = (LinearLayout)view.FindViewById(Resource.Id.taskItemsLayout);
                itemsLayout.AddView(VIEWFuncs.GetSeperator(this.context, Color.Black));
            }


            //Apply Color Formatting for the Description: fields
            SpannableStringBuilder builder = new SpannableStringBuilder();
            TextView tDescription = (TextView)view.FindViewById(Resource.Id.taskDescription);
            string descriptionTitle = item.Description + " - ";
            string taskCode = item.Code;           
            builder.Append(descriptionTitle);
            builder.Append(taskCode);


            //Change task code to Blue
            var foregroundSpan3 = new ForegroundColorSpan(Color.Blue);
            // The span starts right after " - " and runs to the end, so it colors only the code.
            // For description "Paint" and code "P01" the text is "Paint - P01", and characters 8
            // to 11 turn blue.
            builder.SetSpan(foregroundSpan3, descriptionTitle.Length, builder.Length(), SpanTypes.ExclusiveExclusive);
   
            tDescription.SetText(builder, TextView.BufferType.Spannable);
            
            return view;

        }

        /// <summary>
        /// Ids are plain positions, so they change whenever the list is refiltered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
    }

}
