/*
 * Builds a read-only text label for a template page from its XML node and plays no part in data
 * entry. LoadTemplateXML creates a black TextView, adds it to Controls and reads the child
 * elements into the name, the label text, the position, the job sheet settings and the visible
 * code. It then calls SetVisible. The control offers no input view, returns no results, never
 * fails validation and writes nothing to the job XML.
 */
using System.Collections.Generic;
using System.Xml;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
	#region TemplateTextView Class

	public class TemplateTextView : TemplateControl
	{
		private string m_text = "";

		/// <summary>
		/// The text is kept in m_text and copied to the view only when the view exists, so text set
		/// before LoadTemplateXML is stored but not shown by this setter.
		/// </summary>
		public string Text
		{
			get { return m_text; }
			set
			{
				m_text = value;
				if (m_textView != null)
					m_textView.Text = value;
			}
		}

		// Controls - TextView
		private TextView m_textView;

		#region Overridden Functions
		public TemplateTextView(TemplatePage parentPage):base(parentPage) {}

		public override View GetInputView()
		{
			return null;
		}

		public override List<TemplateResults> GetSelectedDataForControls()
		{
			return new List<TemplateResults>();
		} 
		#endregion

		#region Intialization Functions
		public void LoadTemplateXML(XmlNode dataNode, Context context)
		{
			try
			{
				TemplateNode = dataNode;
				Type = dataNode.Name;
			
				// The view is created before the child loop so that the "text" case, going through
				// the Text setter, reaches the view at once.
				m_textView = new TextView(context);
				m_textView.SetTextColor(Color.Black);
				Controls.Add(m_textView);

				bool androidDisplayCodeFound = false;
				foreach (XmlElement eInfo in dataNode.ChildNodes)
				{
					switch (eInfo.Name)
					{
						// These node names are accepted and ignored, so they do not reach the
						// default branch's unknown-node log and beta alert.
						case "smsenabled": break;
						case "despatchervisible": break;
						case "print": break;
						case "printorder": break;
						case "handheldedit": break;
						case "pageorder": break;
						case "descriptionorder": break;

						case "jobsheetorder":
							LoadJobSheetOrder(eInfo.InnerText);
							break;
                        
						case "name":
							Name = eInfo.InnerText;
							break;

						case "displayonjobsheet":
							DisplayOnJobSheet = eInfo.InnerText;
							break;

						case "text":
							Text = eInfo.InnerText;
							LabelTextJobSheet = Text;
							break;

						case "left":
							Position.Left = eInfo.InnerText.ToInt();
							break;

						case "top":
							Position.Top = eInfo.InnerText.ToInt();
							break;
                          
						case "width":
							Position.Width = eInfo.InnerText.ToInt();
							break;

						case "height":
							Position.Height = eInfo.InnerText.ToInt();
							break;

						// Both tags set VisibleCode, but once an androiddisplaycode has been read
						// every later tag of either kind is skipped. For example, smsorder 3 then
						// androiddisplaycode 7 gives 7, and androiddisplaycode 7 then smsorder 3
						// also gives 7. Text that byte.Parse rejects (non-numeric or above 255)
						// raises alert 5713, leaves VisibleCode unchanged and lets the loop go on.
						case "smsorder":
						case "androiddisplaycode": // androiddisplaycode gets priority over smsorder
							try
							{
								if (!androidDisplayCodeFound)
								{
									if (eInfo.Name == ("androiddisplaycode"))
									{
										androidDisplayCodeFound = true;
									}

									VisibleCode = byte.Parse(eInfo.InnerText);
								}
							}
							catch (System.Exception ex)
							{
								AlertHandler.SendAlert(5713,"A problem occurred converting [" + eInfo.InnerText + "] to the VisibleCode for a textview", ex, 2);
							}
						
							break;
						default:
							string msg = "Unknown XMLNode [" + eInfo.Name + "] in TemplateTextView";
							Log.WriteLog(msg, ELogType.info);
							if (TSetupBase.GeneralInfo.IsBetaVersion)
							{
								AlertHandler.SendAlert(6243,msg, 2);
							}

							break;
					}
				}

				// Runs after the loop so it sees the final VisibleCode.
				SetVisible();
			}
			catch (System.Exception ex)
			{
				// Any other exception ends loading, so the remaining child nodes and SetVisible
				// are skipped.
				AlertHandler.SendAlert(5857,"A problem occurred loading an Android TextView",ex, 2);
			}
		}
		#endregion

		#region Validation/Context etc Functions
		public override string ValidateControl()
		{
			return "";
		}

		/// <summary>
		/// Returns the base Value, not the label text.
		/// </summary>
		public override string GetCurrentData(bool jobDone = false)
		{
			return Value;
		}
       
		/// <summary>
		/// Left empty, so a label adds no element to the job data.
		/// </summary>
		public override void SaveJobXML(ref XmlElement eJobData, XmlDocument xDoc, bool jobDone = false)
		{
		} 
		#endregion
	}

	#endregion
}
