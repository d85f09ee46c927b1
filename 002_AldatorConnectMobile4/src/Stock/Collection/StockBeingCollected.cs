using System;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Text;
using Android.Graphics;

using Aldator.Connect.JobLibrary.Stock;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;
using Aldator.ConnectMobile4.Support;
using Aldator.Common;
using Aldator.Connect.Common;
using Environment = System.Environment;

namespace Aldator.ConnectMobile4.Stock.Collection
{
	[Activity (Label = "Collect Stock")]			
	public class StockBeingCollected : BaseListActivity
	{
		private PartInProgressList m_partsToCollect;
		private float[]            m_lastQuantitiesAsked;
		private StockCollectionListAdapter m_listAdapter;
		private EditText m_grnEditText;
		private Button m_buttonPlus;
		private Button m_buttonMinus;
		private EditText m_editTextQty;
		private PartInProgress m_selectedPart;
		private int            m_posHighlightedView = -1;
		private bool		   m_isQtyBeingTyped; 
		private DateTime 	   m_dtLastClickDT;
		private String m_guid = "";

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			// Passed in parameter
			m_guid = Intent.GetStringExtra ("guid");

			// Main data
			m_partsToCollect = ObjectStorer.GetData<PartInProgressList> (m_guid);

			if(m_partsToCollect == null)
			{
				if(!WasCacheReloaded)
				 	Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long ).Show();

				Aldator.Common.Log.WriteLog ("There was a problem with the [" + ComponentName + "] data in the method [" + System.Reflection.MethodBase.GetCurrentMethod().Name + "]", ELogType.Error);

				ObjectStorer.RemoveData (m_guid);
				Finish ();
				return;
			}

			// Save original values into the 'Temp' fields, this is done so as a 'cancel' will not modify the original data
			foreach(PartInProgress part in m_partsToCollect)
			{
				// Each part starts at its full quantity to pick up. Edits go to QtyPickedUpTemp
				// only, so leaving with Back sends nothing and the real picked-up quantity is left
				// as it was.
				part.Quantities.QtyPickedUpTemp = part.Quantities.GetQuantityToPickUp ();
			}

			// Store last values given
			m_lastQuantitiesAsked = new float [m_partsToCollect.Count];

			// Set our view from the "StockBeingCollected" layout resource
			SetContentView (Resource.Layout.StockBeingCollected);

			// Create your application here
			m_listAdapter = new StockCollectionListAdapter(this, m_partsToCollect, true);
			ListAdapter = m_listAdapter;
			ListView.ItemClick += ListView_ItemClick;

			m_grnEditText    = FindViewById<EditText> (Resource.Id.EditTextGRN);
			ViewSupport.AddBorderToView (m_grnEditText, this);

			m_editTextQty = FindViewById<EditText>(Resource.Id.StockBeingCollectedQty);
			ViewSupport.AddBorderToView (m_editTextQty, this);

			m_buttonMinus     = FindViewById<Button>(Resource.Id.StockBeingCollectedMinus);
			m_buttonMinus.Click += m_buttonMinus_Click;

			m_buttonPlus      = FindViewById<Button>(Resource.Id.StockBeingCollectedPlus);
			m_buttonPlus.Click += m_buttonPlus_Click;

			Button buttonOK   = FindViewById<Button>(Resource.Id.StockBeingCollectedOKBtn);
			buttonOK.Click += buttonOK_Click;

			// Are there any parts? Then highlight the first one
			if (m_partsToCollect.Count > 0) 
			{
				m_posHighlightedView = 0;
				m_selectedPart       = m_partsToCollect [0];
				m_listAdapter.PosHighlighted.Add (0);

				m_editTextQty.SetText (m_selectedPart.Quantities.QtyPickedUpTemp.ToString(), TextView.BufferType.Normal);
			}

			m_editTextQty.AfterTextChanged += m_editTextQty_AfterTextChanged;

