/*
 * A plain settings holder with no behaviour: the NoJobs count, on or off flags for photos,
 * sketches, PDF, Global and certificates, and a list of extra file types.
 */
using System.Collections.Generic;

namespace Aldator.Connect.JobLibrary.JobData
{
    public class AdvancedAttachmentOptions
    {
        public int NoJobs { get; set; }

        public bool Photos { get; set; }

        public bool Sketches { get; set; }

        public bool PDF { get; set; }

        public bool Global { get; set; }

        public List<string> ExtraFileTypes { get; set; }

        public bool Certificates { get; set; }
    }
}
