
/*
 * Carries one control's name, value and type as a result record; the constructor fixes the name
 * and type, while the value can be changed afterward.
 */
namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplateResults
    {
        #region Local Variables
        private string m_controlName;
        private string m_controlValue;
        private string m_controlType;
        #endregion

        public string ControlName
        {
            get { return m_controlName; }
            private set { m_controlName = value; }
        }

        public string ControlValue
        {
            get { return m_controlValue; }
            set { m_controlValue = value; }
        }

        public string ControlType
        {
            get { return m_controlType; }
            private set { m_controlType = value; }
        }

        /// <summary>
        /// Takes the values as given; null arguments are stored unchanged.
        /// </summary>
        public TemplateResults( string controlName, string controlValue, string controlType )
        {
            ControlName  = controlName ;
            ControlValue = controlValue;
            ControlType  = controlType ;
        }
    }
}
