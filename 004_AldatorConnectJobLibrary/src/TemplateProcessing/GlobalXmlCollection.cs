/*
 * Holds four XML elements as settable properties, with no logic of its own.
 */
using System.Xml;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
	public class GlobalXmlCollection
	{
		public GlobalXmlCollection() { }

		public XmlElement ELoadPage { get; set; }

		public XmlElement EOutcomes { get; set; }

		public XmlElement EProcessingFlow { get; set; }

		public XmlElement EAttachments { get; set; }
	}
}
