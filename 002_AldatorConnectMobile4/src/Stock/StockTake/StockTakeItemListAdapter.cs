/*
 * Supplies the rows of a stock-take list, turning each item into a card with its description, code
 * and a quantity line whose form depends on the stock-take mode. The owning StockTakeItems
 * activity sets HighlightedIndex. When the highlighted row is drawn, it is painted gray, tagged
 * "Y" and stored in the activity's m_previouslyHighlightedView so the activity can repaint it
 * later. Cards tagged "Y" are never recycled for another row; a fresh card is inflated in their
 * place.
 */
using System.Collections.Generic;

using Android.Content;
using Android.App;
using Android.Widget;
using Android.Graphics;
using Android.Views;

using Aldator.Common;
using Aldator.Connect.JobLibrary.Stock.StockTake;

using Aldator.ConnectMobile4.Templates.TemplateForms;


namespace Aldator.ConnectMobile4.Stock.StockTake
{
    class StockTakeItemListAdapter : BaseAdapter<StockTakeItem>
    {
        private StockTakeItems m_context;
        private List<StockTakeItem> m_items;
        /// <summary>
        /// Holds the last view returned for each position; its size is fixed to the item count at
        /// construction.
        /// </summary>
        private LinearLayout[] m_views;
        /// <summary>
        /// -1 means no row is highlighted, since no position can equal it.
        /// </summary>
        private int m_highlightedIndex = -1;
        private StockTakeMode m_mode;

        public StockTakeItemListAdapter(StockTakeItems activity, List<StockTakeItem> items, StockTakeMode mode)
        {
            m_context = activity;
            m_items = items;
            m_views = new LinearLayout[items.Count];
            m_mode = mode;
        }

        public override StockTakeItem this[int position]
        {
            get { return m_items[position]; }
        }

        public override int Count
        {
            get { return m_items.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            StockTakeItem item = m_items[position];

            LinearLayout view;
            // A newly inflated card is tagged "N", gets a black separator appended below its
            // content and gets a touch listener bound to the activity.
            if (convertView == null || !(convertView is LinearLayout))
            {
                view = (LinearLayout)m_context.LayoutInflater.Inflate(Resource.Layout.StockItemCard, parent, false);
                view.Tag = "N";
                view.AddView(VIEWFuncs.GetSeperator(m_context, Color.Black));
                view.SetOnTouchListener(new HideSipListener(m_context));
            }
            else
            {
                view = (LinearLayout)convertView;
                // A recycled card tagged "Y" was the highlighted one, so a fresh card is inflated
                // instead of repainting it for another position.
                if (view.Tag.ToString() == "Y")
                {
                    view = (LinearLayout)m_context.LayoutInflater.Inflate(Resource.Layout.StockItemCard, parent, false);
                    view.Tag = "N";
                    view.AddView(VIEWFuncs.GetSeperator(m_context, Color.Black));
                }
            }

            // Background and tag are set on every call because a recycled card can arrive in
            // either state.
            if (position == m_highlightedIndex)
            {
                view.SetBackgroundColor(Color.Gray);
                view.Tag = "Y";
                m_context.m_previouslyHighlightedView = view;
            }
            else
            {
                view.SetBackgroundColor(Color.White);
                view.Tag = "N";
            }


            TextView title = (TextView)view.FindViewById(Resource.Id.TextView01);
            TextView detail = (TextView)view.FindViewById(Resource.Id.TextView02);
            TextView quantity = (TextView)view.FindViewById(Resource.Id.TextView03);

            string titleText = item.IdentityData.Description;
            title.Text = titleText;

            string detailText = item.IdentityData.Code;
            detail.Text = detailText;

            string quantityText = GetQuantityText(item);
            quantity.Text = quantityText;

            // Records the view now shown for this position, replacing any earlier one.
            m_views[position] = view;
            return view;
        }

        private string GetQuantityText(StockTakeItem item)
        {
            string s;
            // In count mode only the counted quantity is shown; otherwise the checked quantity
            // appears alongside the system and counted figures, for example "Qty: 3(Sys: 5,
            // Counted: 4)". Items the user has not checked show "-".
            if (m_mode == StockTakeMode.Count)
            {
                s = "Qty: " + (item.MiscData.CheckedByUser ? item.QtyData.CountedQty.ToString() : "-");
            }
            else
            {
                s = "Qty: " + (item.MiscData.CheckedByUser ? item.QtyData.CheckedQty.ToString() : "-") + "(Sys: " + item.QtyData.SystemQty.ToString() + ", Counted: " + item.QtyData.CountedQty.ToString() + ")";
            }
            return s;
        }

        public int HighlightedIndex
        {
            get { return m_highlightedIndex; }
            set { m_highlightedIndex = value; }
        }
    }
}
