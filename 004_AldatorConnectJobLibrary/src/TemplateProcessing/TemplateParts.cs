/*
 * A parts control that shows a single button on the page and contributes no result rows and no
 * validation errors. LoadTemplateXML reads the job sheet order and layout, takes a button from the
 * page or makes one, and then applies labeltext. Because the button already exists at that point,
 * labeltext renames it.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplateParts : TemplateControl
    {
        #region Members
        private string m_labelText = "";
        private Context m_context;
        private Button m_button;

        #endregion

        #region Properties


        
        /// <summary>
        /// Setting the label also renames the button once it exists; before that, only the field
        /// changes.
        /// </summary>
        public string LabelText
        {
            get { return m_labelText; }
            set 
            {
                m_labelText = value;

                if (m_button != null)
                {
                    m_button.Text = value;
                }
            }
        }

        #endregion



        #region Functions

        /// <summary>
        /// Parts produce no result rows.
        /// </summary>
        public override List<TemplateResults> GetSelectedDataForControls()
        {
            return new List<TemplateResults>();
        }

        public override string GetCurrentData(bool jobDone = false)
        {
            return Value;

        }

        public Button PartsButton
        {
            get { return m_button; }
        }


        public TemplateParts(TemplatePage parentPage)
            : base(parentPage)
        {

        }

        /// <summary>
        /// An empty string means the control raises no validation error.
        /// </summary>
        public override string ValidateControl()
        {
            return "";
        }

        /// <summary>
        /// ParentPage must be set, since the button is obtained through it.
        /// </summary>
        public void LoadTemplateXML(XmlNode dataNode, Context context)
        {
            m_context = context;

            TemplateNode = dataNode;

            XmlNode node = XMLFuncs.FindNode("jobsheetorder", dataNode);
            if (node != null)
            {
                LoadJobSheetOrder(node.InnerText);
            }

            node = XMLFuncs.FindNode("displayonjobsheet", dataNode);
            if (node != null)
            {
                DisplayOnJobSheet = node.InnerText;
            }



            Type = dataNode.Name;

            // The page hands out a button from its form; if it has no form, a plain Button is made
            // with the given context.
            m_button = ParentPage.AllocateButton();
            if (m_button == null)
                m_button = new Button(context);

            // Default caption, overwritten below when labeltext is present. Example: labeltext
            // Spares gives a button reading Spares; without it the button reads Parts.
            m_button.Text = "Parts";
            m_button.SetTextColor(Color.Black);
            Controls.Add(m_button);

            XmlNode labelTextNode = XMLFuncs.FindNode("labeltext", dataNode);
            if (labelTextNode != null)
            {
                LabelText = labelTextNode != null ? labelTextNode.InnerText : "Parts" ;

                LabelTextJobSheet = labelTextNode != null ?labelTextNode.InnerText : "Parts" ;
            }

            
            // Set last, so the job sheet layout ends as fullwidth whatever displayonjobsheet held.
            DisplayOnJobSheet = "fullwidth";

        }
     

      
        #endregion
    }
}
