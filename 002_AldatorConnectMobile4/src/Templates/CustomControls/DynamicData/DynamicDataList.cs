/*
 * Shows a read-only list for one job: the job id from the intent picks the job's template form,
 * its dynamic data control is found, and every item of every template in that control becomes one
 * text row fed to a string list adapter.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.Templates.ListViews;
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
            // control, whose items are listed one a row: the template name, then each field.
            m_jobId = Intent.GetIntExtra("jobid", 0);

            TemplateForm templateForm = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId).TemplateForm;
            TemplateDynamicData dynamicData = (TemplateDynamicData)templateForm.FindTemplateControl(typeof(TemplateDynamicData));
            List<string> items = new List<string>();
            foreach (string aTemplateName in dynamicData.DataListCollection.Keys)
            {
                foreach (TemplateControlDataListItem aItem in dynamicData.DataListCollection[aTemplateName])
                {
                    // For template "Tyres" with fields Depth=3mm and Pressure=32 the row reads
                    // "Tyres: Depth 3mm, Pressure 32"; an item with no fields gives "Tyres: ".
                    items.Add(aTemplateName + ": " + string.Join(", ", aItem.Detail.Select(f => f.Name + " " + f.Value)));
                }
            }
            ListAdapter = new CustomStringListViewAdapter(this, items);
        }
    }
}
