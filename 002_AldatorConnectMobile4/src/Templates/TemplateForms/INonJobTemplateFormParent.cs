/*
 * Lets the parent of a non-job template form expose and replace its child form.
 */
using Android.App;

using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.JobData;

using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.Templates.TemplateForms
{
    public interface INonJobTemplateFormParent
    {
        NonJobTemplateForm Child { get; set; }
    }
}
