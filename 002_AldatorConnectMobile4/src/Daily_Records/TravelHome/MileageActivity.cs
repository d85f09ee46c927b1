/*
 * Collects a vehicle registration and an odometer mileage, optionally with a travel reason, and
 * returns them to the caller as "mileage", "vehicle" and "reason" extras. Both fields are
 * prefilled from the values saved by the last confirmed form, falling back to the "registration"
 * and "mileage" context values. Validation requires both fields and a positive whole mileage. It
 * also asks for confirmation when the mileage equals the prefilled one, unless the form was opened
 * with the "Started Travelling" reason. Back asks before discarding, and only the dialog's Yes
 * cancels.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.Support;
using Aldator.Connect.JobLibrary;
using Aldator.Common;

namespace Aldator.ConnectMobile4.Daily_Records.TravelHome
{
	[Activity (Label = "Mileage")]			
	public class MileageActivity : BaseActivity
	{
		/// <summary>
		/// Prefilled mileage, or -1 when none was loaded; ValidateData compares the entered value
		/// with it.
		/// </summary>
		private int m_originalMileage = -1;
		private TextView m_spinnerTextView = null;
		private Spinner m_reasonSpinner = null;
		private EditText m_vehicleEditText = null;
		private EditText m_mileageEditText = null;
		private bool m_showReasons = false;

		/// <summary>
		/// Reason given by the caller in the "initialReason" extra; it preselects the spinner when
		/// it matches an item and decides whether the same-mileage check runs.
		/// </summary>
		private string m_initialReason = null;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.MileageActivity);
			GetControls ();

			m_showReasons = Intent.GetBooleanExtra ("showReason", false);
			m_initialReason = Intent.GetStringExtra ("initialReason");

			// Without reasons both views are removed from the layout; the spinner then has no
			// adapter, so DataValidated sends an empty reason.
			if (m_showReasons == false) {
				LinearLayout nLayout = FindViewById<LinearLayout> (Resource.Id.a_mileage_ll_reasonLayout);
				nLayout.RemoveView (m_reasonSpinner);
				nLayout.RemoveView (m_spinnerTextView);

			} else {
				List<string> reasonsSource = new List<string>(new string[]{"Started Travelling", "Arrived"});
				ConnectArrayAdapter adapter = new ConnectArrayAdapter (this, m_reasonSpinner, reasonsSource);
				m_reasonSpinner.Adapter = adapter;

				if (reasonsSource.Contains (m_initialReason)) {
					m_reasonSpinner.SetSelection (reasonsSource.IndexOf (m_initialReason));
				}
			}

			string vehicle = ConnectContext.LoadContextValue ("connect.last_vehicle");
			if (vehicle == "") {
				vehicle = ConnectContext.LoadContextValue ("registration");
			}

			if (vehicle != "") {
				m_vehicleEditText.SetText (vehicle, TextView.BufferType.Normal);
			}

			string mileage = ConnectContext.LoadContextValue ("connect.last_mileage");
			if (mileage == "") {
				mileage = ConnectContext.LoadContextValue ("mileage");
			}

			try {
				if (mileage != "") {
					// ToInt runs before SetText, so a stored value that fails to convert leaves
					// the field empty and m_originalMileage at -1.
					m_originalMileage = TConverting.ToInt (mileage);
					m_mileageEditText.SetText (mileage, TextView.BufferType.Normal);
				}
			} catch (Exception) {
				
			}
		}

		private void GetControls()
		{
			m_spinnerTextView = FindViewById<TextView> (Resource.Id.a_mileage_tv_reason);
			m_reasonSpinner = FindViewById<Spinner> (Resource.Id.a_mileage_s_reason);
			m_vehicleEditText = FindViewById<EditText> (Resource.Id.a_mileage_et_vehicle);
			m_mileageEditText = FindViewById<EditText> (Resource.Id.a_mileage_et_mileage);

			ViewSupport.AddBorderToView (m_reasonSpinner, this);
			ViewSupport.AddBorderToView (m_vehicleEditText, this);
			ViewSupport.AddBorderToView (m_mileageEditText, this);

			Button okButton = FindViewById<Button> (Resource.Id.a_mileage_b_ok);
			okButton.Click += new System.EventHandler (m_okButton_Click);

			// Capitals are forced on the keyboard for the registration.
			m_vehicleEditText.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagCapCharacters;
		}

		private void m_okButton_Click(object sender, EventArgs e)
		{
			if (ValidateData ()) {
				DataValidated ();
			}
		}

		private void DataValidated()
		{
			//save for next time
			ConnectContext.SaveContextValue ("connect.last_mileage", m_mileageEditText.Text);
			// Saved before returning so the next opening of this form is prefilled with these
			// values.
			ConnectContext.SaveContextValue ("connect.last_vehicle", m_vehicleEditText.Text);

			Bundle bundle = new Bundle();
			bundle.PutInt ("mileage", TConverting.ToInt(m_mileageEditText.Text));
			bundle.PutString ("vehicle", m_vehicleEditText.Text);
			bundle.PutString ("reason", m_reasonSpinner.SelectedItem == null ? "" : m_reasonSpinner.SelectedItem.ToString());

			Intent intent = new Android.Content.Intent();
			intent.PutExtras (bundle);

			SetResult (Result.Ok, intent);
			Finish ();
		}

		private bool ValidateData()
		{
			if (m_vehicleEditText.Text == "") {
				Toast.MakeText (this, "You must enter a vehicle!", ToastLength.Long).Show ();
				return false;
			}

			if (m_mileageEditText.Text == "") {
				Toast.MakeText (this, "You must enter the mileage!", ToastLength.Long).Show ();
				return false;
			}

			int nMileage = -1;
			try {
				nMileage = TConverting.ToInt (m_mileageEditText.Text);
				// Zero or negative values are thrown into the same catch so they get the same
				// message as text that does not convert.
				if (nMileage <= 0) {
					throw new Exception ();
				}
			} catch (Exception) {
				Toast.MakeText (this, "The mileage must be a whole positive number!", ToastLength.Long).Show ();
				return false;
			}

			// Returns false so nothing is saved yet; only the dialog's Yes handler, MileageOk,
			// goes on to DataValidated without validating again.
			if (m_initialReason != "Started Travelling" && m_originalMileage != -1 && m_originalMileage == nMileage) {
				AndroidDialogBox.ShowDialogBox (this, "Mileage is the same?", "The mileage is the same as when you started travelling. Is this correct?", 
					"Yes", "No", new EventHandler<Android.Content.DialogClickEventArgs> (MileageOk));

				return false;
			}

			return true;
		}

		private void MileageOk(object sender, Android.Content.DialogClickEventArgs e)
		{
			DataValidated ();
		}

		public override void OnBackPressed()
		{
			// Back only opens the dialog; the activity stays open unless Yes is chosen.
			AndroidDialogBox.ShowDialogBox (this, "Quit without saving?", "All the details in this form will be lost. Do you wish to quit?", "Yes", "No",
				new EventHandler<Android.Content.DialogClickEventArgs>(Quit));
		}

		private void Quit(object sender, Android.Content.DialogClickEventArgs e)
		{
			// Canceled is set before base.OnBackPressed finishes the activity.
			SetResult (Result.Canceled);
			base.OnBackPressed ();
		}

	}
}
