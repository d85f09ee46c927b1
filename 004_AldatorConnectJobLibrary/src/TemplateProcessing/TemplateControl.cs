/*
 * Abstract base for template-driven Android form controls. It keeps each control's views in
 * Controls and its template settings (name, type, value, position, edit mode, context flags).
 * Subclasses load their settings and fill Controls. GetLinearLayout then adds those views to a
 * page layout and sets LinearLayoutGenerated, which subclasses check before reading values back
 * from their views. SetVisible derives Visible from VisibleCode and HandHeldEditMode, and
 * SaveJobXML writes one XML element per named control. The context hooks and LoadQueryData do
 * nothing here, so subclasses override them as needed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using Android.Content;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public abstract class TemplateControl
    {
        /// <summary>
        /// Position has only a getter, so callers change the coordinates on this one instance
        /// rather than replacing it.
        /// </summary>
        TemplatePositionData m_position = new TemplatePositionData();
        List<View> m_controls = new List<View>();
        /// <summary>
        /// Starts as an empty string rather than null; the base SaveJobXML writes it as element
        /// text, and subclasses test it against "" to mean no value.
        /// </summary>
        string m_Value = "";
        string m_name = "";
        string m_type = "";
        private bool m_linearLayoutGenerated;
        private bool m_setJobObjectPriorToValidation = false;
        bool m_visible = true;
        string m_textColour;
        Job m_job;
        /// <summary>
        /// Read by SetVisible: 1 forces visible, 2 forces hidden, and any other value (including
        /// this default 0) lets HandHeldEditMode decide.
        /// </summary>
        byte m_visibleCode = 0;

        private Aldator.Connect.JobLibrary.JobData.EHandHeldEditMode m_handHeldEditMode = JobLibrary.JobData.EHandHeldEditMode.notSet;
        private string m_displayOnJobSheet = "normal";
        /// <summary>
        /// Starts true here; subclasses may reset it in their constructors, as the date picker
        /// does.
        /// </summary>
        bool m_hasUserModifiedData = true;
        string m_cSourceQuery = "";
        TemplatePage m_parentPage;
        XmlNode m_templateNode;
        string m_labelTextJobSheet;
        bool m_useContext = false;
        int m_jobSheetOrder;
        bool m_saveContext;
        bool m_loadContext;

        public TemplateControl(TemplatePage parentPage)
        {
            ParentPage = parentPage;
        }

        /// <summary>
        /// Appends every view in Controls in list order and returns how many were added. The flag
        /// is set first, so subclasses treat the views as live from this point on. The ref
        /// parameter itself is never reassigned.
        /// </summary>
        public virtual int GetLinearLayout(ref LinearLayout linearLayout)
        {
            LinearLayoutGenerated = true;
            int numberOfControlsAdded = 0;
            foreach (View v in Controls)
            {
                linearLayout.AddView(v);
                numberOfControlsAdded++;
            }
            return numberOfControlsAdded;
        }

        public abstract string ValidateControl();

        public abstract List<TemplateResults> GetSelectedDataForControls();

        public abstract string GetCurrentData(bool jobDone = false);

        /// <summary>
        /// A control with an empty Name writes nothing. Otherwise it appends an element named after
        /// the control, with a "type" attribute and Value as its text.
        /// </summary>
        public virtual void SaveJobXML(ref XmlElement eJobData, XmlDocument xDoc, bool jobDone = false)
        {
            if (Name == "") return;

            XmlElement eControl = xDoc.CreateElement(Name);
            XmlAttribute type = xDoc.CreateAttribute("type");
            type.Value = Type;
            eControl.Attributes.Append(type);

            eControl.InnerText = Value;
            eJobData.AppendChild(eControl);
        }

        public bool LinearLayoutGenerated
        {
            get { return m_linearLayoutGenerated; }
            set { m_linearLayoutGenerated = value; }
        }

        public bool SetJobObjectPriorToValidation
        {
            set { m_setJobObjectPriorToValidation = value; }
            get { return m_setJobObjectPriorToValidation; }
        }

        public string TextColour
        {
            get { return m_textColour; }
            set { m_textColour = value; }
        }

        public Job Job
        {
            set { m_job = value; }
            get { return m_job; }
        }

        public bool Visible
        {
            set { m_visible = value; }
            get { return m_visible; }
        }

        public byte VisibleCode
        {
            set { m_visibleCode = value; }
            get { return m_visibleCode; }
        }
        
        public virtual bool HasUserModifiedData
        {
            set { m_hasUserModifiedData = value; }
            get { return m_hasUserModifiedData; }
        }

        public string CSourceQuery
        {
            set { m_cSourceQuery = value; }
            get { return m_cSourceQuery; }
        }

        public virtual void LoadConnectContext()
        {

        }

        public virtual void SaveConnectContext()
        {

        }

        /// <summary>
        /// VisibleCode takes priority over the edit mode. For example, code 2 hides the control
        /// even in forced mode. With any other code, notSet hides it and enforced, forced or
        /// optional show it. A mode value outside these four leaves Visible as it was.
        /// </summary>
        public void SetVisible()
        {
            if (VisibleCode == 1) Visible = true;
            else if (VisibleCode == 2) Visible = false;
            else
            {
                switch (HandHeldEditMode)
                {
                    case JobData.EHandHeldEditMode.notSet:
                        Visible = false;
                        break;
                    case JobData.EHandHeldEditMode.enforced:
                    case JobData.EHandHeldEditMode.forced:
                    case JobData.EHandHeldEditMode.optional:
                        Visible = true;
                        break;
                }
            }
        }

        public TemplatePositionData Position
        {
            get { return m_position; }
        }

        public TemplatePage ParentPage
        {
            get { return m_parentPage; }
            set { m_parentPage = value; }
        }

        public List<View> Controls
        {
            get { return m_controls; }
            set { m_controls = value; }
        }

        public string Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public JobData.EHandHeldEditMode HandHeldEditMode
        {
            set { m_handHeldEditMode = value; }
            get { return m_handHeldEditMode; }
        }

        /// <summary>
        /// Does nothing when the edit mode is notSet, and this method never disables anything. An
        /// EditText is made focusable, including in touch mode, instead of having Enabled set;
        /// every other view gets Enabled = true.
        /// </summary>
        public virtual void EnableControl()
        {
            if (HandHeldEditMode != JobData.EHandHeldEditMode.notSet)
            {
                foreach (View c in Controls)
                {
                    if (c is Android.Widget.EditText)
                    {
                        View ct = (Android.Widget.EditText)c;
                        ct.Focusable = true;
                        ct.FocusableInTouchMode = true;
                    }
                    else
                        c.Enabled = true;
                }
            }
        }

        public string DisplayOnJobSheet
        {
            get { return m_displayOnJobSheet; }
            set { m_displayOnJobSheet = value; }
        }

        public XmlNode TemplateNode
        {
            set { m_templateNode = value;}
            get { return m_templateNode; }
        }

        public string LabelTextJobSheet
        {
            set { m_labelTextJobSheet = value; }
            get { return m_labelTextJobSheet; }
        }

        public bool UseContext
        {
            set { m_useContext = value; }
            get { return m_useContext; }
        }

        public virtual void LoadQueryData(DataTable dt, bool resetSavedValue, bool wasInitialQuery, string triggerControl)
        {

        }

        /// <summary>
        /// Only these four subclasses carry an AlwaysValidate flag, so the answer comes from that
        /// flag, and every other control type returns false.
        /// </summary>
        public bool IsValidationRequiredWithDoNotEnforceOutcome()
        {
            if (this is TemplateEditText) return ((TemplateEditText)this).AlwaysValidate;
            if (this is TemplateComboBox) return ((TemplateComboBox)this).AlwaysValidate;
            if (this is TemplateDatePicker) return ((TemplateDatePicker)this).AlwaysValidate;
            if (this is TemplateTimePicker) return ((TemplateTimePicker)this).AlwaysValidate;
            return false;
        }

        /// <summary>
        /// If the text is not an integer, int.TryParse leaves the order at 0 and the failure is
        /// logged under the concrete subclass's type name.
        /// </summary>
        protected void LoadJobSheetOrder(string xmlText)
        {
            if (!int.TryParse(xmlText, out m_jobSheetOrder))
            {
                Log.WriteLog("Could not convert [" + xmlText + "] to jobSheetOrder in control [" + GetType().Name + "]", ELogType.error);
            }
        }

        /// <summary>
        /// Returns the first view, or null when Controls is empty. Subclasses whose first view is a
        /// label override this.
        /// </summary>
        public virtual View GetInputView()
        {
            if(Controls.Count > 0)
            {
                return Controls[0];
            }
            return null;
        }

        public int JobSheetOrder
        {
            set { m_jobSheetOrder = value; }
            get { return m_jobSheetOrder; }
        }

        public bool SaveContext
        {
            set { m_saveContext = value; }
            get { return m_saveContext; }
        }

        public bool LoadContext
        {
            set { m_loadContext = value; }
            get { return m_loadContext; }
        }
    }
}
