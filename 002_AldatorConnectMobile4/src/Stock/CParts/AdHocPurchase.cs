/*
 * An Android screen for recording a special (ad hoc) stock purchase: supplier, barcode,
 * description, payment method, cost, quantity and P.O. number. When the starting intent carries a
 * non-empty "guid", the matching AdHocPaymentItem is loaded from ObjectStorer and its values fill
 * the form. When it does not, a new item is added to ObjectStorer when the user confirms. OnCreate
 * runs in a fixed order: load the item, find the views, fill the spinners, copy the item's values,
 * then size the image buttons after a delay. The OK button validates the form and returns the
 * item's guid to the caller, together with an edit flag.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Widget;

using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Common.Permissions;
using Aldator.Connect.Common;
using static Aldator.Connect.Common.Settings;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.Notes;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.Camera;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates;

namespace Aldator.ConnectMobile4.Stock.CParts
{
    /// <summary>
    /// Activity that edits or creates one AdHocPaymentItem and hands it back to the caller through
    /// ObjectStorer by guid; supplier text can be typed through a popup, and the barcode can be
    /// scanned with the camera.
    /// </summary>
    [Activity(Label = "Special Purchase")]
    public class AdHocPurchase : BaseActivity, ITemplateComboBoxRespondable
    {
        LinearLayout m_supplierLLayout;
        Spinner m_supplierSpinner;
        ImageView m_supplierImageView;
        EditText m_barcodeEditText;
        ImageView m_barcodeImageView;
        EditText m_descriptionEditText;
        Spinner m_paymentMethodSpinner;
        EditText m_costEditText;
        Button m_negQtyButton;
        Button m_posQtyButton;
        EditText m_qtyEditText;
        EditText m_poNumberEditText;
        Button m_okButton;

        /// <summary>
        /// True when the intent supplied a guid other than the empty string; it decides both how
        /// the form is filled and whether OK updates an item or adds one.
        /// </summary>
        bool m_isEditMode;
        /// <summary>
        /// Guid passed in by the caller; it is also the key that OnBackPressed removes from
        /// ObjectStorer.
        /// </summary>
        string m_guid;

        /// <summary>
        /// Item read from ObjectStorer in edit mode; it stays null for a new purchase, and the
        /// spinner fill and value copy both check for that.
        /// </summary>
        AdHocPaymentItem m_existingItem;

        public AdHocPurchase() : base()
        {
            // Setting this flag makes OnCreate close the screen when the app storage reports that
            // job data has been reset.
            IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                SetContentView(Resource.Layout.AdHocPurchase);

                // Leave before reading any intent data or stored items, because the cached job
                // data this screen relies on is gone.
                if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
                {
                    Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.DEBUG);
                    Finish();
                    return;
                }

                m_guid = Intent.GetStringExtra("guid");
                // Only an empty string counts as new mode, so an intent without a guid extra still
                // takes the edit path.
                m_isEditMode = m_guid != "";

                if (m_isEditMode)
                {
                    m_existingItem = ObjectStorer.GetData<AdHocPaymentItem>(m_guid);
                }

                GetViews();
                // The spinners must be filled before SetExistingItemValues runs, and they use
                // m_existingItem to preselect the saved supplier and payment method.
                PopulateSpinners();

                if (m_isEditMode)
                {
                    SetExistingItemValues();
                }

                // The view sizes read in LayoutImageViews are only meaningful after Android has
                // measured the views, so layout waits 500 ms instead of running inside OnCreate.
                Pause pause = new Pause(500, LayoutImageViews, this);
                pause.PauseOnAnotherThread();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6437, "A problem occurred setting up AdHocPurchase", ex, AlertType.SERVER_AND_MISSIVE);
            }
        }

        private void SetExistingItemValues()
        {
            if (m_existingItem != null)
            {
                m_descriptionEditText.Text = m_existingItem.Description;
                // Cost and quantity are written with one decimal place, so a saved quantity of 2
                // shows as "2.0".
                m_costEditText.Text = m_existingItem.Cost.ToString("0.0");
                m_qtyEditText.Text = m_existingItem.Quantity.ToString("0.0");
                m_poNumberEditText.Text = m_existingItem.PONumber;
                m_barcodeEditText.Text = m_existingItem.Barcode;
            }
        }

        private void LayoutImageViews()
        {
            try
            {
                LayoutKeyboardImage();
                LayoutBarcodeImage();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6438, "A problem occurred in LayoutKeyboardImage.", ex, AlertType.SERVER_AND_MISSIVE);
            }
        }

        /// <summary>
        /// When the device has a camera, the barcode field shares its row with a square scan button
        /// whose side is the field's height. For example, a field 400 wide and 60 high gives a
        /// 60x60 image, a right margin of (int)(400*.05)=20 and a new field width of 400-60-20=320.
        /// </summary>
        private void LayoutBarcodeImage()
        {
            ImageView imageView = m_barcodeImageView;

            if (PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureCamera))
            {
                int width = m_barcodeEditText.Height;
                int originalWidth = m_barcodeEditText.Width;

                imageView.Click += barcodeImageView_Click;
                imageView.LayoutParameters = new LinearLayout.LayoutParams(width, width);
                imageView.SetImageResource(Resource.Drawable.device_access_barcode_reader);
                int rightMargin = (int)(originalWidth * .05);
                LinearLayout.LayoutParams param = new LinearLayout.LayoutParams(originalWidth - width - rightMargin, width);
                param.SetMargins(0, 0, rightMargin, 0);
                m_barcodeEditText.LayoutParameters = param;
            }
            else
            {
                LinearLayout ll = FindViewById<LinearLayout>(Resource.Id.adHocPurchaseBarcodeLayout);
                ll.RemoveView(imageView);
            }
        }

        /// <summary>
        /// Gives the supplier spinner a square keyboard button sized like the barcode button, using
        /// the spinner's measured height and width. This applies on every device, since typing a
        /// supplier needs no hardware.
        /// </summary>
        private void LayoutKeyboardImage()
        {
            int width = m_supplierSpinner.Height;
            int originalWidth = m_supplierSpinner.Width;

            ImageView imageView = m_supplierImageView;
            imageView.Click += keyboardImageView_Click;
            imageView.LayoutParameters = new LinearLayout.LayoutParams(width, width);
            imageView.SetImageResource(Resource.Drawable.keyboard);
            int rightMargin = (int)(originalWidth * .05);
            LinearLayout.LayoutParams param = new LinearLayout.LayoutParams(originalWidth - width - rightMargin, width);
            param.SetMargins(0, 0, rightMargin, 0);
            m_supplierSpinner.LayoutParameters = param;
        }

        private void showBarcodeReader()
        {
            try
            {
                // The reader opens only when CheckPermission returns true for the camera
                // permission. Otherwise OnRequestPermissionsResult comes back through RetryAction.
                if (PermissionManager.CheckPermission(this, Android.Manifest.Permission.Camera, 1))
                {
                    Intent intent = new Intent();
                    intent.SetClass(this, typeof(CameraBarcodeActivity));
                    Bundle extras = new Bundle();
                    // Job id -1 and barcode mode start the camera activity as a plain scanner,
                    // with an empty format list, and its result is matched by TEST_BARCODE_CODE.
                    extras.PutInt("jobid", -1);
                    extras.PutBoolean("barcodemode", true);
                    extras.PutString("barcodeformats", "");
                    intent.PutExtras(extras);
                    StartActivityForResult(intent, IntConstants.TEST_BARCODE_CODE);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6468, "A problem occurred responding to a barcode click in the ad hoc stock purchase", ex, AlertType.SERVER_AND_MISSIVE);
            }

        }

        private void barcodeImageView_Click(object sender, EventArgs e)
        {
            showBarcodeReader();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Every permission result, whatever its request code, tries to open the barcode reader
            // again. showBarcodeReader checks the permission once more before it launches.
            RetryAction(-1);
        }

        public override void RetryAction(int requestCode)
        {
            showBarcodeReader();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                // Only a successful scan started by this screen fills the barcode field. Other
                // results and cancellations leave the field as it was.
                if (resultCode == Result.Ok && requestCode == IntConstants.TEST_BARCODE_CODE)
                {
                    string barcodeString = data.GetStringExtra("barcode");
                    m_barcodeEditText.Text = barcodeString;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6469, "A problem occurred in AdHocPurchase.OnActivityResult", ex, AlertType.SERVER_AND_MISSIVE);
            }
        }

        private void keyboardImageView_Click(object sender, EventArgs e)
        {
            try
            {
                // The popup edits the supplier spinner and reports back through RespondToOKEvent,
                // because this activity implements ITemplateComboBoxRespondable.
                TemplateComboBoxPopUp popup = new TemplateComboBoxPopUp(m_supplierSpinner, this, this);
                popup.Display();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6439, "A problem occurred in AdHocPurchase.imageView_Click.", ex, AlertType.SERVER_AND_MISSIVE);
            }
        }

        /// <summary>
        /// Overwrites the text shown in the supplier spinner's selected row, not the adapter's
        /// list. GetSelectedSupplier reads that same view text, so a typed supplier is what gets
        /// saved even if it is not in the list.
        /// </summary>
        public void RespondToOKEvent(string newText, Spinner spinner, TemplateComboBox originatingComboBox)
        {
            try
            {
                ((TextView)m_supplierSpinner.SelectedView).Text = newText;
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6440, "A problem occurred in AdHocPurchase.RespondToOKEvent.", ex, AlertType.SERVER_AND_MISSIVE);
            }
        }

        private void PopulateSpinners()
        {
            PopulatePaymentMethods();
            PopulateSuppliers();
        }

        /// <summary>
        /// Builds the supplier list from AdHocSupplierContainer and picks the starting selection.
        /// </summary>
        private void PopulateSuppliers()
        {
            List<string> suppliers = AdHocSupplierContainer.GetAllItems();
            string supplier = null;

            if (m_existingItem != null)
            {
                supplier = m_existingItem.Supplier;
            }

            // With several suppliers and no saved one, a placeholder goes first so that no real
            // supplier is chosen by default, and Validate rejects it. With a single supplier, that
            // supplier is shown directly.
            if (suppliers.Count > 1 && supplier == null)
            {
                suppliers.Insert(0, "<Please Select>");
            }
            else if(supplier != null && !suppliers.Contains(supplier))
            {
                suppliers.Insert(0, supplier);
            }

            ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, m_supplierSpinner, suppliers);

            adapter.TextGravity = Android.Views.GravityFlags.Center;
            m_supplierSpinner.Adapter = adapter;

            if (supplier != null)
            {
                // The supplier is always in the list at this point, either originally or through
                // the insert above, so IndexOf finds it.
                int index = suppliers.IndexOf(supplier);
                m_supplierSpinner.SetSelection(index);
            }
        }

        /// <summary>
        /// Same placeholder and insert rules as PopulateSuppliers, applied to the payment methods
        /// from CreditCardContainer.
        /// </summary>
        private void PopulatePaymentMethods()
        {
            List<string> paymentTypes = CreditCardContainer.GetAllItems();
            string paymentMethod = null;

            if (m_existingItem != null)
            {
                paymentMethod = m_existingItem.PaymentMethod;
            }

            if (paymentTypes.Count > 1 && paymentMethod == null)
            {
                paymentTypes.Insert(0, "<Please Select>");
            }
            else if (paymentMethod != null && !paymentTypes.Contains(paymentMethod))
            {
                paymentTypes.Insert(0, paymentMethod);
            }

            ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, m_paymentMethodSpinner, paymentTypes);
            adapter.TextGravity = Android.Views.GravityFlags.Center;
            m_paymentMethodSpinner.Adapter = adapter;

            if (paymentMethod != null)
            {
                int index = paymentTypes.IndexOf(paymentMethod);
                m_paymentMethodSpinner.SetSelection(index);
            }
        }

        private void GetViews()
        {
            m_supplierLLayout = FindViewById<LinearLayout>(Resource.Id.adHocPurchaseModelCodeLayout);

            m_supplierSpinner = FindViewById<Spinner>(Resource.Id.adHocModelCodeSpinner);
            m_supplierImageView = FindViewById<ImageView>(Resource.Id.LL1IV);

            m_barcodeEditText = FindViewById<EditText>(Resource.Id.adHocPurchaseBarcodeEditText);
            m_barcodeImageView = FindViewById<ImageView>(Resource.Id.adHocPurchaseBarcodeImageView);

            m_descriptionEditText = FindViewById<EditText>(Resource.Id.adHocPurchaseDescription);
            m_paymentMethodSpinner = FindViewById<Spinner>(Resource.Id.adHocPurchasePaymentMethod);
            m_costEditText = FindViewById<EditText>(Resource.Id.adHocPurchaseCost);
            m_negQtyButton = FindViewById<Button>(Resource.Id.adHocPurchaseNegQty);
            m_posQtyButton = FindViewById<Button>(Resource.Id.adHocPurchasePosQty);
            m_qtyEditText = FindViewById<EditText>(Resource.Id.adHocPurchasePartQty);
            m_okButton = FindViewById<Button>(Resource.Id.adHocPurchaseOKButton);
            m_poNumberEditText = FindViewById<EditText>(Resource.Id.adHocPurchasePONumber);

            // Borders are drawn once here, and Validate redraws them before marking any failing
            // fields.
            SetAllBordersToBlue();

            m_okButton.Click += m_okButton_Click;
            m_negQtyButton.Click += m_negQtyButton_Click;
            m_posQtyButton.Click += m_posQtyButton_Click;
        }

        /// <summary>
        /// An empty quantity counts as 0, so the first press gives 1. Any other text goes through
        /// TConverting.ToFloat, and the value rises by exactly 1.
        /// </summary>
        void m_posQtyButton_Click(object sender, EventArgs e)
        {
            try
            {
                float currentValue = 0;

                if (m_qtyEditText.Text != "")
                {
                    currentValue = TConverting.ToFloat(m_qtyEditText.Text);
                }

                currentValue++;

                m_qtyEditText.Text = currentValue.ToString();

            }
            catch (Exception ex)
            {
                Log.WriteLog("A problem occurred increasing the ad hoc part qty.", ELogType.WARN);
                Log.WriteErrorLog(ex);
            }
        }

        void m_negQtyButton_Click(object sender, EventArgs e)
        {
            try
            {
                float currentValue = 0;

                if (m_qtyEditText.Text != "")
                {
                    currentValue = TConverting.ToFloat(m_qtyEditText.Text);
                }

                currentValue--;

                // The value stops at 0, so pressing minus on "0.5" gives 0, not -0.5.
                if (currentValue < 0) { currentValue = 0; }

                m_qtyEditText.Text = currentValue.ToString();
            }
            catch (Exception ex)
            {
                Log.WriteLog("A problem occurred decreasing the ad hoc part qty.", ELogType.WARN);
                Log.WriteErrorLog(ex);
            }
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Nothing is stored or returned unless every field passes. Validate shows its own
                // messages when a field fails.
                if (Validate())
                {
                    //This string is used to send back a GUID. It is either an existing GUID, or a new one.
					string guid;
                    Intent retValues = new Intent();

                    if (m_isEditMode)
                    {
						//We use the already existing GUID for updating the item
						guid = m_guid;
                        
						// In edit mode the fields are copied onto the object obtained from
						// ObjectStorer, and the caller receives the same guid with isedit true.
						m_existingItem.Supplier = this.GetSelectedSupplier();
						m_existingItem.Cost = this.GetCost();
						m_existingItem.Description = m_descriptionEditText.Text;
						m_existingItem.PaymentMethod = GetSelectedPaymentMethod();
						m_existingItem.Quantity = this.GetQuantity();
						// A fresh ClientID is generated on every OK, in both edit and new mode.
						m_existingItem.ClientID = Guid.NewGuid().ToString();
						m_existingItem.PONumber = this.GetPONumber();
						m_existingItem.Barcode = GetBarcode();

                        Bundle extras = new Bundle();
					    extras.PutString("guid", guid);
					    extras.PutBoolean("isedit", true);
					    retValues.PutExtras(extras);

                    }
                    else
                    {
                        //We store the new item in the ObjectStorer, which gives back a new GUID
                        guid = ObjectStorer.AddData(new AdHocPaymentItem
					    {
						    Supplier = this.GetSelectedSupplier(),
						    Cost = this.GetCost(),
						    Description = m_descriptionEditText.Text,
						    PaymentMethod = GetSelectedPaymentMethod(),
						    Quantity = this.GetQuantity(),
						    ClientID = Guid.NewGuid().ToString(),
						    PONumber = this.GetPONumber(),
						    Barcode = this.GetBarcode()
					    });

                        // The new guid from AddData goes back with isedit false, so the caller can
                        // read the item from ObjectStorer under that key.
                        Bundle extras = new Bundle();
					    extras.PutString("guid", guid);
					    extras.PutBoolean("isedit", false);
					    retValues.PutExtras(extras);
                    }
                    

                    // The result is set before Finish so that the caller's OnActivityResult
                    // receives Ok along with the guid extras.
                    SetResult(Result.Ok, retValues);
                    Finish();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6441, "A problem occurred in AdHocPurchase ok button click.", ex, AlertType.SERVER_AND_MISSIVE);
            }
        }

        private string GetBarcode()
        {
            return m_barcodeEditText.Text;
        }

        private string GetPONumber()
        {
            return m_poNumberEditText.Text;
        }

        /// <summary>
        /// Converts the field with TConverting.ToFloat. Validate has already confirmed it parses as
        /// a float above 0.
        /// </summary>
        private float GetQuantity()
        {
            return TConverting.ToFloat(m_qtyEditText.Text);
        }

        private float GetCost()
        {
            return TConverting.ToFloat(m_costEditText.Text);
        }

        /// <summary>
        /// Checks every field instead of stopping at the first failure, giving each failing field a
        /// red border and its own message. Supplier and payment method fail on the placeholder or
        /// empty text, P.O. number and description fail when empty, and cost and quantity must
        /// parse as a float above 0.
        /// </summary>
        private bool Validate()
        {
            SetAllBordersToBlue();
            bool toReturn = true;

            List<string> errorMessages = new List<string>();

            ////SUPPLIER
            string supplier = GetSelectedSupplier();
            if (supplier == "<Please Select>" || supplier == "")
            {
                toReturn = false;
                errorMessages.Add("You must choose / enter a supplier");
                m_supplierSpinner.AddBorderToView(Color.Red, this);
            }

            ////PO NUMBER
            if (m_poNumberEditText.Text == "")
            {
                toReturn = false;
                errorMessages.Add("You must enter the P.O. number");
                m_poNumberEditText.AddBorderToView(Color.Red, this);
            }

            ////DESCRIPTION
            if (m_descriptionEditText.Text == "")
            {
                toReturn = false;
                errorMessages.Add("You must enter a description of the item");
                m_descriptionEditText.AddBorderToView(Color.Red, this);
            }

            ////PAYMENT METHOD
            string paymentMethod = GetSelectedPaymentMethod();
            if (paymentMethod == "<Please Select>" || paymentMethod == "")
            {
                toReturn = false;
                errorMessages.Add("You must choose a payment method");
                m_paymentMethodSpinner.AddBorderToView(Color.Red, this);
            }

            //COST
            float dummyCost;
            // Bad text and non-positive numbers get different messages. For example, "abc" gives
            // "You must enter a valid cost" and "0" gives "Cost must be over 0".
            if (!float.TryParse(m_costEditText.Text, out dummyCost))
            {
                toReturn = false;
                errorMessages.Add("You must enter a valid cost");
                m_costEditText.AddBorderToView(Color.Red, this);
            }
            else if (dummyCost <= 0)
            {
                toReturn = false;
                errorMessages.Add("Cost must be over 0");
                m_costEditText.AddBorderToView(Color.Red, this);
            }

            ////QUANTITY
            float qty;
            if (!float.TryParse(m_qtyEditText.Text, out qty))
            {
                toReturn = false;
                errorMessages.Add("You must enter a valid quantity");
                m_qtyEditText.AddBorderToView(Color.Red, this);
            }
            else if (qty <= 0)
            {
                toReturn = false;
                errorMessages.Add("Quantity must be over 0");
                m_qtyEditText.AddBorderToView(Color.Red, this);
            }

            if (!toReturn)
            {
                // Joins the messages with newlines and no trailing newline, so two failures show
                // as two lines in one long toast.
                StringBuilder message = new StringBuilder();

                for (int j = 0; j < errorMessages.Count; j++)
                {
                    message.Append(errorMessages[j]);
                    if (j != errorMessages.Count - 1)
                    {
                        message.Append(System.Environment.NewLine);
                    }
                }

                Toast.MakeText(this, message.ToString(), ToastLength.Long).Show();
            }

            return toReturn;
        }

        private void SetAllBordersToBlue()
        {
            //Add border to form items
            m_supplierSpinner.AddBorderToView(this);
            m_descriptionEditText.AddBorderToView(this);
            m_paymentMethodSpinner.AddBorderToView(this);
            m_costEditText.AddBorderToView(this);
            m_qtyEditText.AddBorderToView(this);
            m_poNumberEditText.AddBorderToView(this);
            m_barcodeEditText.AddBorderToView(this);
        }

        /// <summary>
        /// Reads the displayed text of the selected row, so text entered through the keyboard popup
        /// is included. Reading the adapter item would miss it.
        /// </summary>
        private string GetSelectedSupplier()
        {
            return ((TextView)m_supplierSpinner.SelectedView).Text;
        }

        private string GetSelectedPaymentMethod()
        {
            // Unlike the supplier, the payment method comes from the adapter item, because it can
            // only be chosen from the list.
            return m_paymentMethodSpinner.SelectedItem.ToString();
        }

        /// <summary>
        /// Going back closes the screen without a result. Whatever ObjectStorer holds under the
        /// guid that came in is removed, and in new mode no guid was passed in, so nothing is
        /// removed.
        /// </summary>
        public override void OnBackPressed()
        {
            try
            {
                //Pressing the back button will cancel the GUID, and remove it from the ObjectStorer
                base.OnBackPressed();

                if (m_guid != null && m_guid != "")
                {
                    ObjectStorer.RemoveData(m_guid);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("A problem occurred in AdHocPurchase.OnBackPressed.", ELogType.WARN);
                Log.WriteErrorLog(ex);
            }
        }
    }
}
