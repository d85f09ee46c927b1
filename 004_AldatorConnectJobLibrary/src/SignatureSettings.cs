/*
 * Holds a time-picker flag, false by default, and its prompt text; both setters are private, so
 * outside code can only read them.
 */
namespace Aldator.Connect.JobLibrary
{
    public class SignatureSettings
    {
        private bool m_useTimePicker = false;
        public bool UseTimePicker
        {
            get { return m_useTimePicker; }
            private set { m_useTimePicker = value; }
        }
        private string m_timePickerPrompt;
        public string TimePickerPrompt
        {
            get { return m_timePickerPrompt; }
            private set { m_timePickerPrompt = value; }
        }
    }
}
