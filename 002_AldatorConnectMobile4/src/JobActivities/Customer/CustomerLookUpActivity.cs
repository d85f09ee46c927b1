/*
 * Runs a customer search screen: the user types text and presses Enter or the search image, and
 * the text is looked up on a background thread by a CustomerLookUp using the current search type.
 * The results come back through LookUpFinished, which switches to the UI thread and fills the
 * list. Tapping a row highlights it and records it, and OK stores that customer in ObjectStorer
 * and returns its guid as the activity result. The options menu switches the search type, which is
 * saved in shared preferences and read back on the next start. When "enableaddnew" is set, an
 * add-customer menu item appears after a lookup and opens a map screen whose returned customer is
 * passed straight back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Aldator.Connect.JobLibrary.JobData;
using Android.Text;
using Android.Views.InputMethods;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.ConnectMobile4.Support;
using Aldator.Connect.Common;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Admin.Customer;

namespace Aldator.ConnectMobile4.JobActivities.Customer
{
    [Activity(Label = "Find a customer")]
    public class CustomerLookUpActivity : BaseListActivity, ICustomerLookUpCallback
    {
        /// <summary>
        /// Search text box; a trailing newline in its text starts a search.
        /// </summary>
        EditText m_filter;
        ImageView m_searchImageView;
        /// <summary>
        /// Current search type, loaded from preferences in OnCreate and changed from the options
        /// menu.
        /// </summary>
        CustomerLookUpType m_searchType;
        CustomerLookUpListAdapter m_adapter;
        /// <summary>
        /// Results shown in the list; a list position indexes straight into this list when a row is
        /// clicked.
        /// </summary>
        List<CustomerProperty> m_results;
        /// <summary>
        /// Row chosen by the user; it is cleared on every new search, so OK needs a fresh
        /// selection.
        /// </summary>
        CustomerProperty m_selectedItem;
        /// <summary>
        /// Public because the list adapter also sets it when it draws the highlighted row, so the
        /// next click can reset that row to white.
        /// </summary>
        public View m_previouslyHighlightedView;
        bool m_sendNewCustomerToServer;
        bool m_enableAddNew;
        /// <summary>
        /// Ensures the add-customer item is added to the menu only once, however many lookups
        /// finish.
        /// </summary>
        bool m_hasAddNewCustomerMenuBeenAdded;

        IMenuItem m_idMenuItem;
        IMenuItem m_addressMenuItem;
        IMenuItem m_postcodeMenuItem;
        IMenuItem m_1stLineaddressMenuItem;
        const string SEARCH_BY_ID_TEXT = "Search by ID";
        const string SEARCH_BY_NAME_TEXT = "Search by name / organisation";
        const string SEARCH_BY_ADDRESS_TEXT = "Search by 1st line of address";
        const string SEARCH_BY_POSTCODE_TEXT = "Search by postcode";
        const string TICK = "√ ";
        const string ADD_MANUALLY_TEXT = "Add new customer";
        const string MAP_SEARCH_TEXT = "Search on map";
        /// <summary>
        /// Menu kept from OnCreateOptionsMenu so LookUpFinished can add an item later; it stays
        /// null until the menu has been created.
        /// </summary>
        IMenu m_menu;
        /// <summary>
        /// Set only when a child activity returns Ok; this, together with
        /// m_sendNewCustomerToServer, decides whether the returned customer is posted to the
        /// server.
        /// </summary>
        bool m_newCustomerAdded;        

        public CustomerLookUpActivity()
        {
            // Set before OnCreate runs so that its check on a reset job cache applies to this
            // screen.
            IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.customerlookup);

            m_searchType = GetSearchType();

            RequestedOrientation = ViewSupport.GetOrientation(this);

            // If the app storage reports a reset job cache, the screen closes at once and none of
            // the views or handlers below are set up.
            if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
            {
                Log.WriteLog("Exiting activity [" + this.ComponentName.ClassName + "] as cache has been reset and job data is not present",
                    ELogType.INFO);

                this.Finish();
                return;
            }

            m_enableAddNew = Intent.GetBooleanExtra("enableaddnew", false);
            m_sendNewCustomerToServer = Intent.GetBooleanExtra("sendnewcustomertoserver", false);
            
            m_filter = FindViewById<EditText>(Resource.Id.customerlookupfilter);
            m_filter.TextChanged += filterTextChanged;
            m_filter.AddBorderToView(this);

            m_searchImageView = FindViewById<ImageView>(Resource.Id.customerlookupsearchbutton);
            m_searchImageView.Click += m_searchImageView_Click;

            ListView.ItemClick += ListView_ItemClick;

            // ArrangeImageView sizes the controls from m_filter.Height, which Android reports as
            // zero before layout, so it runs after a 100 ms pause.
            new Pause(100, ArrangeImageView, this).PauseOnAnotherThread();

            FindViewById<Button>(Resource.Id.customerlookupok).Click += okButton_Click;
        }

        private void filterTextChanged(Object sender, TextChangedEventArgs e)
        {
            try
            {
                // e.Text holds the whole current text of the box, so the last character shows
                // whether Enter was just typed.
                List<char> content = e.Text.ToList();

                if (content.Count > 0)
                {
                    char lastChar = content.ElementAt(content.Count - 1);

                    if (lastChar == '\n')
                    {
                        // Removes the newline, e.g. "smith\n" becomes "smith". Setting the text
                        // fires this handler again, but the new last character is not a newline,
                        // so it does not search twice.
                        string searchText = new string(content.GetRange(0, content.Count - 1).ToArray());
                            m_filter.Text = searchText;

                        Search(searchText);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6624, "A problem occurred in filterTextChanged", ex, EAlertType.ERROR_POPUP);
            }
        }

        void okButton_Click(object sender, EventArgs e)
        {
            if (m_selectedItem == null)
            {
                Toast.MakeText(this, "You must select an item", ToastLength.Short).Show();                
                return;
            }

            ReturnChosenCustomer(m_selectedItem);
        }

        private void ReturnChosenCustomer(CustomerProperty customer)
        {
            // The object itself is not put in the intent. It is kept in ObjectStorer, and the
            // caller gets its guid key in the "guid" extra.
            string guid = ObjectStorer.AddData(customer);
            ReturnChosenCustomer(guid);
        }

        private void ReturnChosenCustomer(string guid)
        {
            Intent intent = new Intent();
            Bundle data = new Bundle();
            data.PutString("guid", guid);
            intent.PutExtras(data);
            // The result is set before any server call, and it carries only the guid.
            SetResult(Result.Ok, intent);

            CustomerProperty property = ObjectStorer.GetData<CustomerProperty>(guid);

            // Only customers that came back from the add/map child activity are sent, and only if
            // the caller asked for it.
            if (m_newCustomerAdded && m_sendNewCustomerToServer)
            {
                SendNewCustomerToServer(property);
            }

            this.Finish();
        }

        /// <summary>
        /// Gives the new customer a temporary ID and sends it straight to the server
        /// </summary>
        /// <param name="property"></param>
        private void SendNewCustomerToServer(CustomerProperty property)
        {
            // Overwrites the customer's ID before a "New" request is sent for it.
            property.CustomerID = GetTempID();
            New request = new New(property);
            request.SendMessage("New customer", false);
        }

        /// <summary>
        /// Builds a 20-character ID: a GUID's 32 hex digits without hyphens, cut to the first 19,
        /// with a leading "-".
        /// </summary>
        private string GetTempID()
        {
            string guid = Guid.NewGuid().ToString();
            guid = guid.Replace("-", "");
            guid = guid.Substring(0, 19);

            guid = "-" + guid;
            return guid;
        }

        

        /// <summary>
        /// Marks the result Canceled so the caller gets no guid.
        /// </summary>
        public override void OnBackPressed()
        {
            Intent intent = new Intent();
            SetResult(Result.Canceled, intent);
            Finish();

            base.OnBackPressed();
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            SipManager.HideSIP(this, m_filter.WindowToken);
            // Row positions match m_results because the adapter is built from the same list.
            m_selectedItem = m_results[e.Position];
            HighlightView(e.View, e.Position);
        }

        /// <summary>
        /// Resets the previously highlighted row to white, then greys the tapped row. It also
        /// records the position in the adapter so the highlight is redrawn correctly when rows are
        /// recycled.
        /// </summary>
        void HighlightView(View view, int position)
        {
            if (m_previouslyHighlightedView != null)
            {
                m_previouslyHighlightedView.SetBackgroundColor(Color.White);
                view.Tag = "N";
                m_previouslyHighlightedView = null;
            }

            LinearLayout ll = (LinearLayout)view;
            m_adapter.HighlightedIndex = position;
            ll.SetBackgroundColor(Color.Gray);
            // A tag of "Y" stops the adapter from reusing this row for another position.
            view.Tag = "Y";
            m_previouslyHighlightedView = ll;
        }

        private void m_searchImageView_Click(object sender, EventArgs e)
        {
            try
            {
                Search();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6625, "A problem occurred in m_searchImageView_Click", ex, EAlertType.ERROR_POPUP);
            }
        }

        private void Search()
        {
            Search(m_filter.Text);            
        }

        private void Search(string text)
        {
            // Blank or whitespace-only text is rejected with a toast, and no lookup thread is
            // started.
            if (text.Trim() == "")
            {
                Toast.MakeText(this, "You must enter some search text", ToastLength.Short).Show();
                return;
            }

            m_selectedItem = null;

            Log.WriteLog("Customer look up of [" + text + "] and of type [" + m_searchType.ToString() + "]", ELogType.FLOW);

            // The lookup runs off the UI thread and reports back through this activity's
            // LookUpFinished.
            Thread thread = new Thread(new CustomerLookUp(m_searchType, text, this).ServerLookUp);
            thread.Start(); 
        }

        private void ArrangeImageView()
        {
            int editTextHeight = m_filter.Height;
            m_searchImageView.LayoutParameters = new LinearLayout.LayoutParams(editTextHeight, editTextHeight);            
            m_searchImageView.SetImageResource(Resource.Drawable.search);

            SizePixels screenSize = ViewSupport.GetScreenSizePixels(this);

            // The text box takes 85% of the width left after the square search image, e.g. screen
            // 1080 px and box height 100 px gives (1080-100)*0.85 = 833 px, with a 10 px right
            // margin.
            int editTextWidth = (int)((float)(screenSize.Width - editTextHeight) * 0.85);
            LinearLayout.LayoutParams editTextLayoutParam = new LinearLayout.LayoutParams(editTextWidth, editTextHeight);
            editTextLayoutParam.SetMargins(0, 0, 10, 0);
            m_filter.LayoutParameters = editTextLayoutParam;

            InputMethodManager im = (InputMethodManager)GetSystemService(Context.InputMethodService);
            im.ShowSoftInput(m_filter, ShowFlags.Implicit);        
        }

        /// <summary>
        /// Called by the lookup when it finishes. All UI work is posted to the activity thread, and
        /// a null result is treated as no customers.
        /// </summary>
        public void LookUpFinished(CustomerLookUp results)
        {
            ActivitySupport.RunOnActivityThread(this, delegate()
            {
                try
                {                    
                    if (results != null)
                    {
                        PopulateListView(results.Customers);
                    }
                    else
                    {
                        PopulateListView(new List<CustomerProperty>());
                    }

                    HideIM();

                    // The add-customer item is offered only if the caller enabled it and the
                    // options menu already exists.
                    if (m_enableAddNew && m_menu != null)
                    {
                        this.AddAddManuallyMenu();
                        this.DisplayNoCustomersToast(results);
                    }
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(6694, "A problem occurred in CustomerActivity.LookUpFinished.", ex,
                        EAlertType.ERROR_POPUP);
                    Toast.MakeText(this, "A problem occurred showing the results. Please contact support.", ToastLength.Long).Show();
                }
            });
        }

        private void AddAddManuallyMenu()
        {
            if (!m_hasAddNewCustomerMenuBeenAdded)
            {
                this.m_menu.Add(ADD_MANUALLY_TEXT).SetShowAsAction(ShowAsAction.Never);
                m_hasAddNewCustomerMenuBeenAdded = true;
            }
        }

        /// <summary>
        /// Shown for a null result, a null customer list or an empty customer list.
        /// </summary>
        private void DisplayNoCustomersToast(CustomerLookUp results)
        { 
            if(results == null || results.Customers == null || results.Customers.Count == 0)
            {
                Toast.MakeText(this, "No customers were returned. You can add a new customer via the menu.", ToastLength.Long).Show();
            }
        }

        private void HideIM()
        {
            InputMethodManager im = (InputMethodManager)GetSystemService(Context.InputMethodService);
            // Uses the focused view's window token, so it depends on some view having focus.
            im.HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);
        }

        /// <summary>
        /// For an empty or null list the adapter is removed and m_results keeps its old contents.
        /// Otherwise a new adapter is built, with no row highlighted.
        /// </summary>
        private void PopulateListView(List<CustomerProperty> list)
        {
            if (list == null || list.Count == 0)
            {
                ListAdapter = null;  
                return;
            }

            m_results = list;
            m_adapter = new CustomerLookUpListAdapter(this, list);
            ListAdapter = m_adapter;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            m_menu = menu;
            m_idMenuItem = menu.Add(SEARCH_BY_ID_TEXT);
            m_idMenuItem.SetShowAsAction(ShowAsAction.Never);
            m_addressMenuItem = menu.Add(SEARCH_BY_NAME_TEXT);
            m_addressMenuItem.SetShowAsAction(ShowAsAction.Never);
            m_postcodeMenuItem = menu.Add(SEARCH_BY_POSTCODE_TEXT);
            m_postcodeMenuItem.SetShowAsAction(ShowAsAction.Never);
            m_1stLineaddressMenuItem = menu.Add(SEARCH_BY_ADDRESS_TEXT);
            m_1stLineaddressMenuItem.SetShowAsAction(ShowAsAction.Never);

            // Adds the tick to whichever item matches the current search type.
            SetMenuItemText();

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Exactly one of the four search items gets the TICK prefix, the one matching
        /// m_searchType. The others get their plain text back.
        /// </summary>
        private void SetMenuItemText()
        {
            //Shows ticked item with relevant searchtype
            if (m_searchType == CustomerLookUpType.SearchByCustomerID)
            {
                m_idMenuItem.SetTitle(TICK + SEARCH_BY_ID_TEXT);
            }
            else
            {
                m_idMenuItem.SetTitle(SEARCH_BY_ID_TEXT);
            }

            if (m_searchType == CustomerLookUpType.SearchByName_Organisation)
            {
                m_addressMenuItem.SetTitle(TICK + SEARCH_BY_NAME_TEXT);
            }
            else
            {
                m_addressMenuItem.SetTitle(SEARCH_BY_NAME_TEXT);
            }

            if (m_searchType == CustomerLookUpType.SearchByPostCode)
            {
                m_postcodeMenuItem.SetTitle(TICK + SEARCH_BY_POSTCODE_TEXT);
            }
            else
            {
                m_postcodeMenuItem.SetTitle(SEARCH_BY_POSTCODE_TEXT);
            }

            if(m_searchType == CustomerLookUpType.SearchByFirstLineOfAddress)
            {
                m_1stLineaddressMenuItem.SetTitle(TICK + SEARCH_BY_ADDRESS_TEXT);
            }
            else
            {
                m_1stLineaddressMenuItem.SetTitle(SEARCH_BY_ADDRESS_TEXT);
            }
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            // Titles are matched with Contains because a search item's title may start with TICK.
            // The add-customer titles are fixed, so they are compared exactly.
            string title = item.TitleFormatted.ToString();
            bool shouldStoreItemType = true;

            if (title.Contains(SEARCH_BY_ID_TEXT))
            {
                m_searchType = CustomerLookUpType.SearchByCustomerID;
            }
            else if (title.Contains(SEARCH_BY_NAME_TEXT))
            {
                m_searchType = CustomerLookUpType.SearchByName_Organisation;
            }
            else if (title.Contains(SEARCH_BY_POSTCODE_TEXT))
            {
                m_searchType = CustomerLookUpType.SearchByPostCode;
            }
            else if (title.Contains(SEARCH_BY_ADDRESS_TEXT))
            {
                m_searchType = CustomerLookUpType.SearchByFirstLineOfAddress;
            }
            else if(title == ADD_MANUALLY_TEXT)
            {
                // The add-customer item opens the map search screen (request code 2).
                AddNewUserFromMap();
                shouldStoreItemType = false;
            }
            else if(title == MAP_SEARCH_TEXT)
            {
                AddNewUserFromMap();
                shouldStoreItemType = false;
            }

            // Any item other than the two add-customer ones re-saves the current search type and
            // redraws the ticks, even if it matched none of the titles.
            if (shouldStoreItemType)
            {
                StoreSearchType();
                SetMenuItemText();
            }

            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// Stores the search type to local storage.
        /// This means we can retrieve it later and it acts as the default search method.
        /// </summary>
        void StoreSearchType()
        {
            ISharedPreferencesEditor editor = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this).Edit();
            // Saved as the enum's name, which GetSearchType parses back.
            editor.PutString("CustomerSearchMode", m_searchType.ToString());
            editor.Commit();
        }
        
        /// <summary>
        /// Returns the preferred way to search for customers from local storage.
        /// </summary>
        /// <returns></returns>
        private CustomerLookUpType GetSearchType()
        {
            // Defaults to name/organisation search when nothing is saved or the saved text does
            // not parse.
            CustomerLookUpType searchType = CustomerLookUpType.SearchByName_Organisation;
            string preferredSearchMode = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this).GetString("CustomerSearchMode", "");
            
            if(preferredSearchMode != "")
            {
                searchType = (CustomerLookUpType)Aldator.Common.TConverting.EnumParse(preferredSearchMode, CustomerLookUpType.SearchByName_Organisation, 6763);
            }

            return searchType;
        }

        private void AddNewUser()
        {
            Intent intent = new Intent();
            intent.SetClass(this, typeof(AddNewCustomer));

            Bundle bundle = new Bundle();
            bundle.PutString("guid", "");
            intent.PutExtras(bundle);
            StartActivityForResult(intent, 1);
        }

        private void AddNewUserFromMap()
        {
            Intent intent = new Intent();
            intent.SetClass(this, typeof(MapCustomerSearch));
            StartActivityForResult(intent, 2);
        }        

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Any request code that returns Ok is treated as a new customer. Its guid is passed
            // straight back to this screen's caller, and this screen then finishes.
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok)
            {
                m_newCustomerAdded = true;
                string guid = data.GetStringExtra("guid");
                ReturnChosenCustomer(guid);
            }
        }        
    }
}
