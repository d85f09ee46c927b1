/*
 * Adapts a list of FileQueueData entries for an Android list view, with one row per queued file
 * showing its name and size. The adapter holds the list by reference in the public Files field.
 * Count and the indexer therefore reflect whatever that list contains when the view asks.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Graphics;

namespace Aldator.ConnectMobile4.Support
{
    public class PendingFilesListAdapter : BaseAdapter<FileQueueData> 
    {
        Activity context;
        public List<FileQueueData> Files;

        public PendingFilesListAdapter(Activity context, List<FileQueueData> files)
        {
            this.context = context;
            Files = files;
        }

        public override int Count
        {
            get { return Files.Count; }
        }

        public override FileQueueData this[int position]
        {
            get { return Files[position]; }
        }

        /// <summary>
        /// Each call inflates a fresh row and ignores convertView. Because of that, the separator
        /// appended below is the only one in each row, where a reused view would gain another
        /// separator on every call.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            FileQueueData file;

            // Get the file details
            file = Files[position];

            // I dislike caching or re-using, because too easy to make mistakes
            View view = context.LayoutInflater.Inflate(Resource.Layout.connect_sync_queue_entry, parent, false);

            // Set the file name
            TextView commandTextView = view.FindViewById(Resource.Id.textViewCommand) as TextView;
            string sDetails = "FileName: " + file.FileName;
            commandTextView.SetText(sDetails, TextView.BufferType.Normal);

            // Set the file size
            TextView jobInforTextView = view.FindViewById(Resource.Id.textViewJobInfo) as TextView;
            // FileSize is printed as stored under a KB label, and no unit conversion happens here.
            sDetails = "File Size (KB): " + file.FileSize.ToString();
            jobInforTextView.SetText(sDetails, TextView.BufferType.Normal);

            // Add a seperator at the bottom
            LinearLayout layout = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutJobCommandTable);
            layout.AddView(Aldator.Common.VIEWFuncs.GetSeperator(context, Color.Black));

            return view;
        }

        public override long GetItemId(int position)
        {
            // The position doubles as the id, so ids shift whenever entries are inserted or
            // removed.
            return position;
        }
    }
}