			// Set to true to treat any changes as manual changes
			m_isQtyBeingTyped = true; 
		}

		void buttonOK_Click(object sender, EventArgs e)
		{
			try
			{
				// Taps that come within 3 seconds of the last accepted tap are ignored, so a quick
				// double tap cannot send the same pickup request twice. The field starts at
				// DateTime.MinValue, so the first tap always gets through.
				if((DateTime.Now - m_dtLastClickDT).TotalSeconds <= 3)
					return;

				m_dtLastClickDT = DateTime.Now;

				// Store values
				StorePickedUpQty ();
			
				// Validate the data entered
				ValidateThenClose ();
			}
			catch(Exception ex)
			{
				AlertHandler.SendAlert (6986, "A problem occurred in StockBeingCollected.buttonOK_Click", ex, Aldator.Connect.Common.EAlertSeverityLevel.HardFault );
			}
		}
			
		void m_editTextQty_AfterTextChanged (object sender, AfterTextChangedEventArgs e)
		{
			// When the user is typing its to be executed, but when its programatically 
			// changed, it should wait until its explicitely finished typing.
			if (m_isQtyBeingTyped && m_selectedPart != null) 
			{
				float? qty = ReadQuantity ();

				// The box turns red when the number is unreadable, negative, or more than can be
				// picked up. The value is only stored later, by StorePickedUpQty.
				if (qty == null || qty < 0f || qty > m_selectedPart.Quantities.GetQuantityToPickUp ()) 
				{
					m_editTextQty.SetBackgroundColor (Color.Red);
				} 
				else 
				{
					ViewSupport.AddBorderToView (m_editTextQty, this);
				}
			}
		}

		private void ValidateThenClose()
		{
			if(Validate ())
			{
				SendThenClose ();
			}
		}

		private bool Validate()
		{
			if(m_grnEditText.Text == "")
			{
				MessageBox.Show ("You must enter a GRN", "No GRN");
				return false;
			}

			string ACTION = "Collected";
			string title  = "Collect";

			List<string> partsList = new List<string> ();
			int counter = -1;

			// Validate that quantities entered are valid
			foreach(PartInProgress part in m_partsToCollect)
			{
				counter ++;
				string description = part.ItemData.Description;
			
				// These checks run in order and stop at the first part that breaks a rule. A
				// quantity that is too large or not above 0 is refused outright. A quantity below
				// the full amount is only collected here for a warning.
				if (part.Quantities.QtyPickedUpTemp > part.Quantities.GetQuantityToPickUp ()) 
				{
					MessageBox.Show(ACTION + " quantity for " + description + " can not be greater than the available quantity.", title);
					return false;
				}
				else if(part.Quantities.QtyPickedUpTemp <= 0)
				{
					MessageBox.Show(ACTION + " quantity for " + description + " must be greater than 0.", title);
					return false;
				}
				else if(Math.Abs(part.Quantities.QtyPickedUpTemp) < Math.Abs(part.Quantities.GetQuantityToPickUp()))
				{
					// m_lastQuantitiesAsked remembers the short quantity the user was last warned
					// about for each part. A part is listed again only when its quantity has
					// changed since that warning. It starts at 0, and 0 is already refused above,
					// so the first short quantity is always listed.
					if(part.Quantities.QtyPickedUpTemp != m_lastQuantitiesAsked[counter])
					{
						m_lastQuantitiesAsked[counter] = part.Quantities.QtyPickedUpTemp;
						partsList.Add(part.ItemData.Description);
					}
				}
			}

			// Do we need to warn that the user is not collecting everything?
			if(partsList.Count == 0)
				return true;

			string message = "The amount being collected for the following items does not match the ordered amount:" + Environment.NewLine; 
			foreach (string s in partsList)
				message += s + Environment.NewLine;

			message += "Do you wish to proceed?";

			// This returns false because the answer comes back later. Only "Yes" calls
			// UserChoseToSend, and that sends without checking again. "No" keeps the screen open,
			// and the remembered quantities mean the same shortfall is not asked about a second
			// time.
			AndroidDialogBox.ShowDialogBox (this, "Collect Stock", message, "Yes", "No", UserChoseToSend);
			return false;
		}

		private void UserChoseToSend(object sender, DialogClickEventArgs e)
		{
			SendThenClose();
		}

		private void SendThenClose()
		{
			m_partsToCollect.CollectionRef  = m_grnEditText.Text;
			m_partsToCollect.CollectedDate  = TConverting.GetCurrentDT ();

			foreach(PartInProgress part in m_partsToCollect)
			{
				// Every part is marked to be sent, including parts the user never selected.
				part.OtherData.SendToServerPickUp = true;
			}

			TStockManager.SendStockPickupRequest (m_partsToCollect);

			// Cleanup the storage, do this on exit as well since an exit is NOT guaranteed to fire this method
			if (m_guid != "" ) 
			{
				ObjectStorer.RemoveData (m_guid);
				m_guid = "";
			}

			var resultIntent = new Intent();
			SetResult(Result.Ok, resultIntent);
			Finish();
		}

		public override void OnBackPressed ()
		{
			// Cleanup the storage, do this on exit as well since an exit is NOT guaranteed to fire this method
			if (m_guid != "" ) 
			{
				ObjectStorer.RemoveData (m_guid);
				m_guid = "";
			}

			// base.OnBackPressed already finishes the activity, so the result set after it may
			// come too late to reach the caller.
			base.OnBackPressed ();

			var resultIntent = new Intent();
			SetResult(Result.Canceled, resultIntent);
			Finish();
		}

		private void StorePickedUpQty()
		{
			// With nothing selected, for example an empty list, nothing is stored and the box text
			// is ignored.
			if (m_selectedPart == null)
				return;

			try
			{
				// Disable events
				m_isQtyBeingTyped = false;

				// Parse
				float? qty = ReadQuantity ();

				if(qty != null)
				{
					m_selectedPart.Quantities.QtyPickedUpTemp = qty.Value;
					UpdateQuantityInView(qty.Value);
				}
				else
				{
					Toast.MakeText(this, "Could not store quantity " + m_editTextQty.Text + ". Is it a valid number?", ToastLength.Long).Show();
				}
			} 
			catch (Exception) 
			{
				Toast.MakeText(this, "Could not store quantity " + m_editTextQty.Text + ". Is it a valid number?", ToastLength.Long).Show();
			} 
			finally 
			{
				m_isQtyBeingTyped = true;
			}
		}

		private float? ReadQuantity()
		{
			// Read quantity typed
			float qty;

			// TryParse follows the device's current culture, so the decimal separator depends on
			// locale. Unreadable text gives null and is never read as 0.
			if(Single.TryParse (m_editTextQty.Text, out qty))
				return qty;
			
			return null;
		}

		void ListView_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			OnListViewItemClicked (e.Position);
		}

		void OnListViewItemClicked(int position)
		{
			try
			{
				// Check we are ready
				if(m_listAdapter == null || m_partsToCollect == null || m_editTextQty == null)
					return;

				// Stop events from reacting to bg changes only
				m_isQtyBeingTyped = false;

				// Store previous entry
				StorePickedUpQty();

				// Deal with old selected view
				if (m_posHighlightedView != -1) 
				{
					// AllViews is filled only once the adapter has built a row. This assumes the
					// highlighted row's view already exists.
					m_listAdapter.AllViews [m_posHighlightedView].SetBackgroundColor (Color.White);
					m_posHighlightedView = -1;
				}

				// Only process valid positions
				if (position >= 0 && position < m_partsToCollect.Count) 
				{
					// Store selected view, update the edit control
					m_selectedPart = m_partsToCollect [position];

					// The colour is chosen before SetText because the flag is off. The text change
					// itself will not re-check the value.
					if (m_selectedPart.Quantities.QtyPickedUpTemp < 0 || m_selectedPart.Quantities.QtyPickedUpTemp > m_selectedPart.Quantities.GetQuantityToPickUp ()) 
					{
						m_editTextQty.SetBackgroundColor (Android.Graphics.Color.Red);
					} 
					else 
					{
						ViewSupport.AddBorderToView (m_editTextQty, this);
					}

					m_editTextQty.SetText (m_selectedPart.Quantities.QtyPickedUpTemp.ToString(), TextView.BufferType.Normal);

					// Store the selected view
					m_posHighlightedView = position;

					// Change bg colour of selected view
					m_listAdapter.AllViews [m_posHighlightedView].SetBackgroundColor (Android.Graphics.Color.Yellow);

					m_listAdapter.PosHighlighted.Clear ();
					m_listAdapter.PosHighlighted.Add (position);
				} 
				else 
				{
					// Not valid
					m_selectedPart = null;
					// An invalid position clears the selection. Plus, Minus and storing then do
					// nothing until a row is picked.
					m_editTextQty.SetText ("", TextView.BufferType.Normal);
					ViewSupport.AddBorderToView (m_editTextQty, this);
					m_listAdapter.PosHighlighted.Clear ();
				}
			}
			catch(Exception ex)
			{
				AlertHandler.SendAlert (6582, "A problem occurred in StockBeingCollected.OnListViewItemClicked", ex, Aldator.Connect.Common.EAlertSeverityLevel.HardFault );
			}
			finally
			{
				m_isQtyBeingTyped = true;
			}
		}

		void m_buttonPlus_Click (object sender, EventArgs e)
		{
			if (m_selectedPart == null)
				return;

			try
			{
				// Stop events from reacting to bg changes only
				m_isQtyBeingTyped = false;

				// Read the quantity
				float qty = TConverting.ToFloat (m_editTextQty.Text);

				// Increase, 
				qty++;

				// Ensure within limits
				float itemsAvailable = m_selectedPart.Quantities.GetQuantityToPickUp ();

				// The value is capped at the quantity to pick up. For example, with 5 available
				// and 5 shown, Plus stays at 5.
				if (qty > itemsAvailable) 
				{
					qty = itemsAvailable;
				}

				// Store new value, update view
				m_selectedPart.Quantities.QtyPickedUpTemp = qty;

				// Highlight the qty in the same way
				ViewSupport.AddBorderToView (m_editTextQty, this);

				m_editTextQty.SetText (qty.ToString (), TextView.BufferType.Normal);

				// Update view
				UpdateQuantityInView (qty);
			}
			catch (Exception) 
			{
				Toast.MakeText(this, "Could not increase quantity " + m_editTextQty.Text + ". Is the displayed quantity a valid number?", ToastLength.Long).Show();
			} 
			finally 
			{
				// Enable quantity reactions again
				m_isQtyBeingTyped = true;
			}
		}

		void m_buttonMinus_Click (object sender, EventArgs e)
		{
			if (m_selectedPart == null)
				return;

			try
			{
				// Stop events from reacting to bg changes only
				m_isQtyBeingTyped = false;

				// Read the quantity
				float qty = TConverting.ToFloat (m_editTextQty.Text);
		
				// Decrease, 
				qty--;

				// The value never goes below 0. Going from 1 to 0 is allowed here, but Validate
				// refuses 0 when OK is pressed.
				if (qty < 0)
					qty = 0;

				// Ensure within limits
				float itemsAvailable = m_selectedPart.Quantities.GetQuantityToPickUp ();

				// This cap only matters if the box already held more than is available. For
				// example, 9 with 5 available gives 8 from Minus, which is then capped to 5.
				if (qty > itemsAvailable) 
				{
					qty = itemsAvailable;
				}

				// Store new value, update view
				m_selectedPart.Quantities.QtyPickedUpTemp = qty;

				// Highlight the qty in the same way
				ViewSupport.AddBorderToView (m_editTextQty, this);

				m_editTextQty.SetText (qty.ToString (), TextView.BufferType.Normal);

				// Update view
				UpdateQuantityInView (qty);
			}
			catch (Exception) 
			{
				Toast.MakeText(this, "Could not decrease quantity " + m_editTextQty.Text + ". Is the displayed quantity a valid number?", ToastLength.Long).Show();
			} 
			finally 
			{
				// Enable quantity reactions again
				m_isQtyBeingTyped = true;
			}
		}

		void UpdateQuantityInView(float qty)
		{
			// If the part is in view, then update 
			if (m_posHighlightedView != -1) 
			{
				// Update its quantity label
				TextView textQtyRequired = m_listAdapter.AllViews[m_posHighlightedView].FindViewById<TextView>(Resource.Id.InPartListViewQtyPicked);

				if (textQtyRequired != null) 
				{
					// "0.0" shows one decimal place. For example, 3 of 5 shows as "3.0 of 5.0
					// collected."
					textQtyRequired.SetText (qty.ToString("0.0") + " of " + m_selectedPart.Quantities.GetQuantityToPickUp().ToString("0.0") + " collected.", TextView.BufferType.Normal);
				}
			}
		}
	}

	/// <summary>
	/// The row list adapter. Parts in progress come first, then parts not used. Each row is built
	/// once, kept in AllViews by position, and reused instead of convertView.
	/// </summary>
	public class StockCollectionListAdapter : BaseAdapter<object> 
	{
		private Activity m_context;
		private PartInProgressList m_parts;
		private PartNotUsedList m_depotParts;
		private List<object>    m_partsContainer;
		public View[]           AllViews;
		private bool            m_isDetailsMode;

		public PartNotUsed GetDepotPart(int position)
		{
			object part = m_partsContainer [position];

			if (part is PartNotUsed)
				return (PartNotUsed)part;

			return null;
		}

		public PartInProgress GetPartInProgress(int position)
		{
			object part = m_partsContainer [position];

			if (part is PartInProgress)
				return (PartInProgress)part;

			return null;
		}
			
		// Flag for highlighted positions
		private List<int> m_posHighlighted = new List<int>();

		public List<int> PosHighlighted
		{
			get{ return m_posHighlighted; }
			set{ m_posHighlighted = value; }
		}

		public bool IsItemDepotItem(int index)
		{
			return m_partsContainer [index] is PartNotUsed;
		}

		public StockCollectionListAdapter(Activity context, PartInProgressList parts, PartNotUsedList depotParts, bool isDetailsMode)
		{
			m_context        = context;
			m_parts          = parts;
			m_depotParts     = depotParts;
			m_isDetailsMode  = isDetailsMode;

			// Consolidate both 'kinds' of data
			m_partsContainer = new List<object>();
			m_partsContainer.AddRange(parts);
			// Parts not used are added after parts in progress, so their positions start at
			// parts.Count.
			m_partsContainer.AddRange(depotParts);

			// Store views
			AllViews = new View[parts.Count + depotParts.Count];
		}


		public StockCollectionListAdapter(Activity context, PartInProgressList parts, bool isDetailsMode)
		{
			m_context        = context;
			m_parts          = parts;
			m_isDetailsMode  = isDetailsMode;

			// Consolidate both 'kinds' of data
			m_partsContainer = new List<object>();
			m_partsContainer.AddRange(parts);

			// Store views
			AllViews = new View[parts.Count];
		}

		public override int Count 
		{
			get { return m_partsContainer.Count; }
		}

		public override object this[int position] 
		{
			get { return m_partsContainer[position]; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent) 
		{
			object abstractPart = m_partsContainer [position];

			if (abstractPart is PartInProgress) 
			{
				if(!m_isDetailsMode)
					return GetViewSummaryMode ((PartInProgress)abstractPart, parent, position);

				return GetViewDetailsMode ((PartInProgress)abstractPart, parent, position);
			}

			return GetDepotView ((PartNotUsed)abstractPart, parent, position);
		}



		private View GetDepotView(PartNotUsed partNotUsed, ViewGroup parent, int position)
		{
			LinearLayout view;

			// Cached view
			if (AllViews [position] == null) 
			{
				// Create a view for the control
				view = (LinearLayout) m_context.LayoutInflater.Inflate (Resource.Layout.StockJobBooking, parent, false); 
				AllViews[position] = view;

				string location         = GetDepotName(partNotUsed.OtherData.Location);
				float  quantity         = partNotUsed.QuantityData.QtyPickedUp;
				string itemDescription  = partNotUsed.ItemData.Description;

				// Add a seperator
				LinearLayout containerLL = view.FindViewById<LinearLayout> (Resource.Id.PartListItemLL);
				containerLL.AddView (Aldator.Common.VIEWFuncs.GetSeperator(m_context, Android.Graphics.Color.Black));

				// Retrieve and update each control in turn using its 'Id' from the field specified
				TextView control_SupplierContract = view.FindViewById(Resource.Id.PartListItemSuppContract) as TextView;
				string displayString        = "Reserved at depot " + location;
				control_SupplierContract.SetText(displayString, TextView.BufferType.Normal);

				// Update the part description label
				TextView control_qty = view.FindViewById(Resource.Id.PartListItemQtyDesc) as TextView;
				displayString       = partNotUsed.QuantityData.QtyPickedUp + " * " + itemDescription;
				control_qty.SetText(displayString, TextView.BufferType.Normal);

				// Get reference to the job control
				TextView control_JobNoDesc        = view.FindViewById<TextView>(Resource.Id.PartListItemJobNoDesc);

				// A lack of job data means don't show these controls
				if (partNotUsed.JobData.JobID == 0) 
				{
					LinearLayout jobSheetIDLL = view.FindViewById<LinearLayout> (Resource.Id.JobSheetIDLL);
					containerLL.RemoveView(jobSheetIDLL);
				} 
				else 
				{
					displayString = partNotUsed.JobData.JobNo + "; " + partNotUsed.JobData.JobTitle;
					// When there is job data, the job text replaces the depot text in the same
					// control, not in the job control.
					control_SupplierContract.SetText (displayString, TextView.BufferType.Normal);
				}

				// Remove the 'Part will be delievered controls'
				LinearLayout deliveredLL= view.FindViewById<LinearLayout>(Resource.Id.StockItemDeliveredLL);
				containerLL.RemoveView (deliveredLL);
			}
			else
			{
				view = (LinearLayout) AllViews [position];
			}

			// Flip colors for highlighting
			if (m_posHighlighted.Contains (position)) {
				view.SetBackgroundColor (Color.Yellow);
			} else {
				view.SetBackgroundColor (Color.Indigo);
			}

			return view;
		}

		private string GetDepotName(string location)
		{
			Connect.JobLibrary.Stock.Products.StockLocation stockLocation = Aldator.Connect.JobLibrary.Stock.Products.TStockProductsManager.GetStockLocation (location);

			if(stockLocation != null)
				return stockLocation.Description;

			// If the location is not found, the raw location value is shown as it is.
			return location;
		}

		private View GetViewDetailsMode(PartInProgress part, ViewGroup parent, int position)
		{
			LinearLayout view;

			// Cached view
			if (AllViews[position] == null) 
			{
				// Create a view for the control
				view = (LinearLayout) m_context.LayoutInflater.Inflate (Resource.Layout.StockJobBooking, parent, false); 
				AllViews[position] = view;

				// Add a seperator
				LinearLayout containerLL = view.FindViewById<LinearLayout> (Resource.Id.PartListItemLL);
				containerLL.AddView (Aldator.Common.VIEWFuncs.GetSeperator(m_context, Android.Graphics.Color.Black));

				// Set field text
				TextView control_SupplierContract = view.FindViewById(Resource.Id.PartListItemSuppContract) as TextView;
				string displayString;
				displayString = "";

				if(part.IdentityData.OrderNo != "")
					displayString = displayString + "Order No: " + part.IdentityData.OrderNo + " ";

				if(part.OtherData.ApprovalStatus != ApprovalStatus.Approved)
					displayString = displayString + "(" + part.OtherData.ApprovalStatus.ToString () + ") ";

				displayString = displayString + "Supplier: " + part.ItemData.Supplier;
				control_SupplierContract.SetText(displayString, TextView.BufferType.Normal);

				// Update the part description label
				TextView control_qty = view.FindViewById<TextView>(Resource.Id.PartListItemQtyDesc);
				displayString = part.ItemData.Description + " (" + part.ItemData.Code + ")";
				control_qty.SetText(displayString, TextView.BufferType.Normal);

				// Get reference to the job control
				TextView control_JobNoDesc           = view.FindViewById<TextView>(Resource.Id.PartListItemJobNoDesc);

				// A lack of job data means don't show these controls
				if (part.JobData.JobID == 0)
				{
					LinearLayout jobSheetIDLL = view.FindViewById<LinearLayout> (Resource.Id.JobSheetIDLL);
					containerLL.RemoveView(jobSheetIDLL);
				}
				else
				{
					// Update job number/order number
					displayString = part.JobData.JobNo;

					if(displayString != "")
						displayString += "; ";

					displayString += part.JobData.JobTitle;
					control_JobNoDesc.SetText (displayString, TextView.BufferType.Normal);
				}

				// Display the quantities
				TextView control_StockQuantities = view.FindViewById<TextView>(Resource.Id.InPartListViewQtyPicked);
				float  quantityToPickUp = part.Quantities.GetQuantityToPickUp ();
				// This shows the quantity being edited, not the saved picked-up quantity.
				control_StockQuantities.SetText (part.Quantities.QtyPickedUpTemp.ToString("0.0") + " of " + quantityToPickUp.ToString ("0.0") + " collected.", TextView.BufferType.Normal);
			}
			else
			{
				view = (LinearLayout) AllViews [position];
			}

			// Flip colors for highlighting
			if (m_posHighlighted.Contains (position)) 
			{
				view.SetBackgroundColor (Color.Yellow);
			} 
			else 
			{
				view.SetBackgroundColor (Color.White);
			}

			return view;
		}

		private View GetViewSummaryMode(PartInProgress part, ViewGroup parent, int position)
		{
			LinearLayout view;

			// Cached view
			if (AllViews[position] == null) 
			{
				// Create a view for the control
				view = (LinearLayout) m_context.LayoutInflater.Inflate (Resource.Layout.StockJobBooking, parent, false); 
				AllViews [position] = view; 

				// In summary mode this approval colour is always replaced below by yellow or
				// white.
				if(part.OtherData.ApprovalStatus == ApprovalStatus.Approved)
				{
					view.SetBackgroundColor (Android.Graphics.Color.White);
				}
				else if (part.OtherData.ApprovalStatus == ApprovalStatus.AwaitingApproval)
				{
					view.SetBackgroundColor (Android.Graphics.Color.Gray);
				}
				else
				{
					view.SetBackgroundColor (Android.Graphics.Color.LightGray);
				}

				// Add a seperator
				LinearLayout containerLL = view.FindViewById<LinearLayout> (Resource.Id.PartListItemLL);
				containerLL.AddView (Aldator.Common.VIEWFuncs.GetSeperator(m_context, Android.Graphics.Color.Black));

				// Set field text
				TextView control_SupplierContract = view.FindViewById(Resource.Id.PartListItemSuppContract) as TextView;
				string displayString;
				displayString = "";

				if(part.IdentityData.OrderNo != "")
					displayString = displayString + "Order No: " + part.IdentityData.OrderNo + "; ";

				if(part.OtherData.ApprovalStatus != ApprovalStatus.Approved)
					displayString = displayString + "(" + GetApprovalStatusDisplayString(part.OtherData.ApprovalStatus) + ") ";

				displayString = displayString + "Supplier: " + part.ItemData.Supplier;
				control_SupplierContract.SetText(displayString, TextView.BufferType.Normal);

				// Update the part description label
				TextView control_qty = view.FindViewById(Resource.Id.PartListItemQtyDesc) as TextView;
				displayString = part.Quantities.GetQuantityToPickUp ().ToString("0.0") + " * " + part.ItemData.Description + " (" + part.ItemData.Code + ")";
				control_qty.SetText(displayString, TextView.BufferType.Normal);

				// Get reference to the job control
				TextView control_JobNoDesc           = view.FindViewById(Resource.Id.PartListItemJobNoDesc) as TextView;

				// A lack of job data means don't show these controls
				if (part.JobData.JobID == 0)
				{
					LinearLayout jobSheetIDLL = view.FindViewById<LinearLayout> (Resource.Id.JobSheetIDLL);
					containerLL.RemoveView(jobSheetIDLL);
				}
				else
				{
					TextView controlJobID = view.FindViewById<TextView>(Resource.Id.PartListItemJobNoDesc);

					// Update job number/desc or order number
					displayString = part.JobData.JobNo + "; " + part.JobData.JobTitle;
					controlJobID.SetText(displayString, TextView.BufferType.Normal);
				}

				// Remove the 'Part will be delievered controls'
				LinearLayout deliveredLL= view.FindViewById<LinearLayout>(Resource.Id.StockItemDeliveredLL);
				containerLL.RemoveView (deliveredLL);

			} 
			else 
			{
				view = (LinearLayout) AllViews [position];
			}

			// Flip colors for highlighting
			if (PosHighlighted.Contains (position)) 
			{
				view.SetBackgroundColor (Color.Yellow);

			} 
			else 
			{
				view.SetBackgroundColor (Android.Graphics.Color.White);
			}

			return view;
		}

		private string GetApprovalStatusDisplayString(ApprovalStatus approvalStatus)
		{
			switch (approvalStatus) 
			{
				case ApprovalStatus.Approved:
					return "Approved";
				
				case ApprovalStatus.AwaitingApproval:
					return "Awaiting approval";
				
				case ApprovalStatus.WaitingForServerToSend:
					return "Order is waiting to be sent to the supplier";
				
				case ApprovalStatus.WaitingForClientToSend:
					return "Order is waiting to be sent to the server";
				
				case ApprovalStatus.SentToServer:
					return "The order has been sent to the server but has not been acknowledged by the server";

				default:
					// Any status not listed here throws. A new ApprovalStatus value would break
					// summary rows that are not approved.
					throw new ArgumentException ("Unknown enum [" + nameof (ApprovalStatus) + "] of [" + approvalStatus.ToString () + "]");
			}
		}

		public override long GetItemId(int position)
		{
			// The position is used as the id, so ids are only stable while the list stays the
			// same.
			return position;
		}
	}
}
