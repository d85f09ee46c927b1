/*
 * Lets the user pick one stock item from a locally stored list and, optionally, a quantity, then
 * returns the choice to the calling activity. Intent extras choose the data source (OneOffice or
 * standard), whether a quantity is asked for and whether an existing entry is being edited. The
 * list is reloaded from the database on each search, menu change or icon tap, and a fresh
 * PartsLookUpListAdapter is built over the same list object that item clicks index into. On OK the
 * chosen StockOrderRequest is put into ObjectStorer and only its guid goes back in the result
 * intent.
 */
using System;
using System.Data;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Aldator.ConnectMobile4.Support;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Aldator.Connect.JobLibrary.OneOfficeStock;
using Android.Widget;
using Java.Lang;
using System.Reflection;
using Android.Views.InputMethods;
using System.Collections.Generic;
using System.Linq;
using Aldator.Connect.Common;
using Aldator.Common;
using Aldator.Common.DataStorage;

namespace Aldator.ConnectMobile4.Stock.PartsLookUp
{
	[Activity(Label = "Choose a Part")]
	public class PartLookUp : BaseListActivity
	{
		/// <summary>
		/// Holds the current search result; ListView_ItemClick indexes it by row position, so it
		/// must always be the same list the adapter was built from.
		/// </summary>
		private ListStockOrderRequest m_stockProducts;
		private StockOrderRequest m_selectedItem;

		private Button m_buttonOK;
		private Button m_buttonPlus;
		private Button m_buttonMinus;
		private EditText m_txtQty;
		/// <summary>
		/// Upper bound for the plus button and for OK validation; at float.MaxValue it never limits
		/// in practice.
		/// </summary>
		private float m_maxQty = float.MaxValue;
		/// <summary>
		/// float.Epsilon is the smallest positive float, so any quantity of zero or below fails the
		/// minimum checks.
		/// </summary>
		private float m_minQty = float.Epsilon;
		private EditText m_txtFilter;
		private ImageView m_searchImageView;
		private bool m_isEditMode;
		private string m_guid;
		private bool m_isOneOffice;
		private bool m_isOneOfficeDonate;
		private bool m_filterStockTakeItems = false;
		/// <summary>
		/// Inverted into StockOrderRequest.IsUsedPart when OK is pressed.
		/// </summary>
		private bool m_isSpecialOrder = true;
		private bool m_filterByDescription = true;
		/// <summary>
		/// When false the quantity controls are hidden, validation is skipped and a quantity of 0
		/// is returned.
		/// </summary>
		private bool m_returnqty = true;
		private bool m_checkValidDates = true;

		private IMenuItem m_descriptionMenuItem;
		private IMenuItem m_codeMenuItem;

		private IMenuItem m_vanStockMenuItem;
		private bool m_onlyDisplayVanStock;

		/// <summary>
		/// Stock template of the current user; it stays null if the lookup finds no row or fails,
		/// which turns off the van stock menu option.
		/// </summary>
		private string m_userStockTemplate = null;

		private PartsLookUpListAdapter m_partListAdapter;

		public PartLookUp() : base()
		{
			IsJobDataLoaded = true;
		}

