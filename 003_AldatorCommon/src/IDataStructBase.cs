/*
 * Contract for structures that load, save and clear values as XML.
 */
using System.Xml;

namespace Aldator.Common
{
	public interface IDataStructBase
	{
		void LoadFromXML(XmlNode aParentNode);
		void SaveToXML(XmlDocument aXMLDoc, XmlNode aParentNode);
		void ClearValues();
	}
}
