/*
 * Builds a flow link from XML. Each item element directly under the given element becomes one
 * ProcessingFlowLinkItem, which points back to the link. The link itself holds the owning
 * TemplateListView. Each item reads its type, process order and prompt. Items are kept in document
 * order, and Order is stored but not used to sort them here.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
	public class ProcessingFlowLink
	{
		public TemplateListView Parent {get; set;}
		public List<ProcessingFlowLinkItem> Items { get; set; }
		public ProcessingFlowLink(TemplateListView parent)
		{
			Parent = parent;
			Items = new List<ProcessingFlowLinkItem>();
		}
		public static ProcessingFlowLink LoadFromXML(XmlElement eListViewProperty, TemplateListView parent)
        {
			ProcessingFlowLink pf = new ProcessingFlowLink(parent);
			// The search is non-recursive, so only direct children are collected; nested item
			// elements deeper down are not.
			List<XmlNode> nodes = XMLFuncs.FindNodesNonRecursive(EXmlNodeText.item, eListViewProperty);
			foreach (XmlNode node in nodes)
            {
				pf.Items.Add(ProcessingFlowLinkItem.LoadFromXML(node, pf));
			}
			return pf;
		}
	}

	public class ProcessingFlowLinkItem
	{
		public ProcessingFlowLinkType FlowType { get; set; }
		public int Order { get; set; }
		public string Prompt { get; set; }
		public ProcessingFlowLink Parent { get; set; }
        public static ProcessingFlowLinkItem LoadFromXML(XmlNode node, ProcessingFlowLink parent)
        {
			ProcessingFlowLinkItem item = new ProcessingFlowLinkItem();
			item.Parent = parent;
			// If there is no type element, FlowType keeps the enum's default value.
			XmlNode child = XMLFuncs.FindNodeNonRecursive(EXmlNodeText.type, node);
			if (child != null)
			{
				item.FlowType = ParseFlowType(child.InnerText);
			}
			child = XMLFuncs.FindNodeNonRecursive(EXmlNodeText.processorder, node);
			// If there is no processorder element, Order stays 0.
			if (child != null)
			{
				item.Order = Aldator.Common.TConverting.ToInt(child.InnerText, 0);
			}
			child = XMLFuncs.FindNodeNonRecursive(EXmlNodeText.prompt, node);
			if (child != null)
			{
				item.Prompt = child.InnerText;
			}
            else
            {
				// An absent prompt becomes the literal text "Missing" rather than null.
				item.Prompt = "Missing";
            }
			return item;
		}

		/// <summary>
		/// The text is lower-cased before it is compared with the EXmlNodeText constants. Text that
		/// matches none of them throws ArgumentException. Nothing here catches that exception, so
		/// one bad item aborts the whole ProcessingFlowLink.LoadFromXML call.
		/// </summary>
		private static ProcessingFlowLinkType ParseFlowType(string parseString)
        {
			parseString = parseString.ToLower();
			switch (parseString)
			{
				case EXmlNodeText.startedtravelling:
					return ProcessingFlowLinkType.StartedTravelling;
				case EXmlNodeText.arrived:
					return ProcessingFlowLinkType.Arrived;
				case EXmlNodeText.done:
					return ProcessingFlowLinkType.Done;
				case EXmlNodeText.finishday:
					return ProcessingFlowLinkType.FinishDay;
			}
			throw new ArgumentException("Could not convert the string [" + parseString + "] to ProcessingFlowLinkType enum");
		}
    }
}
