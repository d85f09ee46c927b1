/*
 * Implements a template page control that collects signatures, one per signee defined in the
 * template. LoadTemplateXML builds the control's button from the template definition and creates
 * the signee list from a "signees" node. LoadJobXML or LoadNonJobString then attach stored
 * attachments to signees, matching each attachment's file notes against a signee name. SaveJobXML
 * and GetSelectedDataForControls write the attachment file names back out, and ValidateControl
 * checks mandatory signees. Signees is expected to be set by the template before the job-data
 * methods run, since they enumerate it directly.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.JobData;


namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
	public class TemplateSignature : TemplateControl
	{
		/// <summary>
		/// Key under which LoadTemplateXML stores this control's GUID as a view tag on the button.
		/// </summary>
		public const int SIGNATURE_LISTVIEW_BUTTON_TAG = 39695745;
		private string m_labelText = "";
		/// <summary>
		/// A fresh GUID is made on each LoadTemplateXML call and stored on the button, linking the
		/// button back to this control instance.
		/// </summary>
		public string GUID;

		private Context m_context;
		private Button m_button;

		private TemplateSignatureSignees m_signees;

		//**************************************************************************
		public TemplateSignature(TemplatePage parentPage)
				:
				base(parentPage)
		{
		}

		//**************************************************************************
		public string LabelText
		{
			get { return m_labelText; }
			set { m_labelText = value;
				// Before LoadTemplateXML assigns the button, only the field is stored; afterwards
				// the button text follows the label.
				if (m_button != null)
				{
					m_button.Text = value;
				}
			}
		}

		//**************************************************************************
		public override List<TemplateResults> GetSelectedDataForControls()
		{
			var results = new List<TemplateResults>();

			// Signees without an attachment are skipped, and an empty list is returned when none
			// has one. For example, two signees holding a.jpg and b.jpg give one result with the
			// value "a.jpg,b.jpg" and the type "attachments".
			if (Signees.Count > 0)
			{
				List<Attachment> attachments = new List<Attachment>();
				foreach (TemplateSignatureSignee signee in Signees)
				{
					if (signee.Attachment != null)
					{
						attachments.Add(signee.Attachment);
					}
				}
				if (attachments.Count > 0)
				{
					string attachmentNames = "";
					for (int i = 0; i < attachments.Count; i++)
					{
						// A comma is added only between names, so three attachments x, y and z
						// give "x,y,z" with no trailing comma.
						attachmentNames += attachments[i].FileName + (i == attachments.Count - 1 ? "" : ",");
					}
					results.Add(new TemplateResults(Name, attachmentNames, "attachments"));
				}
			}
			return results;
		}

		//**************************************************************************
		public Button SignaturesButton
		{
			get { return m_button; }
		}


		//**************************************************************************
		public TemplateSignatureSignees Signees
		{
			get { return m_signees; }
			set { m_signees = value; }
		}

		//**************************************************************************
		public override void SaveJobXML(ref XmlElement eJobData, XmlDocument xDoc, bool jobDone = false)
		{
			// The element is named after the control's Name, gets a "type" attribute, and receives
			// one "item" child per signee that holds an attachment.
			XmlElement eTemplateListview = xDoc.CreateElement(Name);
			XmlAttribute aStatus = xDoc.CreateAttribute("type");
			aStatus.Value = Type;
			eTemplateListview.Attributes.Append(aStatus);

			foreach (TemplateSignatureSignee signee in Signees)
			{
				if (signee.Attachment != null) 
					signee.SaveJobXML(eTemplateListview, xDoc);
			}

			string xml = eTemplateListview.OuterXml;
			eJobData.AppendChild(eTemplateListview);
		}

		/// <summary>
		/// 
		/// 	(can't have any line breaks in the notes names)
		///
		///	<item>
		///		<filename>20200612T165557.59%2B1296.jpg</filename>
		///		<enteredname></enteredname>
		///		<entereddt>2020-06-12T09:56:17.357</entereddt>
		///		<name>Recipient</name>
		///		<nosigreason>Signatures have been lost</nosigreason>
		///	</item>
		/// <item>
		///		<filename>20200612T165604.15%2B1296.jpg</filename>
		/// <enteredname></enteredname>
		///		<entereddt>2020-06-12T09:56:21.244</entereddt>
		///		<name>Sender</name>
		///		<nosigreason>Sender failed to sign</nosigreason>
		///	</item>
		/// 
		/// </summary>
		public void LoadJobXML(XmlNode nDataField, int jobID)
		{
			// Items without a filename are skipped. Items that have one are expected to also carry
			// "name" and "entereddt", while "enteredname" and "nosigreason" are optional.
			foreach (XmlNode nItem in XMLFuncs.FindNodesNonRecursive("item", nDataField))
			{
				XmlNode nFileName = XMLFuncs.FindNodeNonRecursive("filename", nItem);
				if (nFileName != null)
				{
					string enteredName, fileName, noSigReason, name;
					DateTime enteredDT;

					XmlNode nEnteredName = XMLFuncs.FindNodeNonRecursive("enteredname", nItem);
					XmlNode nEnteredDT = XMLFuncs.FindNodeNonRecursive("entereddt", nItem);
					name =  XMLFuncs.FindNodeNonRecursive("name", nItem).InnerText;
					XmlNode nSigReason = XMLFuncs.FindNodeNonRecursive("nosigreason", nItem);
					if (nSigReason != null) 
						noSigReason = nSigReason.InnerText;
					else 
						noSigReason = null;
					// A missing enteredname becomes "" and a missing nosigreason becomes null.
					// SaveJobXML then writes an empty enteredname and omits nosigreason.
					enteredName = nEnteredName == null ? "" : nEnteredName.InnerText;
					enteredDT = TConverting.ToDateTime(nEnteredDT.InnerText);

					fileName = nFileName.InnerText;

					LoadFileName(fileName, enteredName, noSigReason, name, enteredDT);
				}
			}
		}

		private void LoadFileName(string fileName, string enteredName, string noSigReason, string name, DateTime enteredDT)
		{
			// File names that are not found in the attachments database are ignored and leave
			// every signee unchanged.
			Attachment attachment = AttachmentsDBManager.GetAttachment(fileName);
			if (attachment != null)
			{
				// The match uses the attachment's FileNotes against the signee Name.
				// SingleOrDefault throws when more than one signee has the same name, so signee
				// names must be unique.
				var signee = Signees.SingleOrDefault(s => { return s.Name == attachment.FileNotes; });
				if (signee != null)
				{
					signee.Attachment = attachment;
					signee.Data = GetSignatureFromAttachment(attachment);
					signee.EnteredName = enteredName;
					signee.EnteredDT = enteredDT;
					signee.NoSigReason = noSigReason;
					// Only a non-empty name replaces the signee's Name; LoadNonJobString passes ""
					// to keep the template name.
					if (!string.IsNullOrEmpty(name))
						signee.Name = name;

					// A reason not in the "nosignature" list is kept as a new Reason holding only
					// its text. This replaces the reason set from the attachment just above.
					if (noSigReason != null && noSigReason != "")
					{
						var reasonType = new ReasonType();
						reasonType.OpenReasonType("nosignature");
						signee.Data.NoSignatureReason = reasonType.Reasons.FirstOrDefault(r => r.ReasonDesc == noSigReason) ?? new Reason() { ReasonDesc = noSigReason };
					}
				}
			}

		}

		/// <summary>
		/// Builds the Signature shown for a signee from its attachment: the date and signee come
		/// from the attachment in every case.
		/// </summary>
		public static Signature GetSignatureFromAttachment(Attachment attachment)
		{
			Signature signature = new Signature();

			signature.DtSignature = attachment.DT;
			signature.Signee = attachment.FileNotes;

			// A file name containing ".png" or ".jpg" is treated as a captured image. If the file
			// is absent from the attachments folder, BitmapSignature is left unset.
			if (attachment.FileName.Contains(".png") ||
				attachment.FileName.Contains(".jpg"))
			{
				string filepath = Common.TSetupBase.Dirs.AttachmentsFolder_ + attachment.FileName;
				if (System.IO.File.Exists(filepath))
				{
					signature.BitmapSignature = System.IO.File.ReadAllBytes(filepath);
				}
			}
			else
			{
				// Any other file name stands for a refusal: the attachment's reason text is looked
				// up in the "nosignature" reason list. The first match is used, or a new Reason
				// holding just that text.
				var reasonType = new ReasonType();
				reasonType.OpenReasonType("nosignature");
				List<Reason> reasons = reasonType.Reasons.Where(r => r.ReasonDesc == attachment.NoSigReason).ToList();
				if (reasons.Count > 0)
					signature.NoSignatureReason = reasons[0];
				else
					signature.NoSignatureReason = new Reason() { ReasonDesc = attachment.NoSigReason };
			}

			return signature;
		}

		//**************************************************************************
		/// <summary>
		/// <Signature type="tasklist" customer="1">
		///		<PrintOrder>1</PrintOrder>
		///		<DescriptionOrder>1</DescriptionOrder>
		///		<DespatcherVisible>Y</DespatcherVisible>
		///		<IDField order="0" displayname="Attachment">attachment</IDField>
		///		<QuantityField order="0" displayname="NoOfItems">noofitems</QuantityField>
		///		<HandHeldEdit>forcedAuto</HandHeldEdit>
		///		<Print>Y</Print>
		///		<minnoitems sql="noofitems &gt; 0">1</minnoitems>
		///		<LabelSizePos>1.00,1.00,25.00,25.00</LabelSizePos>
		///		<DeleteData order="0">DeleteData</DeleteData>
		///		<PopupFields order="0" displayname="Recipient">PopupFields</PopupFields>
		///		<Buttons>
		///			<Button1 tabname="Alpha">0</Button1>
		///			<Button2 tabname="Bravo">0</Button2>
		///			<Button3 tabname="Charlie">0</Button3>
		///			<Button4>0</Button4>
		///			<Button5>0</Button5>
		///			<Button6>0</Button6>
		///		</Buttons>
		///	</Signature>
		/// </summary>
		public void LoadTemplateXML(XmlNode dataNode, Context context)
		{
			// The node and context are stored before parsing, so they stay set even if parsing
			// fails part way.
			TemplateNode = dataNode;
			m_context = context;

			try
			{
				Type = dataNode.Name;

				// A button from the parent page's pool is reused when one is available; otherwise
				// a new one is created.
				m_button = ParentPage.AllocateButton();
				if (m_button == null)
					m_button = new Button(context);

				m_button.Text = "Signatures";
				m_button.SetTextColor(Color.Black);

				GUID = System.Guid.NewGuid().ToString();
				m_button.SetTag(SIGNATURE_LISTVIEW_BUTTON_TAG, GUID);
				Controls.Add(m_button);

				// Tracks whether "androiddisplaycode" has been read, so that it takes priority
				// over "smsorder". For example, smsorder 2 followed by androiddisplaycode 5 gives
				// VisibleCode 5, and androiddisplaycode 5 followed by smsorder 2 also leaves 5.
				bool displayCodeRead = false;

				foreach (XmlElement node in dataNode.ChildNodes)
				{
					switch (node.Name)
					{
						case "type":
							// already have type node
							break;
						case "smsenabled":
							// don't use Connect SMSEnabled, uses signature's enabled
							continue;
						case "printorder":
							// don't use this node
							break;
						case "descriptionorder":
							// don't use this node
							break;
						case "despatchervisible":
							// don't use this node
							break;
						case "idfield":
							// don't use this node
							break;
						case "quantityfield":
							// don't use this node
							break;
						case "popupgroupfields":	//**********
							// don't use this node
							break;
						case "deletedata":
							// don't use this node
							break;
						case "pricingtotals":
							// don't use this node
							break;
						case "livelookup":
							// don't use this node
							break;
						case "labelposition":
							// don't use this node
							break;
						case "jobcostingrate":		// not sure what this is
							// don't use this node
							break;
						case "print":				// not sure what this is
							// don't use this node
							break;
						case "labelsizepos":
							// don't use this node
							break;
						case "buttons":
							// don't use this node
							break;
						case "displayfields":
							// don't use this node
							break;
						case "popupfields":
							// don't use this node
							break;
						case "launchtemplate":
							// don't use this node
							break;
						case "lookupfields":
							// don't use this node
							break;
						case "lookupqueries":
							// don't use this node
							break;
						case "lookuprequired":
							// don't use this node
							break;
						case "lookuptype":
							// don't use this node
							break;
						case "lookupfreeentry":
							// don't use this node
							break;
						case "sourcequery":
							// don't use this node
							break;
						case "sourcequeries":
							// don't use this node
							break;
						case "androidextrafields":
							break;
						case "androiddisplayfields":
							break;
						case "onlyallowoneitem":
							break;
						case "statusdisplayoptions":
							break;
						case "reset":
							break;
						case "minnoitems":
							break;
						case "pageorder":
							break;

						// The nodes from here down are the ones this control applies; all the
						// cases above are accepted and ignored.
						case "name":
							Name = node.InnerText; break;
						case "jobsheetorder":
							LoadJobSheetOrder(node.InnerText); break;
						case "text":
						case "labeltext":
							// The LabelText setter already updates the button, and the same text
							// is also used as the job sheet label.
							LabelText = node.InnerText;
							m_button.Text = LabelText;
							LabelTextJobSheet = node.InnerText;
							break;
						case "left":
							// Each coordinate is converted on its own, so an absent node leaves
							// that part of Position unchanged.
							Position.Left = TConverting.ToInt(node.InnerText);
							break;
						case "top":
							Position.Top = TConverting.ToInt(node.InnerText);
							break;
						case "width":
							Position.Width = TConverting.ToInt(node.InnerText);
							break;
						case "height":
							Position.Height = TConverting.ToInt(node.InnerText);
							break;
						case "smsorder":
						case "androiddisplaycode":
							try
							{
								if (!displayCodeRead)
								{
									if (node.Name == "androiddisplaycode")
										displayCodeRead = true;
									// If the text does not parse as a byte, an alert is sent,
									// VisibleCode keeps its previous value, and parsing continues
									// with the next node.
									VisibleCode = byte.Parse(node.InnerText);
								}
							}
							catch (Exception exc)
							{
								Common.AlertHandler.SendAlert(5907, "A problem occurred converting [" + node.InnerText + "] to the VisibleCode for a tasklist", exc);
							}
							break;
						case "displayonjobsheet":
							DisplayOnJobSheet = node.InnerText;
							break;
						case "handheldedit":
							HandHeldEditMode = (EHandHeldEditMode)TConverting.EnumParse(node.InnerText, EHandHeldEditMode.notSet, 6444);
							break;
						case "signees":
							// Each "signees" node replaces the whole list instead of adding to it.
							Signees = new TemplateSignatureSignees();
							Signees.LoadFromXML(node);
							break;
						default:
							// Unknown nodes are always logged, but an alert is raised only in beta
							// builds.
							string msg = "Unknown XMLNode [" + node.Name + "] in Templatesignatures";
							Log.WriteLog(msg, ELogType.debug);
							if (Common.TSetupBase.GeneralInfo.IsBetaVersion)
							{
								Common.AlertHandler.SendAlert(6583, msg, (int)EAlertType.Debug);
							}
							break;
					}
				}
				// Runs after every child node has been read, so the VisibleCode loaded above is
				// applied. It is skipped if an exception ends parsing early.
				SetVisible();
			}
			catch (Exception exc)
			{
				// Any exception stops the parse, so nodes after the failing one are not read.
				Common.AlertHandler.SendAlert(6445, "A problem occurred loading the TemplateSignatures", exc);
			}
		}

		//**************************************************************************
		public override string GetCurrentData(bool jobDone = false)
		{
			return Value;
		}

		//**************************************************************************
		public override string ValidateControl()
		{
			string valid = "";
			// Checks run only in forced edit mode; an empty string means the control is valid.
			if (HandHeldEditMode == EHandHeldEditMode.forced)
			{
				foreach (var signee in Signees)
				{
					if (signee.Mandatory)
					{
						// A mandatory signee counts as signed when its Data holds either an image
						// or a no-signature reason. The first unsigned one produces the message
						// and ends the check.
						bool bSigned = true;
						if (signee.Data == null)
						{
							bSigned = false;
						}
						else if (signee.Data.BitmapSignature == null && signee.Data.NoSignatureReason == null)
						{
							bSigned = false;
						}

						if (!bSigned)
						{
							valid = "Some signatures in " + LabelText + " are missing";
							break;
						}
					}

				}
			}
			return valid;
		}
		public void LoadNonJobString(string valueToSet, int jobID)
		{
			// Expects the comma-separated file list that GetSelectedDataForControls produces, for
			// example "a.jpg,b.jpg", giving one lookup per name.
			string[] nodes = valueToSet.Split(',');
			foreach (string node in nodes)
			{
				// Clears the entered name, reason and date, and keeps the signee's Name after
				// matching.
				LoadFileName(node, "", null, "", new DateTime());
			}
		}
	}
}
