/*
 * Starts a template reset request on a BackgroundWorker and shows a progress display until the
 * worker finishes. The progress display is set up on the calling thread in Go and closed in the
 * completed handler. That handler then tells the user the reset takes effect at the next
 * synchronisation.
 */
using System.ComponentModel;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using Android.App;
using Aldator.ConnectMobile4.StartUpCloseRoutines;
using Android.Widget;

namespace Aldator.ConnectMobile4.Support
{
    public class ResetTemplates
    {
        Activity m_activity;

        public ResetTemplates(Activity activity)
        {
            m_activity = activity;
        }

        public void Go()
        {
            BackgroundWorker bwResetTemplates;

            Processing.Setup(3);
            Processing.Update("Resetting templates");
            
            bwResetTemplates = new BackgroundWorker();
            bwResetTemplates.DoWork += new DoWorkEventHandler(bwResetTemplates_DoWork);
            bwResetTemplates.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwResetTemplates_WorkCompleted);
            bwResetTemplates.RunWorkerAsync();
        }

        private void bwResetTemplates_WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // BackgroundWorker raises this event on the synchronization context it captured when
            // Go started it. When Go is called from the UI thread, this code therefore runs there
            // without a hand-off.
            Processing.Complete();

            Toast.MakeText(m_activity, "Templates will be reset at the next synchronisation.", ToastLength.Long).Show();
        }

        private void bwResetTemplates_DoWork(object sender, DoWorkEventArgs e)
        {
            // Request a Reset of the Templates
            TemplateList.GetAllTemplatesFromServer();
        }
    }
}