		protected override void OnCreate(Bundle bundle)
		{
			try
			{
				base.OnCreate(bundle);

				SetContentView(Resource.Layout.Stock_Vehicle_PartLookUp);

				if (IsJobDataLoaded)
				{
					// Leaves straight away when the cached job data has been reset, because the
					// screen depends on it.
					if (AppStorage.GetAppStorageInstance().JobDataReset)
					{
						Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.eWarning);
						Finish();
						return;
					}
				}
				if (Aldator.Connect.Common.TSetupBase.User.CompanyID.Contains("dalrorio"))
				{
					this.Title = "Choose Stock";
				}

				m_isOneOfficeDonate = Intent.GetBooleanExtra("oneofficedonate", false);
				m_isSpecialOrder = Intent.GetBooleanExtra("isSpecialOrder", true);
				m_isOneOffice = Intent.GetBooleanExtra("isoneoffice", false);
				m_returnqty = Intent.GetBooleanExtra("returnqty", true);
				m_filterStockTakeItems = Intent.GetBooleanExtra("filterStockTakeItems", false);

				FindControls();
				AssignEventHandlers();

				GetCurrentUsersSkillSet();

				if (!m_returnqty)
				{
					FindViewById<LinearLayout>(Resource.Id.linearlayout_quantity).Visibility = ViewStates.Gone;
					FindViewById<TextView>(Resource.Id.txt_quantity).Visibility = ViewStates.Gone;
				}

				// Both branches remove the OneOffice levels row from the layout; only the load
				// call differs.
				if (m_isOneOffice)
				{
					LinearLayout row2 = FindViewById<LinearLayout>(Resource.Id.linearLayout_row2);
					LinearLayout row3 = FindViewById<LinearLayout>(Resource.Id.linearLayout_OOLevels);
					row2.RemoveView(row3);
					// The OneOffice load passes no code or description filter and orders by code.
					m_stockProducts = ListStockOrderRequest.LoadFromDBOneOffice(null, null, "code");
				}
				else
				{
					m_checkValidDates = Intent.GetBooleanExtra("checkValidDates", true);
					LinearLayout row2 = FindViewById<LinearLayout>(Resource.Id.linearLayout_row2);
					LinearLayout row3 = FindViewById<LinearLayout>(Resource.Id.linearLayout_OOLevels);
					row2.RemoveView(row3);
					m_stockProducts = ListStockOrderRequest.LoadFromDB(m_checkValidDates, m_filterStockTakeItems);
				}
				// The supplier is shown only for the standard (non-OneOffice) stock list.
				m_partListAdapter = new PartsLookUpListAdapter(this, m_stockProducts, m_userStockTemplate, !m_isOneOffice);
				ListAdapter = m_partListAdapter;

				ListView.ItemClick += ListView_ItemClick;

				m_guid = Intent.GetStringExtra("guid");
				// Edit mode pre-fills the form from the PartInProgress stored under the given
				// guid.
				if (m_guid != "")
				{
					m_isEditMode = true;
					PartInProgress part = ObjectStorer.GetData<PartInProgress>(m_guid);
					if (part == null)
					{
						// tell the user there was a problem & then get out
						Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
						Log.WriteLog("There was a problem with the [" + ComponentName + "] data in the method [" + MethodBase.GetCurrentMethod().Name + "]", ELogType.eError);
						ObjectStorer.RemoveData(m_guid);
						this.Finish();
						return;
					}
					double qty = part.GetDisplayQuantity();
					string qtyAsString;
					// A zero quantity shows as an empty box rather than "0.0", matching the
					// plus/minus handlers.
					if (qty == 0)
					{
						qtyAsString = "";
					}
					else
					{
						qtyAsString = qty.ToString("0.0");
					}
					m_txtQty.SetText(qtyAsString, TextView.BufferType.Normal);
					if (m_stockProducts.Count > 0)
					{
						m_selectedItem = m_stockProducts[0];
					}
					// Searching on the part's description narrows the list to it;
					// FilterStockProducts clears any selection, so the user must tap a row again.
					m_txtFilter.Text = part.ItemData.Description;
					FilterStockProducts();
				}

				// don't popup the keyboard on activity load
				Window.SetSoftInputMode(SoftInput.StateHidden);

				ListView.FastScrollEnabled = true;
				ListView.FastScrollAlwaysVisible = true;
				// Sizing is deferred through Pause with a 100 delay so it can read the filter
				// box's measured height.
				new Pause(100, ArrangeImageView, this).PauseOnAnotherThread();
			}
			catch (System.Exception theException)
			{
				Toast.MakeText(this, "A problem occurred loading this screen. Please contact support",
					ToastLength.Long).Show();
				AlertHandler.SendAlert(6952, "A problem occurred in PartLookUp.OnCreate", theException,
					(int) AlertHandler.Severity.ERROR);
				Finish();
			}
		}

