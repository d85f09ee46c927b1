/*
 * Prompts for an admin code and returns Result.Ok to the calling activity only when
 * AdminCodeChecker.IsAdminCodeValid accepts the typed text. OnCreate fills in an optional prompt
 * from the intent and puts a border on the text box. It also wires the button layout and its image
 * to one click handler that runs CheckAdminCode. A wrong code keeps the activity open, shows a red
 * error and empties the box so the user can try again.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Content.PM;
using Aldator.Connect.Common.Support;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.Support
{
    [Activity(Label = "Admin Code")]
    public class AdminCode : BaseActivity
    {
        EditText m_codeEditText;
        LinearLayout m_buttonLinearLayout;
        ImageView m_buttomImageView;

        protected override void OnCreate(Bundle bundle)
        {
            // Set before base.OnCreate so that the base setup already sees it as false.
            CheckCache = false;

            base.OnCreate(bundle);
            SetContentView(Resource.Layout.generic_prompt_for_text);

            string prompt = Intent.GetStringExtra("prompt");
            // An empty "prompt" extra leaves the layout's own prompt text in place.
            if (prompt != "")
            {
                TextView tv = FindViewById<TextView>(Resource.Id.prompt);
                tv.SetText(prompt, TextView.BufferType.Normal);
            }

            m_codeEditText = FindViewById<EditText>(Resource.Id.editText);
            m_buttonLinearLayout = FindViewById<LinearLayout>(Resource.Id.linearLayout1);
            m_buttomImageView = FindViewById<ImageView>(Resource.Id.imageView1);

            // Add borders round the controls
            ViewSupport.AddBorderToView(m_codeEditText, this);

            // Tapping the layout or the image inside it runs the same check.
            m_buttonLinearLayout.Click += new System.EventHandler(ok_Click);
            m_buttomImageView.Click += new System.EventHandler(ok_Click);
        }

        private void ok_Click(object sender, System.EventArgs e)
        {
            CheckAdminCode();
        }

        private void CheckAdminCode()
        {
            // Get the admin code and check
            if (AdminCodeChecker.IsAdminCodeValid(m_codeEditText.Text) == true)
            {
                // Return the value
                Intent intent = new Intent();
                // The result intent carries no extras, so the caller learns of success from
                // Result.Ok alone.
                SetResult(Result.Ok, intent);
                Finish();
            }
            else // incorrect admin code
            {
                // Display an error message
                TextView tv = FindViewById<TextView>(Resource.Id.textView1);
                // The error reuses the layout's textView1 and stays red for every later attempt.
                tv.SetText("Incorrect admin code. Please try again:", TextView.BufferType.Normal);
                tv.SetTextColor(Android.Graphics.Color.Red);

                // Clear the text box
                m_codeEditText.SetText("", TextView.BufferType.Normal);
            }
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }
    }
}
