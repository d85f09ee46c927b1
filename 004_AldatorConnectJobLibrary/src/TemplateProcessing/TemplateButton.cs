/*
 * Builds a page button from template XML. LoadTemplateXML copies the name, position, action,
 * parameter and caption from the child elements, then takes a button from the parent page's stock
 * or creates one, captions it and tags it with a fresh GUID before adding it to Controls.
 * Layout-only elements are accepted and ignored, while unknown ones are logged and, in beta
 * builds, also raised as an alert. The control contributes no selected data and always passes
 * validation.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

using Aldator.Common;
using Aldator.Common.Exceptions;

using Aldator.Connect.Common;


using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
	public class TemplateButton : TemplateControl
	{
		public const int TEMPLATE_BUTTON_TAG = 39695834;
		/// <summary>
		/// Set anew on every LoadTemplateXML call and stored on the button under
		/// TEMPLATE_BUTTON_TAG, so the view carries this control's id.
		/// </summary>
		public string GUID;

		#region Local Variables
        private Android.Content.Context m_context;
        private Android.Widget.Button m_button;

        private string m_text = "";
		private string m_action = "";
		private string m_parameter = "";
		#endregion

		public TemplateButton( TemplatePage parentPage ) : base( parentPage )
		{
		}

		#region Accessors
		public Android.Widget.Button Button
        {
			get {return m_button;}
		}

		#region Overrides
		public override string GetCurrentData(bool jobDone = false)
		{
			return Value;
		}

		public override List<TemplateResults> GetSelectedDataForControls()
		{
			List<TemplateResults> tResults = new List<TemplateResults>();
			return tResults;
		}

		public override string ValidateControl()
		{
			return "";
		}
		#endregion

		public string Text
        {
			get {return m_text;}
			set {
				m_text = value;
			}
		}

		public string Action
        {
			get {return m_action;}
			set 
            {
				m_action = value;
			}
		}

		public string Parameter
		{
			get {return m_parameter;}
			set {m_parameter = value;}
		}
		#endregion

		#region Public Functions

		/// <summary>
		/// Must run before Button is read, because Button is null until then. The foreach casts
		/// each child of dataNode to XmlElement, so a comment or text child stops the load with an
		/// invalid cast.
		/// </summary>
		public void LoadTemplateXML( XmlNode dataNode, Android.Content.Context context)
        {
			m_context    = context;
			TemplateNode = dataNode;
			
			Type = dataNode.Name;
            
			foreach( XmlElement node in dataNode.ChildNodes)
            {
				String activityName = node.Name;
				switch (activityName)
				{
					case "despatchervisible":
						break;
					case "androiddisplaycode":
						break;
					case "jobsheetorder":
						break;
					case "descriptionorder":
						break;
					case "displayonjobsheet":
						break;
					case "handheldedit":
						break;
					case "despatcheredit":
						break;
					case "pageorder":
						break;
					case "name":
						Name = node.InnerText;
						break;
					case "left":
						Position.Left = TConverting.ToInt( node.InnerText );
						break;
					case "top":
						Position.Top = TConverting.ToInt( node.InnerText );
						break;
					case "width":
						Position.Width = TConverting.ToInt( node.InnerText );
						break;
					case "height":
						Position.Height = TConverting.ToInt( node.InnerText );
						break;
					case "action":
						Action = node.InnerText;
						break;
					case "parameter":
						Parameter = node.InnerText;
						break;
					case "text":
						Text = node.InnerText;
						break;
					default:
					{
						String tMessage = "Unknown XMLNode [" + node.Name + "] in TemplateButton";
						Log.WriteLog( tMessage, ELogType.Template );
						if( TSetupBase.GeneralInfo.IsBetaVersion )
                        {
							AlertHandler.SendAlert( 6479, tMessage, EAlertLocation.Starup );
						}
						break;
					}
				}
			}
            // The button is set up after the loop, so the caption comes from a "text" element
            // wherever that element appears; changing Text later does not touch the button.
            m_button = ParentPage.AllocateButton();
            if (m_button == null)
            {
                #region Create button if no stocked items are available.
                m_button = new Android.Widget.Button(context);
                #endregion Create button if no stocked items are available.
            }
            m_button.Text = Text;
            m_button.SetTextColor(Android.Graphics.Color.Black);
            GUID = System.Guid.NewGuid().ToString();
            m_button.SetTag(TEMPLATE_BUTTON_TAG, GUID );
            this.Controls.Add(m_button);
		}
		#endregion
	}
}
