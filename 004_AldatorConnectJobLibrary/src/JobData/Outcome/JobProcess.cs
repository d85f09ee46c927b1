using System.Collections.Generic;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.JobData.Outcome
{
    /// <summary>
    /// One step of a template's processing flow, e.g. &lt;arrived incradle="Y" value="N"/&gt;:
    /// the element name is the step, incradle whether it runs in the cradle and value whether it
    /// is done. Index is its position in the flow.
    /// </summary>
    public class JobProcess
    {
        public int Index { get; set; }
        public EProcessType Name { get; set; }
        public bool InCradle { get; set; }
        public bool Value { get; set; }

        public JobProcess()
        {
            Index = 0;
            Name = EProcessType.notSet;
            InCradle = false;
            Value = false;
        }

        public void LoadXML(XmlNode aProcessNode)
        {
            Name = (EProcessType)TConverting.EnumParse(aProcessNode.Name, EProcessType.notSet, 7104);
            XmlAttribute attribute = aProcessNode.Attributes == null ? null : aProcessNode.Attributes["incradle"];
            if (attribute != null)
            {
                InCradle = TConverting.ToBoolean(attribute.Value, false);
            }
            attribute = aProcessNode.Attributes == null ? null : aProcessNode.Attributes["value"];
            if (attribute != null)
            {
                Value = TConverting.ToBoolean(attribute.Value, false);
            }
        }
    }

    public class JobProcessCollection : List<JobProcess>
    {
    }
}
