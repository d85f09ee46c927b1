/*
 * Holds SourceQuery items in order; GetByName returns the first whose QueryName matches exactly,
 * or null when none does.
 */
using System.Collections.Generic;
using System.Linq;

using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class SourceQueryList : List<SourceQuery>
    {
        public SourceQuery GetByName(string aQueryName)
        {
            return this.FirstOrDefault(sq => sq.QueryName == aQueryName);
        }
    }
}
