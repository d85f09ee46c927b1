using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// Base of job data parts that load from and save to XML under a parent node.
    /// </summary>
    public abstract class TDataStructBase : IDataStructBase
    {
        public abstract void LoadFromXML(XmlNode aParentNode);
        public abstract void SaveToXML(XmlDocument aXMLDoc, XmlNode aParentNode);
        public abstract void ClearValues();
    }
}
