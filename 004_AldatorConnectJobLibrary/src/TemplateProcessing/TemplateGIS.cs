/*
 * Creates the GIS button control from a caption rather than from template XML. LoadTemplateXML
 * fixes Type and Name to "TemplateGIS", takes a stocked button from the parent page or makes one,
 * captions it with the given text and tags it with a new GUID. The control adds no selected data
 * and always validates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Aldator.Common;


namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplateGIS : TemplateControl
    {
        public const int TEMPLATE_GIS_BUTTON_TAG = 39736134;

        #region Local Variables
        private string m_labelText;

        private Android.Widget.Button m_button;
        private Android.Content.Context m_context;
        #endregion

        /// <summary>
        /// Regenerated on each LoadTemplateXML call and stored on the button under
        /// TEMPLATE_GIS_BUTTON_TAG.
        /// </summary>
        public string GUID;

        public TemplateGIS(TemplatePage parentPage)
            : base(parentPage)
        {
        }

        /// <summary>
        /// Setting this after LoadTemplateXML does not recaption the button; the text is copied
        /// only once, during loading.
        /// </summary>
        public string LabelText
        {
            get { return m_labelText; }
            set { m_labelText = value; }
        }

        public Android.Widget.Button Button
        {
            get { return m_button; }
        }

        public Android.Content.Context Context
        {
            get { return m_context; }
        }

        #region Overrides
        public override string GetCurrentData(bool jobDone = false)
        {
            return Value;
        }

        public override string ValidateControl()
        {
            return "";
        }

        public override List<TemplateResults> GetSelectedDataForControls()
        {
            List<TemplateResults> tResults = new List<TemplateResults>();

            return tResults;
        }
        #endregion

        /// <summary>
        /// Creates the information for the GIS Button when a GIS query is detected.
        /// </summary>
        /// <param name="buttonText"></param>
        /// <param name="context"></param>
        public void LoadTemplateXML(String buttonText, Android.Content.Context context)
        {
            m_context = context;

            this.Type = "TemplateGIS";
            // Every GIS control gets this same Name, so two GIS controls on one page share it.
            this.Name = "TemplateGIS";

            LabelText = buttonText;

            m_button = ParentPage.AllocateButton();
            if (m_button == null)
            {
                #region Create button if no stocked items are available.
                m_button = new Android.Widget.Button(context);
                #endregion Create button if no stocked items are available.
            }
            m_button.Text = LabelText;
            m_button.SetTextColor(Android.Graphics.Color.Black);

            GUID = System.Guid.NewGuid().ToString();
            m_button.SetTag(TEMPLATE_GIS_BUTTON_TAG, GUID);

            this.Controls.Add(m_button);
        }
    }
}
