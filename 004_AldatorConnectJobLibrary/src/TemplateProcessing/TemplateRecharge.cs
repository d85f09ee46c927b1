/*
 * A hidden control: the constructor makes it invisible, so pages call LoadConnectContext on it
 * instead of drawing it. It still appears on the job sheet as Recharge at full width. It never
 * fails validation and yields no result rows.
 */
using System.Collections.Generic;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplateRecharge : TemplateControl
    {

        public TemplateRecharge(TemplatePage parentPage)
            : base(parentPage)
        {
            SetJobObjectPriorToValidation = true;

            Visible = false;

            LabelTextJobSheet = "Recharge";
            DisplayOnJobSheet = "fullwidth";
        }

        public override string ValidateControl()
        {
            return "";
        }

        public override string GetCurrentData(bool jobDone = false)
        {
            return Value;
        }

        public override List<TemplateResults> GetSelectedDataForControls()
        {
            return new List<TemplateResults>();
        }
    }
}
