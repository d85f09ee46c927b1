/*
 * Shows editable survey task items as rows in an Android list. The adapter serves a prebuilt list
 * of row views and returns each stored view directly, so every row is a long-lived object that
 * holds its own state. Each row shows the item's description, a quantity line with an optional
 * Recharge checkbox, a shortened note and a separator. Clicks and long clicks on its text views
 * and quantity line go to an IRespondToChildClick parent, with the row itself as the argument. The
 * list class builds rows from a SurveyTaskItemList. It can also copy another row list filtered by
 * show mode, sharing the same view objects, and it can be narrowed in place by description text.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

using Aldator.Common;
using Aldator.Connect.JobLibrary.TemplateProcessing.CustomControlDataStructures.TaskSurveyControl;


namespace Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl.TaskSurveyRoomEdit {
	public class TaskSurveyRoomEditListAdapter: BaseAdapter<TaskSurveyRoomEditListView> {
		//------------------------------------------------------------------------------------

		Activity				context;
		/// <summary>
		/// Count, the indexer and GetView all read this list directly, so filtering or replacing it
		/// changes what the adapter reports.
		/// </summary>
		public TaskSurveyRoomEditListViewList	Items;

		//------------------------------------------------------------------------------------
		public TaskSurveyRoomEditListAdapter (Activity context, TaskSurveyRoomEditListViewList items) {
			this.context	= context;
			this.Items		= items;
		}	// constructor

		//------------------------------------------------------------------------------------
		public override int Count {
			get { return Items.Count; }
		}	//	Count

		//------------------------------------------------------------------------------------
		public override TaskSurveyRoomEditListView this[int position] {
			get { return Items[position]; }
		}	//	this[]

		//------------------------------------------------------------------------------------
		public override View GetView (int position, View convertView, ViewGroup parent) {
			// convertView is ignored and the stored row is returned. A row keeps its highlight,
			// checkbox and note state across scrolling because it is never rebuilt.
			return Items[position];
		}	//	GetView

		//------------------------------------------------------------------------------------
		// converts a row into an ID for the row Id Android cares about. PK's will not work.
		public override long GetItemId (int position) {	return position; }  //  GetItemId
	}	//	class TaskSurveyRoomEditListAdapter 
}	//namespace Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl.TaskSurveyRoomEdit


//========================================================================================
//========================================================================================
//========================================================================================
namespace Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl.TaskSurveyRoomEdit {
	using VIEWFuncs = Aldator.Common.VIEWFuncs;

	/// <summary>
	/// The row layout is horizontal, holding one vertical column. The click handlers are attached
	/// to the text views and the quantity line, not to the row itself.
	/// </summary>
	public class TaskSurveyRoomEditListView: LinearLayout {
		//------------------------------------------------------------------------------------
		private SurveyTaskItem	m_taskItem;
		private	TextView		m_qtyTextView;
		private	TextView		m_noteTextView;

		/// <summary>
		/// Receives every click and long click from this row, so it must be non-null before the
		/// user taps.
		/// </summary>
		private IRespondToChildClick	m_parent;
		private int	m_jobID;

		//------------------------------------------------------------------------------------
		public SurveyTaskItem TaskItem {
			get { return m_taskItem; } 
		}	// TaskItem


		//------------------------------------------------------------------------------------
		public TaskSurveyRoomEditListView (Context context, SurveyTaskItem taskItem, bool rechargeEnabled, IRespondToChildClick parent, int jobID): base (context) {

			m_taskItem	= taskItem;
			m_parent	= parent;
			m_jobID		= jobID;

			Orientation = Orientation.Horizontal;
			SetBackgroundColor (Color.White);
	
			var	outsideLayout	= new LinearLayout (context) {Orientation = Orientation.Vertical};
			AddView (outsideLayout);
			outsideLayout.AddView (GetTextView(m_taskItem.TaskDesc, context, 20));

			// Holds the quantity at the left edge and, when enabled, the checkbox at the right
			// edge. Its MatchParent width is what lets AlignParentRight reach the far side.
			var tView	= new RelativeLayout (context);
			tView.LayoutParameters	= new LinearLayout.LayoutParams (LayoutParams.MatchParent, LayoutParams.WrapContent);
			outsideLayout.AddView (tView);

			// Formats the quantity with one decimal, so 3 shows as "Qty: 3.0" and 2.5 as "Qty:
			// 2.5".
			m_qtyTextView	= GetTextView("Qty: " + m_taskItem.Quantity.ToString("0.0"), context, 20); 
			var	qtyNot		= new RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent);
			qtyNot.AddRule (LayoutRules.AlignParentLeft);
			m_qtyTextView.LayoutParameters	= qtyNot;
			tView.AddView(m_qtyTextView);

			// Tapping the blank space of the quantity line reaches the parent as well as tapping
			// its text.
			tView.Click			+= tView_Click;
			tView.LongClick		+= tView_LongClick;

			// The checkbox exists only when recharging is enabled. Its initial state comes from
			// the item's Recharge value.
			if (rechargeEnabled) {
				var rCheck		= new CheckBox(context);
				qtyNot			= new RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent);
				qtyNot.AddRule (LayoutRules.AlignParentRight);
				rCheck.LayoutParameters	= qtyNot;

				rCheck.Text		= "Recharge";
				rCheck.SetTextColor (Color.Black);
				tView.AddView (rCheck);
				rCheck.Checked	= taskItem.Recharge;

				// Uses Click rather than a checked-change event, so setting Checked from code, as
				// above or in the handler, does not run the handler.
				rCheck.Click	+= checkBox_Click;
				}	//	rechargeEnabled

			// Created empty; SetNoteLV then fills it in or hides it.
			m_noteTextView	= GetTextView("", context, 16);
			outsideLayout.AddView (m_noteTextView);
			SetNoteLV();

			outsideLayout.AddView (Aldator.Common.VIEWFuncs.GetSeperator(context, Color.Black));
			}	//	constructor
	

		//------------------------------------------------------------------------------------
		void  SetNoteLV()  {
			string txt	= "";

			// A null Notes value is treated the same as an empty note.
			if (!string.IsNullOrEmpty (m_taskItem.Notes)) {
				txt	= m_taskItem.Notes;
				// A 30-character note shows its first 25 characters plus "...", 28 in all. A note
				// of exactly 25 characters is shown unchanged.
				if (txt.Length > 25)
					txt	= txt.Substring (0, 25) + "...";
				// Gone rather than Invisible, so an empty note takes up no space in the row.
				m_noteTextView.Visibility	= ViewStates.Visible;
				}	// m_taskItem.Notes != ""
			else
				m_noteTextView.Visibility	= ViewStates.Gone;

			m_noteTextView.Text	= txt;
			}	//	SetNoteLV


		//------------------------------------------------------------------------------------
		void	checkBox_Click (object sender, EventArgs e) {
			CheckBox	checkBox	= (CheckBox) sender;

			// With a quantity of 0 the box is forced back to unchecked and Recharge is left as it
			// was. Otherwise Recharge follows the box's new state.
			if (m_taskItem.Quantity == 0) {
				Toast.MakeText (this.Context, "Quantity must be over 0 to recharge", ToastLength.Short).Show ();
				checkBox.Checked	= false;
				}	//	qty == 0
			else
				m_taskItem.Recharge	=  checkBox.Checked;
			}	// checkBox_Click
	

		//------------------------------------------------------------------------------------
		public void Highlight () {
			// Recolours the whole row, unlike the menu row, which recolours only its top section.
			SetBackgroundColor (Color.Yellow);
			}	//	Highlight


		//------------------------------------------------------------------------------------
		public void DeHighlight () {
			SetBackgroundColor (Color.White);
			}	//	DeHighlight


		//------------------------------------------------------------------------------------
		public void ChangeQuantity (double newQty) {
			// Changes only the displayed text, with two decimals (3 shows as "Qty: 3.00").
			// TaskItem.Quantity, which the recharge check and the mode filter read, is not changed
			// here.
			if (m_qtyTextView != null)
				m_qtyTextView.SetText ("Qty: " + newQty.ToString ("0.00"), TextView.BufferType.Normal);
			}	//	ChangeQuantity


		//------------------------------------------------------------------------------------
		public void UpdateNote () {
			// Rereads the item's Notes, so call it after the note on TaskItem has been changed.
			SetNoteLV ();
			}	//	UpdateNote


		// ---------------------------------------------------------------------------------
		private	TextView	GetTextView (string text, Context context, int textSize) {
			// Every text view forwards both click kinds, so a tap on any text in the row reaches
			// the parent.
			var tView	= new TextView(context);
			tView.Click	+= tView_Click;

			tView.Text	= text;
			tView.LongClick	+= tView_LongClick;

			tView.SetTextColor(Color.Black);
			tView.SetTextSize (Android.Util.ComplexUnitType.Sp, textSize);
			tView.SetPadding (5,10,5,10);

			return tView;
			}	// GetTextView


		// ---------------------------------------------------------------------------------
		void	tView_LongClick (object sender, LongClickEventArgs e) {
			// Passes the row rather than the sender, so the parent always gets the whole row and
			// its TaskItem.
			m_parent.RespondToLongClick (this);
			}	//	tView_LongClick


		// ---------------------------------------------------------------------------------
		void	tView_Click (object sender, EventArgs e) {
			m_parent.RespondToClick (this);
			}	//	tView_Click
		}	//	class TaskSurveyRoomEditListView
	}	//	namespace Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl.TaskSurveyRoomEdit


//========================================================================================
//========================================================================================
//========================================================================================
namespace Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl.TaskSurveyRoomEdit {
	/// <summary>
	/// Ordered list of row views, usable as the adapter's Items.
	/// </summary>
	public class TaskSurveyRoomEditListViewList: List<TaskSurveyRoomEditListView> {
		//------------------------------------------------------------------------------------
		public TaskSurveyRoomEditListViewList () : base() {

			}	//	Constructor
		

		// ---------------------------------------------------------------------------------
		public TaskSurveyRoomEditListViewList (Context context, SurveyTaskItemList items, bool rechargeEnabled, IRespondToChildClick parent, int jobID) : this() {
			// A null item list gives an empty row list.
			if (items != null) {
				foreach (var item in items) {
					Add (new TaskSurveyRoomEditListView(context, item, rechargeEnabled, parent, jobID) );
					}	// foreach (...)
				}	// items != null
			}	//	Constructor


		// ---------------------------------------------------------------------------------
		// filter the copied list
		public TaskSurveyRoomEditListViewList (TaskSurveyShowMode mode, TaskSurveyRoomEditListViewList seedList) : this() {
			// The copy holds the same row objects as the seed list, so changes to a row show in
			// both lists.
			Aldator.Connect.JobLibrary.TemplateProcessing.CustomControlDataStructures.TaskSurveyControl.SurveyTaskItem	item;

			foreach (var listView in seedList) {
				item	= listView.TaskItem;
				// A mode whose numeric value is 0 keeps every row. OnlyAssigned keeps rows whose
				// quantity is above 0, OnlyUnassigned keeps rows whose quantity is 0, and any
				// other mode keeps none. For example, with quantities 0 and 2.5, OnlyAssigned
				// keeps only the 2.5 row.
				if ((int) mode == 0 || (mode == TaskSurveyShowMode.OnlyAssigned && item.Quantity > 0 || mode == TaskSurveyShowMode.OnlyUnassigned && item.Quantity == 0))
					Add (listView);
				}	//	foreach
			}	// Filter List
		
		
		//------------------------------------------------------------------------------------
		public void FilterList (string filter) {
			// A null or empty filter leaves the list unchanged.
			if (filter == null || filter == "")
				return ;

			filter	= filter.ToLower();

			// Walks backwards so that RemoveAt does not shift indices not yet visited. Both sides
			// are lowercased, so "wall" matches "Paint Wall".
			for (int i = Count - 1; i >= 0; i--)
				if (!this[i].TaskItem.TaskDesc.ToLower().Contains(filter))
					RemoveAt(i);
			}	// FilterList
		}	//	class TaskSurveyRoomEditListViewList
	}	//	namespace Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl.TaskSurveyRoomEdit
