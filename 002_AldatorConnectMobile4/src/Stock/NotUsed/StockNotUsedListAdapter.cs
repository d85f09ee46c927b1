/*
 * Builds one vertical row per part for a list, showing a quantity with the item code, then the
 * description, the job title with its number, and a separator. The isReturn flag chosen at
 * construction decides which quantity is shown and whether a supplier line is added. The caller
 * marks rows through HighlightYellowIndices, HighlightRedIndex and HighlightRow, and GetView reads
 * these marks each time it draws a row.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;
using Aldator.Common;
using Android.Graphics;

namespace Aldator.ConnectMobile4.Stock.NotUsed
{
    public class StockNotUsedListAdapter : BaseAdapter<PartNotUsed>
    {
        Context m_context;
        public PartNotUsedList Items;
        List<int> m_highlightYellowIndices = new List<int>();
        /// <summary>
        /// -1 marks no row as red, because list positions start at 0.
        /// </summary>
        int m_highlightRedIndex = -1;
        /// <summary>
        /// When true, rows show QtyToReturn and a supplier line. When false, they show the quantity
        /// still to assign minus TempQtyUsed, with no supplier line.
        /// </summary>
        bool m_isReturn;

        public List<int> HighlightYellowIndices
        {
            get
            {
                return m_highlightYellowIndices;
            }
            set
            {
                m_highlightYellowIndices = value;
            }
        }

        public int HighlightRedIndex
        {
            get
            {
                return m_highlightRedIndex;
            }
            set
            {
                m_highlightRedIndex = value;
            }
        }

        /// <summary>
        /// Constructor for the adapter.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="data"></param>
        /// <param name="isReturn"></param>
        public StockNotUsedListAdapter(Context context, PartNotUsedList data, bool isReturn)
        {
            m_context = context;
            Items = data;
            m_isReturn = isReturn;
        }

        public override int Count
        {
            get
            {
                // Count and the indexer read Items directly, so rows follow whatever list Items
                // holds at drawing time.
                return Items.Count;
            }
        }

        public override PartNotUsed this[int position]
        {
            get
            {
                return Items[position];
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            PartNotUsed data = Items[position];

            LinearLayout layout1 = new LinearLayout(m_context);
            layout1.Orientation = Orientation.Vertical;
            layout1.SetBackgroundColor(Color.White);

            if (m_isReturn)
            {
                layout1.AddView(GetTextView(data.QuantityData.QtyToReturn.ToString("0.00") + " * " + data.ItemData.Code, m_context, 18));
            }
            else
            {
                // For example, with 5 still to assign and a TempQtyUsed of 2, the line reads "3.00
                // * " followed by the code.
                layout1.AddView(GetTextView((data.QuantityData.GetQuantityStillToAssign() - data.QuantityData.TempQtyUsed).ToString("0.00") + " * " + data.ItemData.Code, m_context, 18));
            }
            layout1.AddView(GetTextView((data.ItemData.Description), m_context, 18));
            if (m_isReturn)
            {
                layout1.AddView(GetTextView((data.ItemData.Supplier + " (ref: " + data.ItemData.SupplierRef + ")"), m_context, 18));
            }
            layout1.AddView(GetTextView((data.JobData.JobTitle + " (" + data.JobData.JobNo + ")"), m_context, 18));
            layout1.AddView(VIEWFuncs.GetSeperator(m_context, Android.Graphics.Color.Black));

            // Red is checked first, so a row that is both red and yellow shows red.
            if (position == HighlightRedIndex)
            {
                layout1.SetBackgroundColor(Android.Graphics.Color.Red);
            }
            else if (HighlightYellowIndices.Contains(position))
            {
                layout1.SetBackgroundColor(Android.Graphics.Color.Yellow);
            }

            return layout1;
        }

        public override long GetItemId(int position)
        {
            // The id is just the position, so ids shift when items are removed from Items.
            return position;
        }

        private TextView GetTextView(string text, Context context, int textSize)
        {
            TextView text1 = new TextView(context);
            text1.Text = text;
            text1.SetTextColor(Android.Graphics.Color.Black);
            text1.SetTextSize(Android.Util.ComplexUnitType.Sp, textSize);
            return text1;
        }

        /// <summary>
        /// Called by the parent to halgiht a row
        /// </summary>
        /// <param name="pos"></param>
        public void HighlightRow(int pos)
        {
            // The guard keeps an index from being listed twice. NotifyDataSetChanged then redraws
            // the rows so the new colour appears.
            if (!HighlightYellowIndices.Contains(pos))
            {
                HighlightYellowIndices.Add(pos);
            }            
            NotifyDataSetChanged();
        }
    }
}
