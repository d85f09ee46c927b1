/*
 * Removes the part of a file name that runs from its last underscore up to its extension, and
 * keeps the extension.
 */
using System;
using System.Linq;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    public static class AttachmentFuncs
    {
        /// <summary>
        /// A name with no underscore is returned unchanged. For example, "report_ab12.pdf" becomes
        /// "report" + ".pdf", which is "report.pdf". With no dot, "report_ab12" becomes "report".
        /// </summary>
        public static string RemoveGUID(string fileName)
        {
            if (fileName.Contains("_"))
            {
                int lastIndexOfUnderscore = fileName.LastIndexOf("_");
                int lastIndoxOfDot = fileName.LastIndexOf(".");
                if (lastIndoxOfDot == -1)
                {
                    fileName = fileName.Substring(0, lastIndexOfUnderscore);
                }
                else
                {
                    string fileNameBeforeGUID = fileName.Substring(0, lastIndexOfUnderscore);
                    string extension = fileName.Substring(lastIndoxOfDot);
                    fileName = fileNameBeforeGUID + extension;
                }
            }

            return fileName;
        }
    }
}
