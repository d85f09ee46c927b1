/*
 * Shows which users hold a given quantity of a stock item. OnCreate reads the item code, quantity
 * and description from the intent, then QueryServer replaces the requested orientation and starts
 * a background thread that sends a Request and parses the reply into m_userData. The thread's
 * finally block always posts back to the UI thread, which restores the orientation, completes the
 * processing display and shows a toast; only a non-empty result binds a new
 * UsersWithItemListAdapter. The "Check again" menu item reruns the same query. The adapter builds
 * each row fresh and lets the phone number text or its icon start a call.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.OneOfficeStock;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.Availability;
using Aldator.ConnectMobile4.Support;
using static Android.Widget.AdapterView;

namespace Aldator.ConnectMobile4.OneOfficeStock.Availability
{
    [Activity(Label = "Users with Stock")]
    public class UsersWithItem : BaseListActivity
    {
        /// <summary>
        /// Code, quantity and description come from the intent extras in OnCreate and are sent
        /// unchanged in every query, including re-queries.
        /// </summary>
        private string m_code;
        private string m_description;
        private float m_qty;
        /// <summary>
        /// Result of the most recent successful query; replaced by each one and read by
        /// PopulateData.
        /// </summary>
        private OOUserStockLevels m_userData;
        private UsersWithItemListAdapter m_adapter;
        /// <summary>
        /// Orientation saved by QueryServer so the UI-thread callback in QueryServerThreaded can
        /// put it back after the query.
        /// </summary>
        private ScreenOrientation m_originalOrientation;

        public UsersWithItem()
        {
            IsJobDataLoaded = false;
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                SetContentView(Resource.Layout.UsersWithStockLayout);

                m_code = Intent.GetStringExtra("code");
                // A missing qty extra gives 0, so the header reads 0.0 and the request is sent
                // with a quantity of zero.
                m_qty = Intent.GetFloatExtra("qty", 0);
                m_description = Intent.GetStringExtra("description");

                var headerText = FindViewById<TextView>(Resource.Id.UsersWithStock_HeaderTextView);
                // The "0.0" format keeps one decimal place: 2 becomes "2.0" and 2.46 becomes
                // "2.5".
                headerText.Text = "The below users have " + m_qty.ToString("0.0") + " of " + m_description;

                var header = FindViewById<LinearLayout>(Resource.Id.UsersWithStock_Layout);
                header.AddView(VIEWFuncs.GetSeperator(this, Color.Black));

                // The first query starts as soon as the screen is built; any exception while
                // building is reported, a toast is shown and the activity closes.
                QueryServer();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6834, "A problem occurred in UsersWithItem.OnCreate", ex, 2);
                Toast.MakeText(this, "A problem occurred displaying this screen. Please contact support.", ToastLength.Long).Show();
                this.Finish();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                // The title doubles as the item's identity, because OnMenuItemSelected compares
                // against this exact text.
                menu.Add("Check again").SetShowAsActionFlags(ShowAsAction.Always);

                return base.OnCreateOptionsMenu(menu);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6839, "A problem occurred in UsersWithItem.OnCreateOptionsMenu()", ex, 2);
                return false;
            }
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            try
            {
                // Matched by title, so renaming the item in OnCreateOptionsMenu without changing
                // this string stops the re-query from running.
                if (item.TitleFormatted.ToString() == "Check again")
                {
                    QueryServer();
                }

                return base.OnMenuItemSelected(featureId, item);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6840, "A problem occurred in UsersWithItem.OnMenuItemSelected()", ex, 2);
                return false;
            }
        }

        /// <summary>
        /// Replaces the requested orientation with the one ViewSupport.GetOrientation returns, then
        /// moves the network work off the UI thread; QueryServerThreaded restores the saved value
        /// when it finishes.
        /// </summary>
        private void QueryServer()
        {
            m_originalOrientation = RequestedOrientation;
            RequestedOrientation = ViewSupport.GetOrientation(this);

            new Thread(new ThreadStart(QueryServerThreaded)).Start();
        }

        private void QueryServerThreaded()
        {
            // Both locals are set by whichever branch runs and read by the UI-thread callback in
            // the finally block, so every outcome, including an exception, produces a toast.
            string toastMessage = null;
            bool reLoadListView = false;

            try
            {
                Thread.Sleep(500);

                Processing.Setup(3);
                Processing.Update("Querying server");

                Request request = new Request(m_code, m_qty, m_description);
                ServerResponseData response = request.SendMessageViaFilePort("Finding users", true);

                if (response.WasMessageSentSuccessfully())
                {
                    // The reply entry matching the sent command is parsed only when its header
                    // result type is ok; any other type gives the generic server error toast.
                    ServerResponseData.ServerResponseItem item = response.GetServerResponseMatchingSentCommandList();
                    if (item.ReturnedData.CHeader.ResultType == ConnectMessageHeader.EResultType.ok)
                    {
                        m_userData = OOUserStockLevels.LoadFromXML(item.ReturnedData.CData.XMLData);
                        // An empty list shows a toast but leaves the list view untouched, so rows
                        // from an earlier query remain on screen.
                        if (m_userData.Count == 0)
                        {
                            toastMessage = "No users have " + m_qty.ToString("0.0") + " of this item";
                        }
                        else
                        {
                            toastMessage = m_userData.Count.ToString() + " user(s) have the required quantity of this item";
                            reLoadListView = true;
                        }
                    }
                    else
                    {
                        toastMessage = "An error occurred communicating with the server. Please contact support";
                    }
                }
                else
                {
                    toastMessage = "Could not communicate with the server. Please try again later. If this problem persists please contact support.";
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6841, "A problem occurred in UsersWithItem.QueryServerThreaded()", ex, 2);
                toastMessage = "A problem occurred querying the server. Please contact support if this persists.";
            }
            finally
            {
                // Toasts and adapter changes must run on the UI thread, so all result handling is
                // posted there; exceptions inside it are only reported.
                RunOnUiThread(() =>
                {
                    try
                    {
                        RequestedOrientation = m_originalOrientation;

                        Processing.Complete();

                        Toast.MakeText(this, toastMessage, ToastLength.Long).Show();
                        if (reLoadListView)
                        {
                            PopulateData();
                        }
                    }
                    catch (Exception ex)
                    {
                        AlertHandler.SendAlert(6842, "A problem occurred in UsersWithItem.QueryServerThreaded.RunOnUiThread", ex, 2);
                    }
                });
            }
        }

        /// <summary>
        /// A new adapter is created on each successful query rather than updating the previous
        /// adapter's Items.
        /// </summary>
        private void PopulateData()
        {
            m_adapter = new UsersWithItemListAdapter(this, m_userData);
            ListView.Adapter = m_adapter;
        }
    }

    /// <summary>
    /// Every call to GetView builds a new row; convertView is ignored.
    /// </summary>
    public class UsersWithItemListAdapter : BaseAdapter<OOUserStockLevel>
    {
        private Activity m_context;
        public OOUserStockLevels Items;
        private List<LinearLayout> m_views;

        public UsersWithItemListAdapter(Activity context, OOUserStockLevels items)
        {
            m_context = context;
            Items = items;
            m_views = new List<LinearLayout>();
        }

        public override int Count
        {
            get
            {
                return Items.Count;
            }
        }

        public override OOUserStockLevel this[int position]
        {
            get
            {
                return Items[position];
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = Items[position];

            LinearLayout linearLayout = new LinearLayout(m_context);
            linearLayout.Orientation = Orientation.Horizontal;

            LinearLayout itemLayout = new LinearLayout(m_context);
            itemLayout.Orientation = Orientation.Vertical;
            linearLayout.AddView(itemLayout);

            TextView textView = new TextView(m_context);

            string user;
            // With a name the row reads "Name (ID)"; a null or empty name shows the ID alone.
            if (item.UserName != null && item.UserName != "")
            {
                user = item.UserName + " (" + item.UserID + ")";
            }
            else
            {
                user = item.UserID;
            }
            textView.Text = user;
            textView.SetTextColor(Color.Black);
            textView.TextSize = 20;
            itemLayout.AddView(textView);

            textView = new TextView(m_context);
            textView.Text = item.AvailableQty.ToString("0.0") + " available";
            textView.SetTextColor(Color.Black);
            textView.TextSize = 18;
            itemLayout.AddView(textView);

            // A distance of -1 adds no distance line.
            if (item.DistanceMiles != -1)
            {
                textView = new TextView(m_context);
                textView.Text = item.DistanceMiles  + " miles (approximate) to this item";
                textView.SetTextColor(Color.Black);
                textView.TextSize = 18;
                itemLayout.AddView(textView);
            }

            // The number is offered as two tap targets: the text view carries it in Text and the
            // icon in Tag, and both are routed to phoneUser.
            if ((item.UserPhoneNo != null) && (item.UserPhoneNo != ""))
            {
                LinearLayout phoneLayout = new LinearLayout(m_context);
                phoneLayout.Orientation = Orientation.Horizontal;
                itemLayout.AddView(phoneLayout);

                textView = new TextView(m_context);
                textView.Text = item.UserPhoneNo;
                textView.SetTextColor(Color.Blue);
                textView.TextSize = 18;
                textView.Gravity = GravityFlags.CenterVertical;
                textView.Click += this.phoneUser;

                SizeInches screenSizeInches = ViewSupport.GetScreenSizeInches(m_context);
                SizePixels screenSizePixels = ViewSupport.GetScreenSizePixels(m_context);

                // Pixels per inch times 0.27: a screen 1080 px and 2.7 in wide gives 400 px per
                // inch, so the icon is 108 px square.
                double imageSizePixels = (screenSizePixels.Width / screenSizeInches.Width) * 0.27; // A quarter of an inch square.

                textView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.FillParent);
                textView.SetPadding(0, 0, 50, 0);
                phoneLayout.AddView(textView);

                ImageView imageView = new ImageView(m_context);
                imageView.Tag = item.UserPhoneNo;
                imageView.Click += this.phoneUser;
                imageView.LayoutParameters = new ViewGroup.LayoutParams((int)imageSizePixels, (int)imageSizePixels);
                imageView.SetImageResource(Resource.Drawable.phone);
                phoneLayout.AddView(imageView);
            }

            itemLayout.AddView(Aldator.Common.VIEWFuncs.GetSeperator(m_context, Color.Black));

            m_views.Add(linearLayout);
            return linearLayout;
        }

        /// <summary>
        /// Reads the number from whichever view was tapped and calls only when TelephonyHelper
        /// reports the phone usable; a sender of any other type does nothing.
        /// </summary>
        private void phoneUser(object sender, EventArgs e)
        {
            if (TelephonyHelper.CanPhoneBeUsed(m_context))
            {
                string phoneNumber = null;
                if (sender is TextView)
                {
                    phoneNumber = ((TextView)sender).Text;
                }
                else if (sender is ImageView)
                {
                    phoneNumber = ((ImageView)sender).Tag.ToString();
                }

                if (phoneNumber != null)
                {
                    TelephonyHelper.MakePhoneCall(phoneNumber, m_context);
                }
            }
        }

        /// <summary>
        /// Row IDs are positions, not IDs taken from the stock data.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
    }
}
