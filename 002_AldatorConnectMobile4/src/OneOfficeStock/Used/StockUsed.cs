/*
 * Lists the pending stock changes for one job or for general returns, and lets the user add, edit,
 * delete and, in return mode, send them. The mode comes from the launching intent's job ID.
 * Refresh loads the matching PendingChangeList and hands it to StockUsedListAdapter for display.
 * Adding goes through PartLookUp to pick a product and then StockUsedDetailsPopup for quantity and
 * misuse details; editing opens the same popup directly. The popup calls back into AddReturned or
 * EditReturned, which save and reload the list, and they also restore the screen orientation that
 * was locked when the popup opened.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.ConnectMobile4;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using Aldator.Connect.Common.ServerCommunication;
using System.Linq;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock;
using Aldator.Connect.JobLibrary.OneOfficeStock;
using System;
using System.Diagnostics;
using System.Reflection;
using Aldator.Common.DataStorage;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Stock.PartsLookUp;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Android.Content.PM;
using Activity = Android.App.Activity;

namespace Aldator.ConnectMobile4.OneOfficeStock.Used
{
	[Activity(Label = "Used Stock")]
	public class StockUsed : BaseListActivity, IStockUsedDetailsPopUpCallBack
	{
		#region Declarations

		/// <summary>
		/// Job ID from the intent, or -1 when none was given. -1 selects RequestReturn mode; any
		/// other value selects SpecialOrder mode and is also the key used to load and save that
		/// job's changes.
		/// </summary>
		int m_jobID;
		/// <summary>
		/// Replaced on every Refresh and shared with the adapter, so the saved context menu
		/// position indexes the same list the user sees.
		/// </summary>
		PendingChangeList m_data;
		StockUsedListAdapter m_adapter;

		OOStockUsedMode m_mode;
		/// <summary>
		/// Stock level for the item being edited. Its AvailableQty has the item's own quantity
		/// added back before it is used as the popup's maximum.
		/// </summary>
		Level m_levelBeingEdited;
		/// <summary>
		/// Orientation in effect before a popup opened; AddReturned and EditReturned put it back
		/// after a successful save.
		/// </summary>
		ScreenOrientation m_originalOrientation;

		/// <summary>
		/// Request code for the PartLookUp launch in AddItem.
		/// </summary>
		const int REQUEST_CODE_ITEM_PICKED = 0;
		#endregion

		public StockUsed()
			: base()
		{
			// Marks the activity as needing job data, so OnCreate closes it when app storage
			// reports that the job data was reset.
			IsJobDataLoaded = true;
		}

		protected override void OnCreate(Bundle bundle)
		{
			try
			{
				base.OnCreate(bundle);

				SetContentView(Resource.Layout.SubCompList);

				if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
				{
					Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.FLOW_CONTROL);
					Finish();
					return;
				}

				RegisterForContextMenu(ListView);
				// The intent must be read before Refresh, because the mode and job ID decide which
				// list is loaded.
				LoadIntentData();
				Refresh();
			}
			catch (Exception ex)
			{
                // Any setup failure is reported and shown to the user, and it closes the activity
                // instead of leaving a half-built screen.
                AlertHandler.SendAlert(6825, "A problem occurred in StockUsed.OnCreate", ex);
				Toast.MakeText(this, "A problem occurred displaying the used stock. Please contact support.", ToastLength.Long).Show();
				Finish();
			}
		}

		/// <summary>
		/// Row that was long-pressed. Edit and Delete read it later, because the menu choice itself
		/// does not carry the row.
		/// </summary>
		int m_contextMenuPosition = -1;

		public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
		{
			try
			{
				base.OnCreateContextMenu(menu, v, menuInfo);
				AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)menuInfo;
				m_contextMenuPosition = info.Position;

				// OnMenuItemSelected dispatches on title text, not on these IDs, so the titles
				// must stay "Edit" and "Delete".
				menu.Add(0, 2, 0, "Edit");
				menu.Add(0, 3, 0, "Delete");
			}
			catch (Exception ex)
			{
                AlertHandler.SendAlert(6862, "A problem occurred in StockUsed.OnCreateContextMenu", ex);
			}
		}

		private void Refresh()
		{
			// Special orders are stored per job under the job ID as text, for example job 42 loads
			// SpecialOrder changes under "42". Return requests use the Order type with an empty
			// key.
			if (m_mode == OOStockUsedMode.SpecialOrder)
			{
				m_data = PendingChangeList.Load(PendingChangeType.SpecialOrder, m_jobID.ToString());
			}
			else
			{
				m_data = PendingChangeList.Load(PendingChangeType.Order, "");
			}

			// A new adapter is built on each refresh so that it wraps the freshly loaded list.
			m_adapter = new StockUsedListAdapter(this, m_data, m_mode);
			ListAdapter = m_adapter;
		}

		private void LoadIntentData()
		{
			m_jobID = Intent.GetIntExtra("jobid", -1);
			// Example: an intent without "jobid" gives -1 and RequestReturn mode, which adds a
			// Send action; jobid 42 gives SpecialOrder mode.
			m_mode = m_jobID == -1 ? OOStockUsedMode.RequestReturn : OOStockUsedMode.SpecialOrder;
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			try
			{
				menu.Add("Add").SetShowAsActionFlags(ShowAsAction.Always);
				if (m_mode == OOStockUsedMode.RequestReturn)
				{
					// Send is offered only for return requests; this screen has no send action for
					// special orders.
					menu.Add("Send").SetShowAsActionFlags(ShowAsAction.Always);
				}
				return base.OnCreateOptionsMenu(menu);
			}
			catch (Exception ex)
			{
                AlertHandler.SendAlert(6863, "A problem occurred in StockUsed.OnCreateOptionsMenu", ex);
				return false;
			}
		}

		public override bool OnMenuItemSelected(int featureId, IMenuItem item)
		{
			try
			{
				// Options menu and context menu items share this handler and are told apart only
				// by title. The strings must match those added in OnCreateOptionsMenu and
				// OnCreateContextMenu.
				switch (item.TitleFormatted.ToString())
				{
					case "Add": AddItem(); break;
					case "Edit": SetUpEditMode(); break;
					case "Delete": DeleteItem(); break;
					case "Send": SendItems(); break;
					default: break;
				}
				return base.OnMenuItemSelected(featureId, item);
			}
			catch (Exception ex)
			{
                AlertHandler.SendAlert(6864, "A problem occurred in StockUsed.OnMenuItemSelected", ex);
				return false;
			}
		}

		private void SendItems()
		{
			// Sending needs at least one item; with none, the confirmation dialog is not shown.
			if (m_data.Count == 0)
			{
				Toast.MakeText(this, "You must add at least one item", ToastLength.Short).Show();
				return;
			}

			AndroidDialogBox.ShowDialogBox(this, "Request Return?", GetRequestReturnMessage(), "Yes", "No", UserChoseToRequestReturn);
		}

		private void UserChoseToRequestReturn(object sender, DialogClickEventArgs e)
		{
			try
			{
				// The request is built from the current list and queued for ASAP sending before
				// the items are retyped below.
				new Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.WriteOff.Request(m_data).SendMessage("Requesting return", ESendingMode.ASAP, SendPortMode.SendPort);

				// Each change becomes WriteOffRequest and is saved. The Refresh below loads by
				// Order type, which these items no longer have.
				m_data.ForEach(f => f.ChangeType = PendingChangeType.WriteOffRequest);
				m_data.Save();

				// Asks for a server sync straight after queuing so the request can go out.
				BaseHttpFuncs.SynchronizeWithServer();

				Refresh();

				Toast.MakeText(this, "The request will be sent to the server", ToastLength.Short).Show();
			}
			catch (Exception ex)
			{
                AlertHandler.SendAlert(6865, "A problem occurred in StockUsed.UserChoseToRequestReturn", ex);
			}
		}

		private string GetRequestReturnMessage()
		{
			// The wording depends on the count; for example, 3 items gives "Are you sure you want
			// to return these 3 items?".
			if (m_data.Count == 1)
			{
				return "Are you sure you want to return this item?";
			}

			return "Are you sure you want to return these " + m_data.Count + " items?";
		}

		private void SetUpEditMode()
		{
			// Uses the row saved by OnCreateContextMenu.
			PendingChange change = m_data[m_contextMenuPosition];

			m_levelBeingEdited = LevelList.GetLevel(change.Code);
			// The item's current quantity counts as available again because it came from the same
			// stock. For example, 4.0 available with 2.0 on this item lets the user set up to 6.0.
			m_levelBeingEdited.AvailableQty += change.Qty;

			// Saved before the orientation is locked, so EditReturned can restore it after the
			// popup is confirmed.
			m_originalOrientation = RequestedOrientation;
            RequestedOrientation = ViewSupport.GetOrientation(this);

			StockUsedDetailsPopup popUp = new StockUsedDetailsPopup(this, ListView, change, m_levelBeingEdited.AvailableQty, this);
			popUp.Display();
		}

		private void GetQtyAndMisuse(StockOrderRequest product)
		{
			// AddReturned merges by code, keeping at most one change per product code, which
			// SingleOrDefault relies on; null means the product is new.
			PendingChange exsistingItem = m_data.SingleOrDefault(c => c.Code == product.Code);

			bool? misuseAndAbuse = null;
			string usedForResource = "";

			// A product already in the list opens with its saved misuse answer and resource text.
			// A new one leaves misuse unselected.
			if (exsistingItem != null)
			{
				misuseAndAbuse = exsistingItem.UseAndMisuse;
				usedForResource = exsistingItem.UsedForResource;
			}

			m_originalOrientation = RequestedOrientation;
            RequestedOrientation = ViewSupport.GetOrientation(this);

			// For adds, the maximum is the stock level as it stands, without adding back quantity
			// already pending for this code.
			var stockLevel = LevelList.GetLevel(product.Code);
			StockUsedDetailsPopup popUp = new StockUsedDetailsPopup(this, ListView, product, stockLevel.AvailableQty, this,
			                                                        misuseAndAbuse, usedForResource);
			popUp.Display();
		}

		public void AddReturned(StockOrderRequest product, float qty, string misuseAbuse, string usedForResource)
		{
			try
			{
				// A product already in the list is merged into its existing change, not added
				// twice. For example, 2.0 pending plus 1.5 gives 3.0, and the misuse answer and
				// resource text are replaced by the new ones.
				PendingChange exsistingItem = m_data.SingleOrDefault(c => c.Code == product.Code);

				if (exsistingItem != null)
				{
					exsistingItem.Qty += qty;
					// The popup passes the spinner text, so only "Yes", in any case, marks misuse;
					// "No" gives false.
					exsistingItem.UseAndMisuse = misuseAbuse.ToLower() == "yes";
					exsistingItem.UsedForResource = usedForResource;
					exsistingItem.SaveToDB();
				}
				else
				{
					new PendingChange()
					{
						// New changes get the type and key that Refresh loads for the current
						// mode, so they appear after the reload.
						ChangeType = m_mode == OOStockUsedMode.SpecialOrder ? PendingChangeType.SpecialOrder : PendingChangeType.Order,
						Code = product.Code,
						ExtraInfo = m_mode == OOStockUsedMode.SpecialOrder ? m_jobID.ToString() : "",
						Qty = qty,
						UseAndMisuse = misuseAbuse.ToLower() == "yes",
						UsedForResource = usedForResource,
					}.SaveToDB();
				}

				Refresh();

				// Restored only after a successful save; if saving throws, the orientation stays
				// locked.
				RequestedOrientation = m_originalOrientation;
			}
			catch (Exception ex)
			{
                AlertHandler.SendAlert(6977, "A problem occurred in StockUsed.AddReturned", ex);
			}
		}

		public void EditReturned(PendingChange item, float qty, string misuseAbuse, string usedForResource)
		{
			try
			{
				// The new quantity replaces the old one rather than adding to it, and the item is
				// saved in place.
				item.Qty = qty;
				item.UseAndMisuse = misuseAbuse.ToLower() == "yes";
				item.UsedForResource = usedForResource;
				item.SaveToDB();
				Refresh();

				RequestedOrientation = m_originalOrientation;
			}
			catch (Exception ex)
			{
                AlertHandler.SendAlert(6976, "A problem occurred in StockUsed.EditReturned", ex);
			}
		}

		public override void OnBackPressed()
		{
			try
			{
				base.OnBackPressed();
			}
			catch (Exception ex)
			{
                AlertHandler.SendAlert(6869, "A problem occurred in StockUsed.OnBackPressed", ex);
			}
		}

		void DeleteItem()
		{
			AndroidDialogBox.ShowDialogBox(this, "Delete", "Are you sure you want to delete this item?", "Yes", "No", UserChoseToDeleteItem);
		}

		private void UserChoseToDeleteItem(object sender, DialogClickEventArgs e)
		{
			try
			{
				// The saved row is range-checked against the current list; an out-of-range
				// position deletes nothing.
				if (m_contextMenuPosition >= 0 && m_contextMenuPosition < m_data.Count)
				{
					m_data[m_contextMenuPosition].Delete();
					Refresh();
				}
			}
			catch (Exception ex)
			{
                AlertHandler.SendAlert(6870, "A problem occurred in StockUsed.UserChoseToDeleteItem", ex);
			}
		}

		private void AddItem()
		{
			// Options read by PartLookUp. The picked product comes back through OnActivityResult
			// as a key into ObjectStorer.
			Intent requestIntent = new Intent();
			Bundle extras = new Bundle();
			extras.PutBoolean("isSpecialOrder", false);
			extras.PutBoolean("checkValidDates", false);
			extras.PutBoolean("isoneoffice", true);
			extras.PutBoolean("returnqty", false);
			extras.PutString("guid", "");
			requestIntent.PutExtras(extras);
			requestIntent.SetClass(this, typeof(PartLookUp));
			StartActivityForResult(requestIntent, REQUEST_CODE_ITEM_PICKED);
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			try
			{
				base.OnActivityResult(requestCode, resultCode, data);

				if (resultCode == Result.Ok)
				{
					string guid = data.GetStringExtra("guid");
                    // The product is fetched by the returned key and removed straight away, so
                    // each hand-over is read once.
                    StockOrderRequest product = ObjectStorer.GetData<StockOrderRequest>(guid);
                    ObjectStorer.RemoveData(guid);

					// A missing product is reported and logged, and no popup is opened.
					if (product == null)
					{
						Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
						Log.WriteLog("There was a problem with the [" + ComponentName.ToString() + "] data in the method [" + MethodBase.GetCurrentMethod().Name + "]", ELogType.EXCEPTION);
						return;
					}

					GetQtyAndMisuse(product);
				}
			}
			catch (Exception ex)
			{
                AlertHandler.SendAlert(6871, "A problem occurred in StockUsed.OnActivityResult", ex);
			}
		}
	}

	/// <summary>
	/// Draws each pending change as a vertical stack: the code, the description, the quantity with
	/// a suffix for the mode, an optional red "Misused" label and a separator. Every GetView call
	/// builds a fresh layout.
	/// </summary>
	public class StockUsedListAdapter : BaseAdapter<PendingChange>
	{
		private Activity m_context;
		public PendingChangeList Items;
		/// <summary>
		/// Every layout that GetView returns is appended here and never removed. RemoveHighlight
		/// resets all of them.
		/// </summary>
		List<LinearLayout> m_views;
		OOStockUsedMode m_mode;

		public StockUsedListAdapter(Activity context, PendingChangeList items, OOStockUsedMode mode)
		{
			m_context = context;
			Items = items;

			m_mode = mode;
			m_views = new List<LinearLayout>();
		}

		public override int Count
		{
			get { return Items.Count; }
		}

		public override PendingChange this[int position]
		{
			get { return Items[position]; }
		}

		/// <summary>
		/// Creates a view from the position in the list.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			PendingChange item = Items[position];

			LinearLayout mainLayout = new LinearLayout(m_context);

			mainLayout.Orientation = Orientation.Horizontal;

			LinearLayout nestedLayout = new LinearLayout(m_context);
			nestedLayout.Orientation = Orientation.Vertical;

			mainLayout.AddView(nestedLayout);

			TextView itemView = new TextView(m_context) { Text = item.Code };
			itemView.SetTextColor(Color.Black);
			itemView.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
			nestedLayout.AddView(itemView);

			// The description is blank when the change has no product attached.
			itemView = new TextView(m_context) { Text = item.Product == null ? "" : item.Product.Description };
			itemView.SetTextColor(Color.Black);
			itemView.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
			nestedLayout.AddView(itemView);

			itemView = new TextView(m_context);
			// The quantity shows one decimal. For example, 2 reads "2.0 used" in special-order
			// mode and "2.0 awaiting write off request" in return mode.
			if (m_mode == OOStockUsedMode.SpecialOrder)
				itemView.Text = item.Qty.ToString("0.0") + " used";
			else
				itemView.Text = item.Qty.ToString("0.0") + " awaiting write off request";
			itemView.SetTextColor(Color.Black);
			itemView.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
			nestedLayout.AddView(itemView);

			if (item.UseAndMisuse)
			{
				itemView = new TextView(m_context);
				itemView.Text = "Misused";
				itemView.SetTextColor(Color.Red);
				itemView.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
				nestedLayout.AddView(itemView);
			}

			nestedLayout.AddView(VIEWFuncs.GetSeperator(m_context, Color.Black));

			m_views.Add(mainLayout);

			return mainLayout;
		}

		public void HighlightView(int position)
		{
			// Colours the stored view at that index yellow; RemoveHighlight sets every stored view
			// back to white.
			m_views[position].SetBackgroundColor(Color.Yellow);
			m_views[position].RefreshDrawableState();
		}

		public void RemoveHighlight()
		{
			foreach (LinearLayout view in m_views)
			{
				view.SetBackgroundColor(Color.White);
				view.RefreshDrawableState();
			}
		}

		public override long GetItemId(int position)
		{
			// Row IDs are just positions, so they do not identify a change across reloads.
			return position;
		}
	}
}
