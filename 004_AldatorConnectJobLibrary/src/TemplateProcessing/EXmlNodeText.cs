namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    /// <summary>
    /// Names of template XML elements, and of the processing flow steps written in them.
    /// </summary>
    public static class EXmlNodeText
    {
        public const string item = "item";
        public const string type = "type";
        public const string processorder = "processorder";
        public const string prompt = "prompt";
        public const string startedtravelling = "startedtravelling";
        public const string arrived = "arrived";
        public const string done = "done";
        public const string finishday = "finishday";
        public const string addedbackgroundcolour = "addedbackgroundcolour";
        public const string addeddisplaytext = "addeddisplaytext";
        public const string currentbackgroundcolour = "currentbackgroundcolour";
        public const string currentdisplaytext = "currentdisplaytext";
        public const string historicalbackgroundcolour = "historicalbackgroundcolour";
        public const string historicaldisplaytext = "historicaldisplaytext";
        public const string removedbackgroundcolour = "removedbackgroundcolour";
        public const string removeddisplaytext = "removeddisplaytext";
    }

    /// <summary>
    /// Names of the attributes of an outcome in the template XML.
    /// </summary>
    public static class EXmlAttributeText
    {
        public const string enforceprint = "enforceprint";
        public const string enforcesign = "enforcesign";
        public const string enforcevalidate = "enforcevalidate";
        public const string allowreschedule = "allowreschedule";
        public const string jobfinished = "jobfinished";
        public const string setjobflag = "setjobflag";
        public const string jobflag = "jobflag";
        public const string resettravel = "resettravel";
        public const string prompt = "prompt";
        public const string documentoutput = "documentoutput";
        public const string spoolqueue = "spoolqueue";
    }

    /// <summary>
    /// Names of attributes of template controls in the job XML.
    /// </summary>
    public static class ETemplateXmlAttribute
    {
        public const string type = "type";
    }

    /// <summary>
    /// How often an alert raised where templates are read is sent (AlertHandler.SendAlert's
    /// maximum count).
    /// </summary>
    public static class EAlertLocation
    {
        public const int Starup = 2;
        public const int FormBuilder = 3;
    }
}
