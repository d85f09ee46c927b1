namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// One named value of a list item (a column of a list view row).
    /// </summary>
    public class Field
    {
        private string m_Name = "";
        private string m_Value = "";

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public string Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        /// <summary>
        /// Copies this field's name and value into aTarget.
        /// </summary>
        public void Copy(Field aTarget)
        {
            aTarget.Name = Name;
            aTarget.Value = Value;
        }
    }
}
