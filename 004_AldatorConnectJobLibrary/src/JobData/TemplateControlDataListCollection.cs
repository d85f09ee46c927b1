using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.TemplateProcessing;

namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// Puts the rows of a list element of the job XML into the list view of that name on the
    /// job's template form.
    /// </summary>
    public static class TemplateControlDataListCollection
    {
        public static void LoadXML(XmlElement aListNode, string aControlType, TemplateForm aTemplateForm)
        {
            TemplateListView listView = aTemplateForm == null ? null : aTemplateForm.FindTemplateControlOfGivenName(aListNode.Name) as TemplateListView;
            if (listView == null)
            {
                AlertHandler.SendAlert(7103, "Could not find the list view [" + aListNode.Name + "] of type [" + aControlType + "] when loading job xml", 2);
                return;
            }
            listView.DataListCollection.LoadXML(aListNode);
        }
    }
}
