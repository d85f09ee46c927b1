namespace Aldator.Connect.JobLibrary
{
    /// <summary>
    /// How often an alert raised with one of these is sent to the server (AlertHandler.SendAlert's
    /// maximum count for the alert code).
    /// </summary>
    public static class AlertType
    {
        public const int Low = 1;
        public const int TechnicalAlert = 2;
        public const int Task = 2;
        public const int SERVER_AND_MISSIVE = 2;
        public const int eWork = 2;
        public const int Medium = 3;
        public const int High = 5;
    }

    /// <summary>
    /// How often an alert raised with one of these is sent (AlertHandler.SendAlert's maximum
    /// count).
    /// </summary>
    public static class EAlertPriority
    {
        public const int Minor = 1;
        public const int Normal = 3;
    }

    /// <summary>
    /// How often an alert raised with one of these is sent (AlertHandler.SendAlert's maximum
    /// count).
    /// </summary>
    public static class erroracknowledgementbehaviours
    {
        public const int REPORT_EMAIL_ONLY = 1;
        public const int SHOW_MESSAGEBOX = 3;
    }

    /// <summary>
    /// How often an alert raised with one of these is sent (AlertHandler.SendAlert's maximum
    /// count).
    /// </summary>
    public static class ConnectEnums
    {
        public static class AlertType
        {
            public const int Warning = 2;
        }
    }

    /// <summary>
    /// How often an alert raised with one of these is sent (AlertHandler.SendAlert's maximum
    /// count).
    /// </summary>
    public static class SystemAlert
    {
        public static class AlertType
        {
            public const int Sys = 2;
            public const int Communication = 3;
        }
    }

    /// <summary>
    /// How often a stock alert is sent (AlertHandler.SendAlert's maximum count).
    /// </summary>
    public static class AlertFlags
    {
        public const int Stock = 3;
    }

    /// <summary>
    /// Alert codes of the template and job library code.
    /// </summary>
    public static class Alerts
    {
        public enum KnownCode
        {
            CannotDeleteTemplate = 7161,
            ErrorGettingTemplatesAlphabetically = 7162,
            BadTemplateXMLExtendedJSBlock = 7163,
            MissingTemplate = 7164,
            TemplateImages = 7165,
            TemplateDetailsUnknownXMLNode = 7166,
            TemplateProcessingFlowUnrecognisedNode = 7167,
            TravelRecognisedAttribute = 7168,
            ErrorLoadingTravelEventXml = 7169,
            ErrorLoadingDoneXml = 7170
        }

        public static class AlertNumbers
        {
            public const int OUTCOMES_DATA_MISSING = 7171;
        }
    }
}
