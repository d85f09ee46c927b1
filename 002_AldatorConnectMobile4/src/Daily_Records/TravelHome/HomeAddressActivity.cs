/*
 * Collects a home postcode and an optional house number and returns them to the caller.
 * okButton_Click validates both, showing a toast and staying open on bad input. On valid input it
 * returns "postcode" and "houseno" with an Ok result.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.Daily_Records.TravelHome
{
    [Activity(Label = "Activity")]
    public class HomeAddressActivity : BaseActivity
    {
        private EditText m_homePostCodeEditText;
        private EditText m_homeHouseNoEditText;
       

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.EditHomeAddress);

            m_homePostCodeEditText = FindViewById<EditText>(Resource.Id.HomePostcodeEditText);
            m_homeHouseNoEditText = FindViewById<EditText>(Resource.Id.HomeHouseNoEditText);

            m_homePostCodeEditText.AddBorderToView(this);
            m_homeHouseNoEditText.AddBorderToView(this);

            Button OKButton = FindViewById<Button>(Resource.Id.HomeAddressOKButton);
            OKButton.Click += new EventHandler(okButton_Click);
        }


        private void okButton_Click(object sender, EventArgs e)
        {
            // Input made only of whitespace counts as empty.
            if (m_homePostCodeEditText.Text.Trim() == "")
            {
                Toast.MakeText(this, "You must enter a postcode!", ToastLength.Long).Show();
                return;
            }

            //house number does not need to be entered
            int houseNo = -1;
            // A blank field leaves houseNo at -1, which is what the caller receives.
            if (m_homeHouseNoEditText.Text.Trim() != "")
            {
                // TryParse accepts surrounding spaces, so " 12 " gives 12; "12a" or a value too
                // large for int fails.
                if (int.TryParse(m_homeHouseNoEditText.Text, out houseNo) == false)
                {
                    Toast.MakeText(this, "The house number must be a whole positive number!", ToastLength.Long).Show();
                    return;
                }
                else
                {
                    // Zero and negative numbers such as "-3" parse but are rejected.
                    if (houseNo <= 0)
                    {
                        Toast.MakeText(this, "The house number must be a whole positive number!", ToastLength.Long).Show();
                        return;
                    }
                }
            }


            //If we got here we didn't encounter any errors
            
            Bundle bundle = new Bundle();
            // The postcode is returned as typed, without trimming.
            bundle.PutString("postcode", m_homePostCodeEditText.Text);
            bundle.PutInt("houseno", houseNo);

            Intent intent = new Intent();
            intent.PutExtras(bundle);
            SetResult(Result.Ok, intent);
            Finish();
        }
    }
}
