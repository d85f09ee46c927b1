/*
 * Activity that lists jobs whose unused parts can be dropped off at the depot (Transfer mode) or
 * collected after a transfer (PickUpAfterTransfer mode), with the mode taken from the intent's
 * "mode" extra. PopulateData reads parts not used from the database, filters them by mode and by
 * IsPartSuitableForTransfer, groups them per job into JobAndPartsToTransfer rows and installs a
 * new adapter. Tapping a row records the selection, highlights it and lists its orders and parts
 * in the details view. The button asks for confirmation, passes the selected job to
 * StockTransferMethods and rebuilds the list. The activity and adapter share highlight state
 * through m_previouslyHighlightedView and the adapter's HighlightedIndex.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Graphics;
using Java.Lang;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;

using Aldator.Common;
using Aldator.ConnectMobile4.Support;


using Aldator.Connect.JobLibrary.Stock;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;
using Aldator.Connect.JobLibrary.Stock.Transfer;
using StringBuilder = System.Text.StringBuilder;


namespace Aldator.ConnectMobile4.Stock.Transfer
{
    [Activity(Label = "Stock Transfer")]
    public class StockTransfer : BaseListActivity
    {
        /// <summary>
        /// Public so the adapter can record the card it paints gray; HighlightView repaints this
        /// card white before highlighting another.
        /// </summary>
        public LinearLayout m_previouslyHighlightedView;

        private StockTransferFormMode m_mode = StockTransferFormMode.Transfer;
        public StockTransferFormMode Mode
        {
            get { return m_mode; }
            set
            {
                m_mode = value;
            }
        }

        private StockTransferListAdapter m_stockTransferListAdapter;
        private List<JobAndPartsToTransfer> m_data;
        /// <summary>
        /// -1 means no row is selected; both confirmation handlers do nothing in that state.
        /// </summary>
        private int m_selectedIndex = -1;
        private TextView m_detailsTextView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.TransferCardsList);

            // Transfer is passed as the fallback value when parsing the "mode" extra.
            Mode = (StockTransferFormMode)(Aldator.Common.TConverting.EnumParse(Intent.GetStringExtra("mode"), StockTransferFormMode.Transfer));
            m_detailsTextView = FindViewById<TextView>(Resource.Id.DetailsTV);
            m_detailsTextView.AddBorderToView(this);


            Button button = FindViewById<Button>(Resource.Id.okayButton);
            button.Click += new System.EventHandler(button_Click);

            // Only pick-up mode changes the title and button text; Transfer mode keeps the
            // layout's defaults.
            if (Mode == StockTransferFormMode.PickUpAfterTransfer)
            {
                this.Title = "Depot Pick Up";
                button.SetText("Collect", TextView.BufferType.Normal);
            }

            PopulateData();

            ListView.ItemClick += new System.EventHandler<AdapterView.ItemClickEventArgs>(ListView_ItemClick);
        }

        void button_Click(object sender, System.EventArgs e)
        {
            if (Mode == StockTransferFormMode.Transfer)
            {
                AndroidDialogBox.ShowDialogBox(this, "Confirm Drop Off",
                    "Please confirm you have returned the items to your depot.", "Yes", "No", UserChoseToDropOff);
            }
            else
            {
                AndroidDialogBox.ShowDialogBox(this, "Confirm Collection",
                    "Please confirm you have collected the items from your depot.", "Yes", "No", UserChoseToPickUp);
            }
        }

        void UserChoseToDropOff(object sender, DialogClickEventArgs e)
        {
            // Both confirmations check the index against the current data, because no row may
            // be selected, including after the list is rebuilt by an action.
            if (m_selectedIndex >= 0 && m_selectedIndex < m_data.Count)
            {
                ProcessDropOffForJob();
            }
        }

        void UserChoseToPickUp(object sender, DialogClickEventArgs e)
        {
            if (m_selectedIndex >= 0 && m_selectedIndex < m_data.Count)
            {
                ProcessCollectForJob();
            }
        }

        private void ProcessCollectForJob() 
        {
            // The collect is keyed by the job ID of the selected row.
            int jobId = m_data[m_selectedIndex].JobID;

            StockTransferMethods.ProcessCollectForJob(jobId);
            
            // Rebuilding from the database resets m_selectedIndex to -1, so confirming again
            // without a new tap does nothing.
            PopulateData();
            m_detailsTextView.SetText("", TextView.BufferType.Normal);
        }

        private void ProcessDropOffForJob()
        {
            PartNotUsedList partsToTransfer = m_data[m_selectedIndex].PartsToTransfer;

            //update locally, information will be sent to the server and applied when fresh data comes down to the pda
            //from the server
            StockTransferMethods.ProcessDropOffForJob(partsToTransfer);

            // As with a collect, the rebuilt list drops the selection and the details text is
            // cleared to match.
            PopulateData();
            m_detailsTextView.SetText("", TextView.BufferType.Normal);
        }

        void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The selected index is cleared whenever the list is rebuilt, so it always refers to
            // a row in the current data.
            m_selectedIndex = e.Position;
            HighlightView(e.View, e.Position);
            PopulateTextView();
        }

        private void HighlightView(View view, int position)
        {
            LinearLayout layout = (LinearLayout)view;

            // Storing the index lets the adapter paint this row gray again if its card is redrawn
            // after scrolling.
            m_stockTransferListAdapter.HighlightedIndex = position;
            // The previously highlighted card, whether set here or by the adapter, is repainted
            // white first so only one row shows as selected.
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

        private void PopulateTextView()
        {
            // An index outside the current data, including -1, just clears the details.
            if (m_selectedIndex < 0 || m_selectedIndex > m_data.Count - 1)
            {
                m_detailsTextView.SetText("", TextView.BufferType.Normal);
                return;
            }

            var task = m_data[m_selectedIndex];
            StringBuilder sb = new StringBuilder();

            // Order numbers are listed once each. For example, parts from orders 101, 101 and 102
            // give "Orders 101, 102", while a single order gives "Order 101", followed by a line
            // break.
            List<string> orderNos = task.PartsToTransfer.Select(p => p.IdentityData.OrderNo).Distinct().ToList();
            sb.Append("Order" + (orderNos.Count == 1 ? "" : "s") + " ");
            for (int x = 0; x < orderNos.Count; x++)
            {
                sb.Append(orderNos[x]);
                if (x == orderNos.Count - 1)
                {
                    sb.Append(System.Environment.NewLine);
                }
                else
                {
                    sb.Append(", ");
                }
            }


            foreach (PartNotUsed p in task.PartsToTransfer)
            {
                // Each part gets its own line with the quantity still to assign and the
                // description, for example "2 * Filter".
                string detail = p.QuantityData.GetQuantityStillToAssign().ToString() + " * " + p.ItemData.Description + System.Environment.NewLine;
                sb.Append(detail);
            }

            m_detailsTextView.SetText(sb.ToString(), TextView.BufferType.Normal);
        }

        private void PopulateData()
        {
            PartNotUsedList partsNotUsed = new PartNotUsedList();
            partsNotUsed.PopulateFromDB();
            
            if (Mode == StockTransferFormMode.Transfer)
            {
                // Transfer mode keeps parts with nothing kept, scrapped or marked to return;
                // pick-up mode keeps parts flagged to be picked up after a transfer.
                partsNotUsed = new PartNotUsedList(partsNotUsed.Where(p => p.QuantityData.QtyKept == 0 && p.QuantityData.QtyScrapped == 0 && p.QuantityData.QtyToReturn == 0));
            }
            else
            {
                partsNotUsed = new PartNotUsedList(partsNotUsed.Where(p => p.OtherData.ToPickUpAfterTransfer));
            }


            // Distinct job IDs in first-seen order set the order of the rows.
            List<int> jobIDs = partsNotUsed.Select(p => p.JobData.JobID).Distinct().ToList();

            m_data = new List<JobAndPartsToTransfer>();
            // The selection is reset because the rows are about to be rebuilt and old indexes may
            // no longer match.
            m_selectedIndex = -1;

            foreach (int jobId in jobIDs)
            {
                PartNotUsedList notUsedForJob = new PartNotUsedList(partsNotUsed.Where(p => p.JobData.JobID == jobId));

                // Walking backwards lets RemoveAt drop unsuitable parts without shifting the items
                // still to be checked.
                for(int x = notUsedForJob.Count - 1; x >= 0; x--)
                {
                    if (!notUsedForJob[x].QuantityData.IsPartSuitableForTransfer())
                    {
                        notUsedForJob.RemoveAt(x);
                    }
                }
                
                // Jobs left with no suitable parts get no row; the job number and title come from
                // the first remaining part.
                if(notUsedForJob.Count > 0)
                {
                    JobAndPartsToTransfer jobToTransfer = new JobAndPartsToTransfer();
                    jobToTransfer.PartsToTransfer = notUsedForJob;
                    jobToTransfer.JobID = jobId;
                    jobToTransfer.JobNumber = notUsedForJob[0].JobData.JobNo;
                    jobToTransfer.JobDescription = notUsedForJob[0].JobData.JobTitle;
                    m_data.Add(jobToTransfer);
                }
            }

            // A new adapter starts with HighlightedIndex at -1, so no row is drawn gray after a
            // rebuild.
            m_stockTransferListAdapter = new StockTransferListAdapter(this, m_data);
            ListAdapter = m_stockTransferListAdapter;
        }
    }

    /// <summary>
    /// Draws one card per job, showing "Job: number - description" with the description in blue,
    /// and uses the same "Y"/"N" tag scheme as the stock-take list to keep highlighted cards from
    /// being recycled.
    /// </summary>
    class StockTransferListAdapter : BaseAdapter<JobAndPartsToTransfer>
    {
        Activity context;
        public List<JobAndPartsToTransfer> JobsAndParts;
        private int m_posToHighlight = -1;
        private int m_highlightedIndex = -1;
        private StockTransfer m_parentActivity;

        public StockTransferListAdapter(Activity context, List<JobAndPartsToTransfer> jobsAndParts, int positionToHighlight)
            : this(context, jobsAndParts)
        {
            m_posToHighlight = positionToHighlight;
        }

        public StockTransferListAdapter(Activity context, List<JobAndPartsToTransfer> jobsAndParts)
        {
            this.context = context;
            JobsAndParts = jobsAndParts;
            // The context must be a StockTransfer activity; any other Activity makes this cast
            // throw InvalidCastException.
            m_parentActivity = (StockTransfer)context;
        }

        public override int Count
        {
            get { return JobsAndParts.Count; }
        }

        public override JobAndPartsToTransfer this[int position]
        {
            get { return JobsAndParts[position]; }
        }

        public int HighlightedIndex
        {
            set { m_highlightedIndex = value; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            JobAndPartsToTransfer item = JobsAndParts[position];

            // Tracks whether the card came from recycling, which decides below whether a separator
            // is added.
            bool isReusing;

            LinearLayout view;
            if (convertView == null || !(convertView is LinearLayout))
            {
                isReusing = false;
                view = (LinearLayout)context.LayoutInflater.Inflate(Resource.Layout.TransferJobCard, parent, false);
            }
            else
            {
                view = (LinearLayout)convertView;
                // A recycled card tagged "Y" was the highlighted one, so a fresh card replaces it.
                if (view.Tag.ToString() == "Y")
                {
                    isReusing = false;
                    view = (LinearLayout)context.LayoutInflater.Inflate(Resource.Layout.TransferJobCard, parent, false);
                }
                else
                {
                    isReusing = true;
                }
            }

            if (position == m_highlightedIndex)
            {
                view.SetBackgroundColor(Color.Gray);
                view.Tag = "Y";
                // Tells the activity which card is gray, so its next HighlightView can repaint
                // this card white.
                m_parentActivity.m_previouslyHighlightedView = view;
            }
            else
            {
                view.SetBackgroundColor(Color.White);
                view.Tag = "N";
            }

            // Only freshly inflated cards get a separator, so recycled cards do not gather one
            // more each time they are drawn.
            if (!isReusing)
            {
                LinearLayout mainLayout = (LinearLayout)view.FindViewById<LinearLayout>(Resource.Id.TimeTracking_CardList_MainLayout);
                mainLayout.AddView(VIEWFuncs.GetSeperator(context, Color.Black));
            }

            SpannableStringBuilder spannable = new SpannableStringBuilder();
            TextView detailsTextView = (TextView)view.FindViewById(Resource.Id.DetailsTV);
            string part1 = "Job: " + item.JobNumber + " - ";
            string part2 = item.JobDescription;

            spannable.Append(part1);
            spannable.Append(part2);

            ForegroundColorSpan bluespan = new ForegroundColorSpan(Color.Blue);
            // The span starts where part1 ends, so only the description turns blue; with "Job: 42
            // - " (10 characters) it covers characters 10 to the end.
            spannable.SetSpan(bluespan, part1.Length, spannable.Length(), SpanTypes.InclusiveInclusive);

            detailsTextView.SetText(spannable, TextView.BufferType.Spannable);

            return view;
        }

        public override long GetItemId(int position)
        {
            return position;
        }
    }

    /// <summary>
    /// One list row: the job ID used by a collect, the number and title shown on the card, and the
    /// parts handled by a drop-off.
    /// </summary>
    public class JobAndPartsToTransfer
    {
        public PartNotUsedList PartsToTransfer;
        public int JobID;
        public string JobNumber;
        public string JobDescription;
    }
}
