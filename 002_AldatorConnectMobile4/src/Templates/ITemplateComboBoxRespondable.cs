/*
 * Callback for OK on a template combo box, passing the new text, the spinner and the originating
 * box.
 */
using Android.Widget;

using Aldator.Connect.JobLibrary.TemplateProcessing;

namespace Aldator.ConnectMobile4.Templates
{
    public interface ITemplateComboBoxRespondable
    {
        void RespondToOKEvent(string newText, Spinner spinner, TemplateComboBox originatingComboBox);
    }
}