		/// <summary>
		/// Makes the search icon a square as tall as the filter box and sets the filter box width.
		/// For example, on a 1080 px wide screen with a 120 px box, the width is (1080 - 120) *
		/// 0.85 = 816 px, with a 10 px right margin.
		/// </summary>
		private void ArrangeImageView()
		{
			int txtHeight = m_txtFilter.Height;
			m_searchImageView.LayoutParameters = new LinearLayout.LayoutParams(txtHeight, txtHeight);
			m_searchImageView.SetImageResource(Resource.Drawable.ic_action_search);
			SizePixels sp = ViewSupport.GetScreenSizePixels(this);
			var layoutparams = new LinearLayout.LayoutParams((int)((sp.Width - txtHeight) * 0.85), txtHeight);
			layoutparams.SetMargins(0, 0, 10, 0);
			m_txtFilter.LayoutParameters = layoutparams;
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			try
			{
				// Item ids 0, 1 and 2 are matched in OnMenuItemSelected; the leading "√ " marks
				// the active option.
				m_descriptionMenuItem = menu.Add(0, 0, 0, "√ Search by Description");
				m_descriptionMenuItem.SetShowAsAction(ShowAsAction.WithText);

				m_codeMenuItem = menu.Add(0, 1, 0, "Search by Code");
				m_codeMenuItem.SetShowAsAction(ShowAsAction.WithText);

				// The van stock option is added only when the user's template occurs in at least
				// one loaded item.
				if (AreVanStockItemsPresent())
				{
					m_vanStockMenuItem = menu.Add(0, 2, 0, "Only display van stock");
					m_vanStockMenuItem.SetShowAsAction(ShowAsAction.WithText);
				}

				return base.OnCreateOptionsMenu(menu);
			}
			catch (System.Exception theException)
			{
				AlertHandler.SendAlert(6599, "A problem occurred in PartLookUp.OnCreateOptionsMenu", theException,
					(int) AlertHandler.Severity.ERROR);
				return false;
			}
		}

		/// <summary>
		/// Gathers every stock template across all loaded products and checks whether the user's
		/// template is among them; with no products or no template it returns false.
		/// </summary>
		private bool AreVanStockItemsPresent()
		{
			if (m_stockProducts == null || m_userStockTemplate == null)
				return false;

			List<string> allStockTemplates = m_stockProducts.SelectMany(s => s.StockTemplates).Distinct().ToList();
			return allStockTemplates.Contains(m_userStockTemplate);
		}

		public override bool OnMenuItemSelected(int featureId, IMenuItem item)
		{
			if (item.ItemId == 0)
			{
				m_descriptionMenuItem.SetTitle("√ Search by Description");
				m_codeMenuItem.SetTitle("Search by Code");
				m_filterByDescription = true;
			}
			else if (item.ItemId == 1)
			{
				m_descriptionMenuItem.SetTitle("Search by Description");
				m_codeMenuItem.SetTitle("√ Search by Code");
				m_filterByDescription = false;
			}
			else if (item.ItemId == 2)
			{
				// The van stock toggle keeps no separate state for the menu; it reads its current
				// state from the checkmark in the item's own title.
				if (m_vanStockMenuItem.TitleFormatted.ToString().Contains("√ "))
				{
					m_vanStockMenuItem.SetTitle("Only display van stock");
					m_onlyDisplayVanStock = false;
				}
				else
				{
					m_vanStockMenuItem.SetTitle("√ Only display van stock");
					m_onlyDisplayVanStock = true;
				}
			}

			// The list is reloaded after any menu choice, so a change of search mode or van stock
			// filter takes effect at once.
			FilterStockProducts();

			return base.OnMenuItemSelected(featureId, item);
		}

