using Android.Content;
using Android.Preferences;
using System;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common.Support;

namespace Aldator.ConnectMobile4.Support
{
    /// <summary>
    /// Sends logs that the user has specified
    /// </summary>
    public class SendLogManager : SendLogManagerBase
    {
        /// <summary>
        /// Either sends the log immediately or adds it to the list to be sent later
        /// </summary>
        /// <param name="sendNow"></param>
        public void SendLog(bool sendNow)
        {
            m_sendNow           = sendNow;
            // The dates are kept on the instance so today's date can be checked against them.
            LogDates            = GetDatesForWhichLogExists();

            // Get the current DateTime and if its in the list, ask the user if they want to send todays logs
            if (LogDates.Contains(TConverting.GetCurrentDT().Date))
            {
                // The dialog is shown on whatever context is current, so it must be an activity
                // able to show dialogs.
                AndroidDialogBox.ShowDialogBox(AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, "Send Today's Log?", "Do you wish to send today's log?",
                    "Yes", "No", UserChoseToSendTodaysLog, UserChoseNotToSendTodaysLog);
            }
            else
            {
                AskUserToChooseDate();
            }
        }

        // The user has chosen to send todays log
        private void UserChoseToSendTodaysLog(object sender, DialogClickEventArgs e)
        {
            base.SendLog(TConverting.GetCurrentDT().Date);
        }

        // The user has chosen not to send todays log
        private void UserChoseNotToSendTodaysLog(object sender, DialogClickEventArgs e)
        {
            AskUserToChooseDate();
        }

        // Ask the user to choose a date
        private void AskUserToChooseDate()
        {
            // The current context is cast to Activity, so it must be an activity when no log
            // exists for today or the user says No.
            var m_context            = (Android.App.Activity)AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
            var intent               = new Intent();
            intent.SetClass(m_context, typeof(Aldator.ConnectMobile4.Support.ChooseLogDateToSend));
            m_context.StartActivity(intent);
        }

    }
}
