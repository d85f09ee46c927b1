/*
 * Gathers a customer's name, address and contact details on one form and passes the result back
 * through ObjectStorer. OnCreate picks the customer to edit from the "guid" extra, or starts a
 * blank one with no key, copies each of its properties into a text field and attaches the OK
 * handler. okButton_Click requires a surname or an organisation, writes the trimmed fields back
 * into that customer, gives it a key only if it has none, and returns the key with Result.Ok.
 * m_guid and m_customer carry the state from OnCreate to the click.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.JobActivities.Customer
{
    /// <summary>
    /// Lets the user type in a customer that the look-up did not find. The "guid" extra is either
    /// empty (a blank customer) or the ObjectStorer key of a customer already filled in from the
    /// map search, which is then edited in place. On OK the customer is handed back under the
    /// "guid" extra.
    /// </summary>
    [Activity(Label = "Add New Customer")]
    public class AddNewCustomer : BaseActivity
    {
        /// <summary>
        /// ObjectStorer key of m_customer, or null while the customer is new and unstored;
        /// okButton_Click stores the customer only when this is null.
        /// </summary>
        private string m_guid;
        /// <summary>
        /// The customer the form edits: the one found under m_guid, or a new blank one, overwritten
        /// from the fields on OK.
        /// </summary>
        private CustomerProperty m_customer;

        private EditText m_titleEditText;
        private EditText m_initialsEditText;
        private EditText m_surnameEditText;
        private EditText m_organisationEditText;
        private EditText m_propertyEditText;
        private EditText m_streetEditText;
        private EditText m_localityEditText;
        private EditText m_townEditText;
        private EditText m_countyEditText;
        private EditText m_postcodeEditText;
        private EditText m_telephoneEditText;
        private EditText m_mobileEditText;
        private EditText m_emailEditText;

        public AddNewCustomer()
        {
            // No job data is needed to add a customer.
            IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            try
            {
                // The layout must be in place before the FindViewById calls below, or every lookup
                // returns null and the first Text assignment throws into the catch.
                SetContentView(Resource.Layout.AddNewCustomer);

                m_guid = Intent.GetStringExtra("guid");
                m_customer = ObjectStorer.GetData<CustomerProperty>(m_guid);
                // When nothing comes back for the key, the key is dropped as well, so OK stores
                // the blank customer as a new entry instead of answering with a key that holds
                // nothing.
                if (m_customer == null)
                {
                    m_customer = new CustomerProperty();
                    m_guid = null;
                }

                m_titleEditText = FindViewById<EditText>(Resource.Id.addNewCustomerTitle);
                m_initialsEditText = FindViewById<EditText>(Resource.Id.addNewCustomerInitials);
                m_surnameEditText = FindViewById<EditText>(Resource.Id.addNewCustomerSurname);
                m_organisationEditText = FindViewById<EditText>(Resource.Id.addNewCustomerOrganisation);
                m_propertyEditText = FindViewById<EditText>(Resource.Id.addNewCustomerProperty);
                m_streetEditText = FindViewById<EditText>(Resource.Id.addNewCustomerStreet);
                m_localityEditText = FindViewById<EditText>(Resource.Id.addNewCustomerLocality);
                m_townEditText = FindViewById<EditText>(Resource.Id.addNewCustomerTown);
                m_countyEditText = FindViewById<EditText>(Resource.Id.addNewCustomerCounty);
                m_postcodeEditText = FindViewById<EditText>(Resource.Id.addNewCustomerPostcode);
                m_telephoneEditText = FindViewById<EditText>(Resource.Id.addNewCustomerTelephone);
                m_mobileEditText = FindViewById<EditText>(Resource.Id.addNewCustomerMobile);
                m_emailEditText = FindViewById<EditText>(Resource.Id.addNewCustomerEmail);

                // A customer from the map search arrives with its address filled in.
                m_titleEditText.Text = m_customer.Title ?? "";
                m_initialsEditText.Text = m_customer.Initials ?? "";
                m_surnameEditText.Text = m_customer.Surname ?? "";
                m_organisationEditText.Text = m_customer.Organisation ?? "";
                m_propertyEditText.Text = m_customer.Property ?? "";
                m_streetEditText.Text = m_customer.Street ?? "";
                m_localityEditText.Text = m_customer.Locality ?? "";
                m_townEditText.Text = m_customer.Town ?? "";
                m_countyEditText.Text = m_customer.County ?? "";
                m_postcodeEditText.Text = m_customer.Postcode ?? "";
                m_telephoneEditText.Text = m_customer.Telephone ?? "";
                m_mobileEditText.Text = m_customer.Mobile ?? "";
                m_emailEditText.Text = m_customer.Email ?? "";

                Button okButton = FindViewById<Button>(Resource.Id.addNewCustomerOKButton);
                // The handler reads m_customer and every field assigned above, so it is attached
                // only once they are all set.
                okButton.Click += okButton_Click;
            }
            catch (Exception ex)
            {
                // Any failure while building the form sends alert 6087, tells the user and closes
                // the screen without calling SetResult, so the caller gets no "guid" back.
                AlertHandler.SendAlert(6087, "A problem occurred in AddNewCustomer.OnCreate", ex);
                Toast.MakeText(this, "A problem occurred adding the customer. Please contact support.", ToastLength.Long).Show();
                Finish();
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            try
            {
                // A customer needs a name or an organisation to be found again.
                if (m_surnameEditText.Text.Trim() == "" && m_organisationEditText.Text.Trim() == "")
                {
                    // Returning keeps the screen open with what was typed; for example a surname
                    // of "  " and an empty organisation both trim to "" and are turned away here.
                    Toast.MakeText(this, "You must enter a surname or an organisation", ToastLength.Long).Show();
                    return;
                }

                // Each field is trimmed before it is stored, so a field holding only spaces is
                // saved as an empty string, never null.
                m_customer.Title = m_titleEditText.Text.Trim();
                m_customer.Initials = m_initialsEditText.Text.Trim();
                m_customer.Surname = m_surnameEditText.Text.Trim();
                m_customer.Organisation = m_organisationEditText.Text.Trim();
                m_customer.Property = m_propertyEditText.Text.Trim();
                m_customer.Street = m_streetEditText.Text.Trim();
                m_customer.Locality = m_localityEditText.Text.Trim();
                m_customer.Town = m_townEditText.Text.Trim();
                m_customer.County = m_countyEditText.Text.Trim();
                m_customer.Postcode = m_postcodeEditText.Text.Trim();
                m_customer.Telephone = m_telephoneEditText.Text.Trim();
                m_customer.Mobile = m_mobileEditText.Text.Trim();
                m_customer.Email = m_emailEditText.Text.Trim();

                // The map search hands its own key back to its caller, so an edited customer stays
                // under the key it came with.
                if (m_guid == null)
                {
                    // A new customer gets its key only here, so leaving the form any other way
                    // stores nothing for it.
                    m_guid = ObjectStorer.AddData(m_customer);
                }

                Intent intent = new Intent();
                Bundle bundle = new Bundle();
                bundle.PutString("guid", m_guid);
                intent.PutExtras(bundle);

                // The caller reads the customer back from ObjectStorer with the "guid" key set
                // above.
                SetResult(Result.Ok, intent);
                Finish();
            }
            catch (Exception ex)
            {
                // A failure here sends alert 6088 without telling the user or closing the screen.
                AlertHandler.SendAlert(6088, "A problem occurred in AddNewCustomer.okButton_Click", ex);
            }
        }
    }
}
