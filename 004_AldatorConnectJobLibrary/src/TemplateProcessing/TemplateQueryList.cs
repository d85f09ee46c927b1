/*
 * Holds template queries in order. FindByQueryName returns the first exact, case-sensitive name
 * match, or null; GetByTriggeringControlName collects, in list order, every query triggered by the
 * given control.
 */
using System.Collections.Generic;

using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplateQueryList : List<TemplateQuery>
    {
        public TemplateQuery FindByQueryName(string aQueryName)
        {
            foreach (TemplateQuery aQuery in this)
            {
                if (aQuery.QueryName == aQueryName)
                {
                    return aQuery;
                }
            }
            return null;
        }

        public List<TemplateQuery> GetByTriggeringControlName(string aControlName)
        {
            List<TemplateQuery> aOut = new List<TemplateQuery>();
            foreach (TemplateQuery aQuery in this)
            {
                // Queries with no trigger control are skipped, so asking for "" returns an empty
                // list.
                if (aQuery.TriggerControl != "")
                {
                    if (aQuery.TriggerControl == aControlName)
                    {
                        aOut.Add(aQuery);
                    }
                }
            }
            return aOut;
        }
    }
}
