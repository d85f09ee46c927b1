/*
 * Records the user picking up a quantity of a part from another external user. The user first
 * picks the part and quantity in PartLookUp (request 0). The result fills in the part details and
 * shows the user spinner, and choosing a real user enables OK. After the confirmation dialog, a
 * Transfer message is sent straight away, the local stock level is increased by the quantity, a
 * server sync is started and the screen closes. The spinner's first entry is a placeholder, so
 * spinner positions are one higher than indexes in m_users.
 */
namespace Aldator.ConnectMobile4.OneOfficeStock.Transfer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;
    using Aldator.Common;
    using Aldator.Connect.Common;
    using Aldator.Connect.Common.ServerCommunication;
    using Aldator.Connect.JobLibrary.OneOfficeStock;
    using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
    using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.Availability;
    using Aldator.Connect.JobLibrary.Stock.OrderRequest;
    using Aldator.Connect.JobLibrary.TemplateProcessing;
    using Aldator.ConnectMobile4.Stock.PartsLookUp;
    using Aldator.ConnectMobile4.Support;

    [Activity(Label = "Stock Transfer")]
    public class StockTransfer : BaseActivity
    {
        private Spinner m_usersSpinner;
        private Button m_getPartButton;
        private TextView m_partDetailsTextView, m_promptUserLookUpTextView;
        /// <summary>
        /// Holds the selectable users in the same order as the spinner entries after the
        /// placeholder, so spinner position n maps to m_users[n - 1].
        /// </summary>
        private List<ConnectUser> m_users;
        private Button m_okButton;
        private string m_code;
        private string m_description;
        private float m_qty;
        /// <summary>
        /// Set to true only at the end of OnCreate, so userChosen ignores any ItemSelected events
        /// raised while the spinner is being filled.
        /// </summary>
        private bool m_guiLoaded;

        public StockTransfer()
            : base()
        {
            this.IsJobDataLoaded = false;
        }

        /// <summary>
        /// The order matters: the controls must be found before the spinner is filled and before
        /// Initialise hides them.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.OOReceipt);
                this.GetControls();
                this.PopulateUsersSpinner();
                this.Initialise();
                m_guiLoaded = true;
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(6835, "A problem occurred in StockTransfer.OnCreate", error, (int)AlertHandler.ConnectErrorType.BanParts);
                Toast.MakeText(this, "A problem occurred displaying the stock transfer screen. Please contact support.", ToastLength.Long).Show();
                this.Finish();
            }
        }

        /// <summary>
        /// Hides everything that depends on the part until a lookup succeeds, and keeps OK disabled
        /// until a user is chosen.
        /// </summary>
        private void Initialise()
        {
            this.m_partDetailsTextView.Visibility = ViewStates.Invisible;
            this.m_promptUserLookUpTextView.Visibility = ViewStates.Invisible;
            this.m_usersSpinner.Visibility = ViewStates.Invisible;
            this.m_okButton.Enabled = false;
        }

        private void GetControls()
        {
            this.m_usersSpinner = FindViewById<Spinner>(Resource.Id.usersSpinner);
            this.m_getPartButton = FindViewById<Button>(Resource.Id.getPartButton);
            this.m_partDetailsTextView = FindViewById<TextView>(Resource.Id.partDetailsTextView);
            this.m_promptUserLookUpTextView = FindViewById<TextView>(Resource.Id.promptUserLookUpTextView);
            this.m_okButton = FindViewById<Button>(Resource.Id.okButton);

            this.m_usersSpinner.AddBorderToView(this);

            this.m_getPartButton.Click += this.lookUpPart;
            this.m_usersSpinner.ItemSelected += this.userChosen;
            this.m_okButton.Click += this.okClicked;
        }
        
        /// <summary>
        /// OK can only be enabled while a real user is selected, so GetSelectedUser is expected to
        /// return a user here.
        /// </summary>
        private void okClicked(object sender, EventArgs e)
        {
            try
            {
                ConnectUser user = this.GetSelectedUser();
                AndroidDialogBox.ShowDialogBox(this, "Confirm transfer", "Please confirm you are picking up " + this.m_qty.ToString() + " of " + this.m_description + " from " + user.FullName, "Yes", "No", this.UserConfirmedReceipt);
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(6857, "A problem occurred in StockReturns.okClicked", error, (int)AlertHandler.ConnectErrorType.BanParts);
            }
        }
        
        /// <summary>
        /// Sends the transfer message before changing the local level, so if sending throws, the
        /// level is left unchanged and the screen stays open. The sync and Finish happen only after
        /// both steps succeed.
        /// </summary>
        private void UserConfirmedReceipt(object sender, DialogClickEventArgs e)
        {
            try
            {
                new Transfer(this.GetSelectedUser().UserID, this.m_code, this.m_description, this.m_qty).SendMessage("Confirming stock transfer", ESendingMode.Immediate, SendPortMode.Secure);

                this.IncreaseLevel();

                Toast.MakeText(this, "The transfer has been recorded", ToastLength.Long).Show();
                BaseHttpFuncs.SynchronizeWithServer();
                this.Finish();
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(6858, "A problem occurred in StockReturns.UserConfirmedReceipt", error, (int)AlertHandler.ConnectErrorType.BanParts);
            }
        }

        /// <summary>
        /// Adds the transferred quantity to the part's stored level. For example, a level of 5 plus
        /// a quantity of 2.5 becomes 7.5. If the part has no level yet, a new one is saved with
        /// just the code and quantity, and no description.
        /// </summary>
        public void IncreaseLevel()
        {
            Level l = LevelList.GetLevel(this.m_code);
            if (l != null)
            {
                l.Qty = l.Qty + this.m_qty;
                l.Save();
            }
            else
            {
                l = new Level();
                l.Code = this.m_code;
                l.Qty = this.m_qty;
                l.Save();
            }
        }

        private void userChosen(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                // Any selection made after loading enables OK only for a real user; choosing the
                // placeholder disables it again.
                if (m_guiLoaded == true)
                {
                    if (this.GetSelectedUser() == null)
                    {
                        this.m_okButton.Enabled = false;
                    }
                    else
                    {
                        this.m_okButton.Enabled = true;
                    }
                }
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(6859, "A problem occurred in StockReturns.userChosen", error, (int)AlertHandler.ConnectErrorType.BanParts);
            }
        }

        /// <summary>
        /// Returns null for the placeholder at position 0. Otherwise it maps the position back to
        /// the list, so position 3 gives m_users[2].
        /// </summary>
        private ConnectUser GetSelectedUser()
        {
            int position = this.m_usersSpinner.SelectedItemPosition;

            if (position == 0)
            {
                return null;
            }

            return this.m_users[position - 1];
        }
        
        private void lookUpPart(object sender, EventArgs e)
        {
            try
            {
                Intent screenIntent = new Intent();

                Bundle b = new Bundle();
                b.PutBoolean("isSpecialOrder", false);
                b.PutBoolean("checkValidDates", false);
                b.PutString("guid", string.Empty);
                screenIntent.PutExtras(b);
                screenIntent.SetClass(this, typeof(PartLookUp));
                this.StartActivityForResult(screenIntent, 0);
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(6860, "A problem occurred in StockReturns.lookUpPart", error, (int)AlertHandler.ConnectErrorType.BanParts);
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                if (resultCode == Result.Ok)
                {
                    if (requestCode == 0)
                    {
                        // The looked-up request is read from ObjectStorer and then removed, so
                        // each returned guid is used only once.
                        string guid = data.GetStringExtra("guid");
                        StockOrderRequest sor = ObjectStorer.GetData<StockOrderRequest>(guid);
                        ObjectStorer.RemoveData(guid);
                        if (sor == null)
                        {
                            Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
                            Log.WriteLog("There was a problem with the [" + this.ComponentName + "] data in the method [" + MethodBase.GetCurrentMethod().Name + "]", ELogType.DataError);
                        }
                        else
                        {
                            // Choosing a part again overwrites the code, quantity and description
                            // but keeps the current user selection and OK state.
                            this.m_code = sor.Code;
                            this.m_qty = (float)sor.Quantity;
                            this.m_description = sor.Description;
                            this.m_getPartButton.Text = "Change item or quantity";
                            this.m_partDetailsTextView.Text = "You are receiving " + this.m_qty.ToString() + " of " + this.m_description;
                            this.m_partDetailsTextView.Visibility = ViewStates.Visible;
                            this.m_promptUserLookUpTextView.Visibility = ViewStates.Visible;
                            this.m_usersSpinner.Visibility = ViewStates.Visible;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(6861, "A problem occurred in StockReturns.OnActivityResult", error, (int)AlertHandler.ConnectErrorType.BanParts);
            }
        }

        private void PopulateUsersSpinner()
        {
            ConnectUsersManager.LoadFromDatabase();
            ConnectUserList all = ConnectUsersManager.ConnectUsers;
            // Lists only external users other than the signed-in user, sorted by full name.
            this.m_users = all.Where(u => u.External == true && u.UserID != TSetupBase.User.UserID).OrderBy(n => n.FullName).ToList();
            List<string> users = this.m_users.Select(f => f.FullName).ToList();

            // The placeholder is added only to the display strings and not to m_users, which is
            // why GetSelectedUser subtracts one.
            users.Insert(0, "<Please Select>");

            ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, this.m_usersSpinner, users);
            adapter.TextGravity = GravityFlags.CenterHorizontal;
            
            this.m_usersSpinner.Adapter = adapter;
        }
    }
}