		void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// The position is valid here only because the adapter's Parts and m_stockProducts are
			// the same list.
			m_selectedItem = m_stockProducts[e.Position];
			HighlightView(e.View, e.Position);
		}

		private void FindControls()
		{
			m_buttonOK = FindViewById<Button>(Resource.Id.button_ok);
			// nothing to be done in case of cancel
			m_buttonPlus = FindViewById<Button>(Resource.Id.button_PartWarrantyClaim_Plus);
			m_buttonMinus = FindViewById<Button>(Resource.Id.button_PartWarrantyClaim_Minus);

			m_txtFilter = FindViewById<EditText>(Resource.Id.txt_filter);
			m_searchImageView = FindViewById<ImageView>(Resource.Id.search_image);
			m_txtQty = FindViewById<EditText>(Resource.Id.txt_PartWarrantyClaim_Quantity);

			ViewSupport.AddBorderToView(m_txtFilter, this);
			ViewSupport.AddBorderToView(m_txtQty, this);
		}

		private void AssignEventHandlers()
		{
			m_buttonOK.Click += m_buttonOK_Click;
			m_buttonPlus.Click += m_buttonPlus_Click;
			m_buttonMinus.Click += m_buttonMinus_Click;

			m_searchImageView.Click += m_searchImageView_Click;
		}

		void m_searchImageView_Click(object sender, EventArgs e)
		{
			// hide the keyboard
			InputMethodManager manager = (InputMethodManager)GetSystemService(Context.InputMethodService);
			View focus = this.CurrentFocus;
			if (focus != null)
			{
				manager.HideSoftInputFromWindow(focus.WindowToken,
					HideSoftInputFlags.NotAlways);
			}
			FilterStockProducts();
		}

		void m_spinnerManufacturer_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			FilterStockProducts("description");
		}

		/// <summary>
		/// Orders results by the same column that the filter text is matched against.
		/// </summary>
		void FilterStockProducts()
		{
			if (m_filterByDescription)
			{
				FilterStockProducts("description");
			}
			else
			{
				FilterStockProducts("code");
			}
		}

		void FilterStockProducts(string orderBy)
		{
			// The selection is cleared because the reload replaces the list, and an old row
			// position or item would no longer match it.
			m_selectedItem = null;
			string code = "";
			string description = "";

			// The filter text goes to either the code or the description argument, never both; the
			// other stays empty.
			if (m_filterByDescription)
			{
				description = m_txtFilter.Text;
			}
			else
			{
				code = m_txtFilter.Text;
			}

			if (m_isOneOffice)
			{
				m_stockProducts = ListStockOrderRequest.LoadFromDBOneOffice(code, description, orderBy);
			}
			else
			{
				m_stockProducts = ListStockOrderRequest.LoadFromDB(m_checkValidDates, code, description, orderBy, m_filterStockTakeItems);

				// The van stock restriction is applied in memory, and only on the standard list,
				// keeping items whose StockTemplates include the user's template.
				if (m_onlyDisplayVanStock)
				{
					m_stockProducts = new ListStockOrderRequest(m_stockProducts.Where(s => s.StockTemplates.Contains(m_userStockTemplate)));
				}
			}

			// A new adapter starts with no highlighted row, matching the cleared selection.
			m_partListAdapter = new PartsLookUpListAdapter(this, m_stockProducts, m_userStockTemplate, !m_isOneOffice);
			ListAdapter = m_partListAdapter;
		}

		void m_buttonMinus_Click(object sender, EventArgs e)
		{
			// Text that will not parse counts as 0, so the button still works on bad input.
			float qty = 0;
			if (m_txtQty.Text != "")
			{
				try
				{
					qty = TConverting.ToFloat(m_txtQty.Text);
				}
				catch (System.Exception)
				{
				}
			}
			qty--;
			// Anything that drops below the minimum becomes 0 and the box is cleared. For example,
			// 1 becomes 0 and shows empty, and 0.5 becomes -0.5 and then 0.
			if (qty < m_minQty)
			{
				qty = 0;
			}
			m_txtQty.Text = (qty == 0 ? "" : qty.ToString());
		}

		void m_buttonPlus_Click(object sender, EventArgs e)
		{
			float qty = 0;
			if (m_txtQty.Text != "")
			{
				try
				{
					qty = TConverting.ToFloat(m_txtQty.Text);
				}
				catch (System.Exception)
				{
				}
			}
			qty++;
			// Clamps to m_maxQty, so the box never shows more than the maximum.
			if (qty > m_maxQty)
			{
				qty = m_maxQty;
			}
			m_txtQty.Text = qty.ToString();
		}

		void m_buttonOK_Click(object sender, EventArgs e)
		{
			if (m_selectedItem == null)
			{
				MessageBox.Show("You must choose an item", "No item.");
				return;
			}
			bool wasThereAProblem;
			float qty = 0;
			// Checks run in order: parse, minimum, maximum, whole number, OneOffice availability.
			// The first check that fails shows a message and keeps the screen open.
			if (m_returnqty)
			{
				qty = ReadQuantity(out wasThereAProblem);
				if (wasThereAProblem)
				{
					MessageBox.Show("You must enter a valid number for the quantity", "Invalid Number");
					return;
				}
				if (qty < m_minQty)
				{
					MessageBox.Show("The quantity must be over " + m_minQty.ToString("0.0"), "Quantity too small");
					return;
				}
				if (qty > m_maxQty)
				{
					MessageBox.Show("The quantity must be less than / equal to " + m_maxQty.ToString("0.0"), "Quantity too big");
					return;
				}
				if (OOStockHelpers.IntegersOnly())
				{
					// With integers only, a fractional part fails the check; for example 2.5 % 1
					// is 0.5 and is rejected.
					if ((qty % 1) != 0)
					{
						MessageBox.Show("The quantity must be a positive whole number", "Quantity must be whole number");
						return;
					}
				}
				// When the item carries a OneOffice level, the quantity may not exceed what is
				// available there.
				if (m_selectedItem.OneOfficeLevel != null)
				{
					if (qty > m_selectedItem.OneOfficeLevel.AvailableQty)
					{
						MessageBox.Show("There are only " + m_selectedItem.OneOfficeLevel.AvailableQty.ToString() + " items available. Please enter a smaller quantity.", "Quantity too big");
						return;
					}
				}
			}
			m_selectedItem.Quantity = qty;
			m_selectedItem.IsUsedPart = !m_isSpecialOrder;

			Bundle bundle = new Bundle();
			// The item itself travels through ObjectStorer; the caller gets only the new guid and
			// the edit flag.
			string guid = ObjectStorer.AddData(m_selectedItem);
			bundle.PutString("guid", guid);
			bundle.PutBoolean("editmode", m_isEditMode);

			Intent intent = new Intent();
			intent.PutExtras(bundle);
			SetResult(Result.Ok, intent);
			// The entry that was being edited is dropped from ObjectStorer, since the result is
			// stored under a new guid.
			if (m_guid != null && m_guid != "")
			{
				ObjectStorer.RemoveData(m_guid);
			}
			Finish();
		}

		/// <summary>
		/// Returns 0 with wasThereAProblem set when TConverting.ToFloat throws.
		/// </summary>
		private float ReadQuantity(out bool wasThereAProblem)
		{
			float qty = 0;

			wasThereAProblem = false;
			try
			{
				qty = TConverting.ToFloat(m_txtQty.Text);
			}
			catch (System.Exception)
			{
				wasThereAProblem = true;
			}

			return qty;
		}

		private void HighlightView(View view, int position)
		{
			LinearLayout layout = (LinearLayout)view;
			// The adapter is redrawn so that only the clicked row is painted gray.
			m_partListAdapter.HighlightedIndex = position;
			m_partListAdapter.NotifyDataSetChanged();
		}

		public override void OnBackPressed()
		{
			base.OnBackPressed();
			// The edited entry is also removed on back, so a cancelled edit does not leave it in
			// ObjectStorer.
			if (m_guid != null && m_guid != "")
			{
				ObjectStorer.RemoveData(m_guid);
			}
			Intent intent = new Intent();
			SetResult(Result.Canceled, intent);
			Finish();
		}

		private void GetCurrentUsersSkillSet()
		{
			m_userStockTemplate = null;

			try
			{
				// Looks up the stocktemplate column of the current user's row in the system
				// database, with the user id passed through DatabaseSQLite.Sanitize; the first
				// column of the first row is used.
				string query = "SELECT stocktemplate FROM users WHERE id = '" + DatabaseSQLite.Sanitize(TSetupBase.User.UserID) + "'";
				DataTable result = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
				if (result.Rows.Count > 0)
				{
					m_userStockTemplate = result.Rows[0].ItemArray[0].ToString();
				}
			}
			catch (System.Exception theException)
			{
				// A failed lookup is only reported as a warning; the screen carries on with no
				// user template.
				AlertHandler.SendAlert(6129, "Unable to find stock template for user " + TSetupBase.User.UserID, theException, (int)AlertHandler.Severity.WARNING);
			}
		}
	}
}
