/*
 * A list of template pages, with no members beyond those of List.
 */
using System.Collections.Generic;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplatePageList : List<TemplatePage>
        {
           
        }
}
