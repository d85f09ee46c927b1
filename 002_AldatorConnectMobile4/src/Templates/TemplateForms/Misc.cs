/*
 * The kind of template form, job or non-job, and a callback that checks for a paused activity and
 * signals that text adjustment is done.
 */
using Android.Views;
using Android.Widget;

using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.JobData;


namespace Aldator.ConnectMobile4.Templates.TemplateForms
{
    public enum TemplateFormType { Job, NonJob }
    public interface IAdjustTextViewTextTemplateFormCaller
    {
        bool IsActivityPaused();
        void TextViewAdjustmentFinished();
    }
}
