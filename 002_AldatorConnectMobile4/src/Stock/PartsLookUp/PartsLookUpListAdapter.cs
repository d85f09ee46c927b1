/*
 * Draws each row of the part list as one coloured line: "description - code", the supplier when
 * asked for, a " (V)" marker for items in the user's van stock and the OneOffice available
 * quantity. The hosting PartLookUp sets HighlightedIndex and calls NotifyDataSetChanged to paint
 * the selected row gray; other rows are yellow for van stock and white otherwise. Row views are
 * reused unless they were last drawn as the highlighted row.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Aldator.Connect.Common;
using Aldator.Common;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Aldator.Connect.JobLibrary.OneOfficeStock;
using Java.Lang;

namespace Aldator.ConnectMobile4.Stock.PartsLookUp
{
	public class PartsLookUpListAdapter : BaseAdapter<StockOrderRequest>
	{
		Activity context;
		public ListStockOrderRequest Parts;
		int m_posToHighlight = -1;
		int m_highlightedIndex = -1;
		private string m_usersStockTemplate = null;

		bool m_showSupplier;

		PartLookUp m_parentActivity;

		/// <summary>
		/// Both constructors cast the context to PartLookUp, so any other activity causes an
		/// InvalidCastException.
		/// </summary>
		public PartsLookUpListAdapter(Activity context, ListStockOrderRequest parts, int positionToHighlight, string usersStockTemplate, bool showSupplier)
			: this(context, parts, usersStockTemplate, showSupplier)
		{
			m_posToHighlight = positionToHighlight;
		}

		public PartsLookUpListAdapter(Activity context, ListStockOrderRequest parts, string usersStockTemplate, bool showSupplier)
			: base()
		{
			this.context = context;
			this.Parts = parts;
			m_parentActivity = (PartLookUp)context;
			m_showSupplier = showSupplier;
			m_usersStockTemplate = usersStockTemplate;
		}

		public override int Count
		{
			get { return Parts.Count; }
		}

		public override StockOrderRequest this[int position]
		{
			get
			{
				return Parts[position];
			}
		}

		public int HighlightedIndex { set { m_highlightedIndex = value; } }

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			StockOrderRequest part = Parts[position];
			LinearLayout view;
			bool reuseView;
			if (convertView == null || !(convertView is LinearLayout))
			{
				reuseView = false;
				view = (LinearLayout)context.LayoutInflater.Inflate(Resource.Layout.Stock_Order_Parts_Request_List_Item, parent, false);
			}
			else
			{
				view = (LinearLayout)convertView;
				// The tag is set on every pass below, so a recycled row always has one. A row last
				// drawn highlighted ("Y") is not reused, and a new one is inflated instead.
				if (view.Tag.ToString() == "Y")
				{
					reuseView = false;
					view = (LinearLayout)context.LayoutInflater.Inflate(Resource.Layout.Stock_Order_Parts_Request_List_Item, parent, false);
				}
				else
				{
					reuseView = true;
				}
			}


			bool isItemInVanStock = part.StockTemplates.Contains(m_usersStockTemplate);
			if (position == m_highlightedIndex)
			{
				view.SetBackgroundColor(Color.Gray);
				view.Tag = "Y";
			}
			else if (isItemInVanStock)
			{
				view.SetBackgroundColor(Color.Yellow);
				view.Tag = "N";
			}
			else
			{
				view.SetBackgroundColor(Color.White);
				view.Tag = "N";
			}

			// The black separator is added only to newly inflated rows, so a reused row never gets
			// a second one.
			if (!reuseView)
			{
				LinearLayout layout = view.FindViewById<LinearLayout>(Resource.Id.Line);
				layout.AddView(VIEWFuncs.GetSeperator(context, Color.Black));
			}

			SpannableStringBuilder sb = new SpannableStringBuilder();

			TextView txt = (TextView)view.FindViewById(Resource.Id.txt_desc);

			string description = part.Description + " - ";
			string code = part.Code;
			if (m_showSupplier)
			{
				code += " (" + part.Supplier + ")";
			}
			string vanStockText = "";
			if (isItemInVanStock)
			{
				vanStockText = " (V)";
			}

			sb.Append(description);
			sb.Append(code);
			sb.Append(vanStockText);
			var foregroundSpan = new ForegroundColorSpan(Color.Blue);
			// The code (and supplier) is blue: the span runs from the end of "description - " to
			// just before the van marker. For example, with "Oil - " (length 6), code "A1" and "
			// (V)", the text is 12 long, and blue covers 6 to 8 with red from 8 to 12.
			sb.SetSpan(foregroundSpan, description.Length, sb.Length() - vanStockText.Length, SpanTypes.InclusiveInclusive);

			if (isItemInVanStock)
			{
				foregroundSpan = new ForegroundColorSpan(Color.Red);
				sb.SetSpan(foregroundSpan, sb.Length() - vanStockText.Length, sb.Length(), SpanTypes.InclusiveInclusive);
			}

			if (part.OneOfficeLevel != null)
			{
				// The availability text is appended after the spans above, so it never falls
				// inside the blue range.
				string availableQtyString = " " + part.OneOfficeLevel.AvailableQty + " available";
				sb.Append(availableQtyString);
				foregroundSpan = new ForegroundColorSpan(Color.Red);
				sb.SetSpan(foregroundSpan, sb.Length() - availableQtyString.Length, sb.Length(), SpanTypes.InclusiveInclusive);
			}
			
			txt.SetText(sb, TextView.BufferType.Spannable);

			return view;
		}

		/// <summary>
		/// The row position serves as the id, since the list has no stable key.
		/// </summary>
		public override long GetItemId(int position)
		{
			return position;
		}
	}
}
