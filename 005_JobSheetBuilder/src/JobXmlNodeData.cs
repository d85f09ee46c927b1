/*
 * Indexes one job XML element by its local name and type attribute; ToString shows both.
 */
using System;
using System.Xml.Linq;

namespace JobSheetBuilder
{
    public class JobXmlNodeData
    {
        public XElement XMLData { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public override string ToString()
        {
            return Name + "; " + Type;
        }
    }
}
