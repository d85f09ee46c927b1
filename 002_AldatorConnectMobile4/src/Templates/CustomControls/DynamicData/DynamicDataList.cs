using Android.App;
using Android.OS;
using Android.Widget;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.Templates.TemplateForms;

namespace Aldator.ConnectMobile4.Templates.CustomControls.DynamicData
{
    [Activity(Label = "DynamicDataList")]
    public class DynamicDataList : BaseListActivity
    {
        private int m_jobId;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.DocumentList);

            // Looks up the job's template form by job id and searches it for its dynamic data
            // control.
            m_jobId = Intent.GetIntExtra("jobid", 0);

            TemplateForm templateForm = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId).TemplateForm;
            templateForm.FindTemplateControl(typeof(TemplateDynamicData));
        }
    }
}
