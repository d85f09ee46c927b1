/*
 * Collects text from the user and returns it in the result intent's "text" extra with Result.Ok.
 * The caller supplies "title", "prompt" and a starting "text" through the intent. The OK button
 * refuses blank input. The back key asks for confirmation only when the box holds changed text,
 * and it returns Result.Canceled in every case.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Content.PM;
using Aldator.Connect.Common.Support;
using Aldator.ConnectMobile4.Support;
using Aldator.Common;

namespace Aldator.ConnectMobile4.Support
{
    [Activity(Label = "My Activity")]
    public class SimpleTextInputActivity : BaseActivity
    {
        EditText m_editText;
        string m_originalText;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.generic_simple_text_input);

            string title = Intent.GetStringExtra("title");
            string prompt = Intent.GetStringExtra("prompt");
            m_originalText = Intent.GetStringExtra("text");
            Title = title;

            TextView promptTextView = FindViewById<TextView>(Resource.Id.prompt);
            promptTextView.SetText(prompt, TextView.BufferType.Normal);

            Button button = FindViewById<Button>(Resource.Id.button);
            button.Click += new System.EventHandler(okButton_Click);

            m_editText = FindViewById<EditText>(Resource.Id.editText);
            ViewSupport.AddBorderToView(m_editText, this);
            m_editText.Text = m_originalText;
            // Keeps the soft keyboard showing so the user can start typing straight away.
            Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
        }

        private void okButton_Click(object sender, System.EventArgs e)
        {
            // Input made only of whitespace is rejected, but accepted text is returned untrimmed.
            if (m_editText.Text.Trim() == "")
            {
                Toast.MakeText(this, "You must enter some text!", ToastLength.Long).Show();
                return;
            }

            // Return the value
            Bundle returnValuesBundle = new Bundle();
            returnValuesBundle.PutString("text", m_editText.Text);
            Intent intent = new Intent();
            intent.PutExtras(returnValuesBundle);
            SetResult(Result.Ok, intent);
            Finish();
        }

        public override void OnBackPressed()
        {
            bool hasBeenChanged = true;

            // With an original of "abc", a box holding "abc" skips the dialog, and so does an
            // emptied box, while "abd" brings up the prompt. When no "text" extra was given, only
            // an empty box skips it.
            if (m_originalText != null && m_editText.Text == m_originalText)
            {
                hasBeenChanged = false;
            }
            else if (m_editText.Text == "")
            {
                hasBeenChanged = false;
            }

            if (hasBeenChanged == true)
            {
                // Are you sure?
                AndroidDialogBox.ShowDialogBox(this, "Exit?", "Are you sure you want to exit? Any text you have entered will be lost.",
                                                "Yes", "No", UserChoseToGoBack);
            }
            else
            {
                GoBackConfirmed();
            }
        }

        private void UserChoseToGoBack(object sender, DialogClickEventArgs e)
        {
            // Passed to the dialog as its handler, and reads neither argument.
            GoBackConfirmed();
        }

        private void GoBackConfirmed()
        {
            Intent intent = new Intent();
            SetResult(Result.Canceled, intent);
            // This calls BaseActivity's OnBackPressed rather than this class's override, so the
            // confirmation is not shown a second time.
            base.OnBackPressed();
        }
    }
}
