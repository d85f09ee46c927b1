/*
 * Holds the signee definitions of a signature control, together with what each signee has
 * captured. LoadFromXML creates one signee per template "item", and TemplateSignature later fills
 * in the attachment and the capture details. SaveJobXML writes the item format that
 * TemplateSignature.LoadJobXML reads back.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
	public class TemplateSignatureSignees : List<TemplateSignatureSignee>
	{
		public void LoadFromXML(XmlNode node)
		{
			// Items are appended to the existing contents without clearing them first.
			foreach(var item in XMLFuncs.FindNodesNonRecursive("item", node))
			{
				this.Add(TemplateSignatureSignee.Load(item));
			}
		}
	}

	public class TemplateSignatureSignee
	{
		public string Name { get; set; }
		public string EnteredName { get; set; }
		public DateTime EnteredDT { get; set; }
		public string NoSigReason { get; set; }
		public bool Mandatory { get; set; }
		public bool PromptForName { get; set; }
		public JobData.Signature Data { get; set; }
		public JobData.Attachment Attachment { get; set; }

		public static TemplateSignatureSignee Load(XmlNode item)
		{
			// A missing node leaves Name null, or leaves the flag false.
			var signee = new TemplateSignatureSignee();

			var node = XMLFuncs.FindNodeNonRecursive("name", item);
			if (node != null)
				signee.Name = node.InnerText;

			node = XMLFuncs.FindNodeNonRecursive("mandatory", item);
			if (node != null)
				signee.Mandatory = TConverting.ToBoolean(node.InnerText, false);

			node = XMLFuncs.FindNodeNonRecursive("promptforname", item);
			if (node != null)
				signee.PromptForName = TConverting.ToBoolean(node.InnerText, false);

			return signee;
		}

		/// <summary>
		/// Callers must set Attachment first; TemplateSignature calls this only for signees that
		/// have one.
		/// </summary>
		public void SaveJobXML(XmlElement data, XmlDocument xDoc)
		{
			var item = XMLFuncs.AddNode(data, xDoc, "item", "");
			XMLFuncs.AddNode(item, xDoc, "filename", this.Attachment.FileName);
			XMLFuncs.AddNode(item, xDoc, "enteredname", this.EnteredName == null ? "" : this.EnteredName);
			// The date is written to whole seconds with no offset, so fractions of a second are
			// lost when it is reloaded.
			XMLFuncs.AddNode(item, xDoc, "entereddt", this.EnteredDT.ToString("yyyy-MM-ddTHH:mm:ss"));
			XMLFuncs.AddNode(item, xDoc, "name", this.Name);
			// The reason node is omitted when the reason is null or empty, and loading then reads
			// it back as null.
			if (this.NoSigReason != null && this.NoSigReason != "") 
				XMLFuncs.AddNode(item, xDoc, "nosigreason", this.NoSigReason);
		}
	}
}
