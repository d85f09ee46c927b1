/*
 * Adapts pending ConnectMessage objects for a list view, with one row per message showing its
 * display command, its creation time and, when present, its job id. It shares the
 * connect_sync_queue_entry row layout with the pending files list. QueueIds is stored next to
 * Messages, but Count, the indexer and GetView read only Messages.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using Aldator.Connect.Common.ServerCommunication;
using Android.Graphics;

namespace Aldator.ConnectMobile4.Support
{
    public class PendingMessagesListAdapter : BaseAdapter<ConnectMessage> 
    {
        Activity context;
        public List<ConnectMessage> Messages;
        public List<int> QueueIds;

        public PendingMessagesListAdapter(Activity context, List<ConnectMessage> messages, List<int> queueIds)
        {
            this.context = context;
            Messages = messages;
            QueueIds = queueIds;
        }

        public override int Count
        {
            get 
            {
                return Messages.Count;
            }
        }

        public override ConnectMessage this[int position]
        {
            get 
            {
                return Messages[position];
            }
        }

        /// <summary>
        /// Inflates a new row on every call instead of reusing convertView, so exactly one
        /// separator is appended to each row.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ConnectMessage message;

            // Get the message
            message = Messages[position];

            // I dislike caching or re-using, because too easy to make mistakes
            View view = context.LayoutInflater.Inflate(Resource.Layout.connect_sync_queue_entry, parent, false);

            // Set the command, datetime, and JobID
            TextView commandTextView = view.FindViewById(Resource.Id.textViewCommand) as TextView;
            string sDetails = message.CHeader.CCommandList.GetDisplayCommand();
            commandTextView.SetText(sDetails, TextView.BufferType.Normal);

            // Set the message date plus Job ID
            TextView jobInforTextView = view.FindViewById(Resource.Id.textViewJobInfo) as TextView;
            // The time shows as day, short month name and 24-hour clock, with no year.
            sDetails = "Created at: " + message.CHeader.MessageDT.ToString("dd MMM HH:mm");
            // An empty JobID or "0" adds nothing to the line. A JobID of 42 appends ", Job ID:
            // 42".
            if (message.CHeader.CCommandList.JobID != "" && message.CHeader.CCommandList.JobID != "0")
                sDetails += ", Job ID: " + message.CHeader.CCommandList.JobID;
            jobInforTextView.SetText(sDetails, TextView.BufferType.Normal);

            // Add a seperator at the bottom
            LinearLayout layout = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutJobCommandTable);
            layout.AddView(Aldator.Common.VIEWFuncs.GetSeperator(context, Color.Black));

            return view;
        }

        public override long GetItemId(int position)
        {
            // The row id is simply the position, so it is not stable when the list changes.
            return position;
        }
    }
}
