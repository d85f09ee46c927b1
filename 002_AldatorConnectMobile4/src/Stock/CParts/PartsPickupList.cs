/*
 * Builds the rows of a parts list as ready-made views and serves them to a ListView.
 * PartsViewItemList creates one PartsViewItem per part in progress, part not used and ad hoc
 * payment item, in that order. PartsActivityListAdapter then hands those views out by position.
 * Each row is a horizontal LinearLayout holding a vertical stack of text lines and a separator,
 * and it keeps a reference to the single source object it was built from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;

namespace Aldator.ConnectMobile4.Stock.CParts
{
    /// <summary>
    /// Event data that carries a list of parts in progress.
    /// </summary>
    public class UpdatePartsActivityEventArgs : EventArgs
    {
        public PartInProgressList PartsInProgress;
    }
    
    public class PartsActivityListAdapter : BaseAdapter<PartsViewItem>
    {
        Activity context;
        /// <summary>
        /// Public and read directly for Count and indexing, so any change to this list changes what
        /// the adapter reports.
        /// </summary>
        public PartsViewItemList Items;

        public PartsActivityListAdapter(Activity context, PartsViewItemList items)
        {
            this.context = context;
            Items = items;
        }

        //It is the number of items that will show in your ListView
        public override int Count => Items.Count;

        /// <summary>
        /// The item at a position is the row view itself.
        /// </summary>
        public override PartsViewItem this[int position] => Items[position];

        /// <summary>
        /// This method is overridden which you will use to set the layout of your ListView row.
        /// </summary>
        public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
        {
            // convertView is ignored and the prebuilt view for the position is returned every
            // time. Rows are therefore not recycled, and a list of n items holds n views.
            return Items[position];
        }

        public override long GetItemId(int position)
        {
            // The position doubles as the id, so an id follows the slot, not the part, if Items is
            // reordered.
            return position;
        }

    }


    /// <summary>
    /// Exactly one of the three properties is set, matching the constructor used; the other two
    /// stay null.
    /// </summary>
    public class PartsViewItem : LinearLayout
    {
        private PartInProgress m_PartInProgress;
        private PartNotUsed m_PartNotUsed;
        private AdHocPaymentItem m_adHocItem;

        public PartInProgress PartInProgress { get { return m_PartInProgress; } }
        public PartNotUsed PartNotUsed { get { return m_PartNotUsed; } }
        public AdHocPaymentItem AdHocItem { get { return m_adHocItem; } }

        public PartsViewItem(Context context, PartNotUsed partNotUsed) : base(context)
        {
            m_PartNotUsed = partNotUsed;
            this.Orientation = Android.Widget.Orientation.Horizontal;
            
            // Subtracts every way a picked-up quantity can be accounted for. Picked up 5 with kept
            // 1, used 3 and to return 1 leaves 0, so the row gets the first colour; anything left
            // over or over-counted gets the second.
            if (m_PartNotUsed.QuantityData.QtyPickedUp - (m_PartNotUsed.QuantityData.QtyKept + m_PartNotUsed.QuantityData.QtyScrapped + m_PartNotUsed.QuantityData.TempQtyUsed + m_PartNotUsed.QuantityData.QtyUsed + m_PartNotUsed.QuantityData.QtyToReturn) == 0)
            {
                 
                this.SetBackgroundColor(Android.Graphics.Color.ParseColor("#bbff00"));


            }
            else
            {
                 
                this.SetBackgroundColor(Android.Graphics.Color.ParseColor("#aa00ff"));
                

            }


            //Display contents in a vertical list
            LinearLayout partsInProgressListItems = new LinearLayout(context);
            // The inner vertical stack holds the lines, while the outer horizontal row carries the
            // background colour.
            partsInProgressListItems.Orientation = Android.Widget.Orientation.Vertical;
            this.AddView(partsInProgressListItems);

            //Add part code

            TextView newView = new TextView(context);
            newView.Text = m_PartNotUsed.ItemData.Code;
            newView.SetTextColor(Android.Graphics.Color.Black);
            newView.SetTextSize(Android.Util.ComplexUnitType.Sp, 18f);

            partsInProgressListItems.AddView(newView);


            //Add part description 
            newView = new TextView(context);
            newView.Text = m_PartNotUsed.ItemData.Description;
            newView.SetTextColor(Android.Graphics.Color.Black);
            newView.SetTextSize(Android.Util.ComplexUnitType.Sp, 18f);

            partsInProgressListItems.AddView(newView);

            //Add status  
            newView = new TextView(context);
            // The status line is smaller (14 sp) than the code and description (18 sp).
            newView.Text = m_PartNotUsed.GetCPartsString();
            newView.SetTextColor(Android.Graphics.Color.Black);
            newView.SetTextSize(Android.Util.ComplexUnitType.Sp, 14f);

            partsInProgressListItems.AddView(newView);


            //Add seperator
            partsInProgressListItems.AddView(Common.VIEWFuncs.GetSeperator(context, Android.Graphics.Color.Black));

        }

        /// <summary>
        /// Parts in progress always get a white background; no quantity test is made here.
        /// </summary>
        public PartsViewItem(Context context, PartInProgress partInProgress) : base(context)
        {
            m_PartInProgress = partInProgress;
            this.Orientation = Android.Widget.Orientation.Horizontal;
            this.SetBackgroundColor(Android.Graphics.Color.White);
              
			//Display contents in a vertical list
			LinearLayout partsInProgressListItems = new LinearLayout(context);
			partsInProgressListItems.Orientation = Android.Widget.Orientation.Vertical;
			this.AddView(partsInProgressListItems);

			//Add part code

			TextView newView = new TextView(context);
			newView.Text = m_PartInProgress.ItemData.Code;
			newView.SetTextColor(Android.Graphics.Color.Black);
			newView.SetTextSize(Android.Util.ComplexUnitType.Sp, 18f);

			partsInProgressListItems.AddView(newView);


			//Add part description 
			newView = new TextView(context);
			newView.Text = m_PartInProgress.ItemData.Description;
			newView.SetTextColor(Android.Graphics.Color.Black);
			newView.SetTextSize(Android.Util.ComplexUnitType.Sp, 18f);

			partsInProgressListItems.AddView(newView);

			//Add status  
			newView = new TextView(context);
			newView.Text = m_PartInProgress.GetCPartsString();
			newView.SetTextColor(Android.Graphics.Color.Black);
			newView.SetTextSize(Android.Util.ComplexUnitType.Sp, 14f);

			partsInProgressListItems.AddView(newView);


			//Add seperator
			partsInProgressListItems.AddView(Common.VIEWFuncs.GetSeperator(context, Android.Graphics.Color.Black));
		}

        /// <summary>
        /// Ad hoc items show no code line, only a description and a purchase line.
        /// </summary>
        public PartsViewItem(Context context, AdHocPaymentItem item) : base(context)
        {
            m_adHocItem = item;
            this.Orientation = Android.Widget.Orientation.Horizontal;
            this.SetBackgroundColor(Android.Graphics.Color.White);

            //Display contents in a vertical list
            LinearLayout partsInProgressListItems = new LinearLayout(context);
            partsInProgressListItems.Orientation = Android.Widget.Orientation.Vertical;
            this.AddView(partsInProgressListItems);

            //Add part description 
            TextView newView = new TextView(context);
            newView.Text = m_adHocItem.Description;
            newView.SetTextColor(Android.Graphics.Color.Black);
            newView.SetTextSize(Android.Util.ComplexUnitType.Sp, 18f);

            partsInProgressListItems.AddView(newView);

            //Add status  
            newView = new TextView(context);
            // The quantity is formatted to one decimal: 2 becomes "Specially purchased: 2.0 from "
            // followed by the supplier.
            newView.Text = "Specially purchased: " +  m_adHocItem.Quantity.ToString("0.0") + " from " + m_adHocItem.Supplier;
            newView.SetTextColor(Android.Graphics.Color.Black);
            newView.SetTextSize(Android.Util.ComplexUnitType.Sp, 14f);

            partsInProgressListItems.AddView(newView);


            //Add seperator
            partsInProgressListItems.AddView(Common.VIEWFuncs.GetSeperator(context, Android.Graphics.Color.Black));
        }
    }

    /// <summary>
    /// List of row views; the parameterless constructor gives an empty list to be filled through
    /// Add.
    /// </summary>
    public class PartsViewItemList : List<PartsViewItem>
    {
        public PartsViewItemList()
        {
        }

        /// <summary>
        /// The order of the Init calls fixes the display order: parts in progress first, then parts
        /// not used, then ad hoc items.
        /// </summary>
        public PartsViewItemList(Context context, PartInProgressList partsInProgress, PartNotUsedList partsNotUsed, AdHocPaymentItemList adHocItems) : this()
        {
            InitPartsInProgress(context, partsInProgress);
            InitPartsNotUsed(context, partsNotUsed);
            InitAdHocItems(context, adHocItems);
        }

        /// <summary>
        /// Unlike the other two lists, partsInProgress has no null check, so a null here throws
        /// when the loop starts.
        /// </summary>
        private void InitPartsInProgress(Context context, PartInProgressList partsInProgress)
        {
            foreach (PartInProgress pip in partsInProgress)
            {
                // Skips parts whose whole ordered quantity is cancelled. Ordered 3 with 2
                // cancelled and 1 cancelled temporarily is hidden; a part with 0 ordered is never
                // skipped by this test.
                if (pip.Quantities.QtyOrdered > 0 && (pip.Quantities.QtyOrdered == pip.Quantities.QtyCancelled + pip.Quantities.QtyCancelledTemp))
                {
                    continue;
                }
                Add(new PartsViewItem(context, pip));
            }
        }

        private void InitPartsNotUsed(Context context, PartNotUsedList partsNotUsed)
        {
            // A null list simply adds no rows.
            if (partsNotUsed == null)
            {
                return;
            }

            foreach (PartNotUsed pip in partsNotUsed)
            {
                Add(new PartsViewItem(context, pip));
            }
        }

        private void InitAdHocItems(Context context, AdHocPaymentItemList adHocItems)
        {
            if (adHocItems == null)
            {
                return;
            }

            foreach (AdHocPaymentItem pip in adHocItems)
            {
                Add(new PartsViewItem(context, pip));
            }
        }
    }
}
