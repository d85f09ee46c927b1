namespace Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl
{
    /// <summary>
    /// Alert codes raised by the task survey screens.
    /// </summary>
    public static class EAlertCode
    {
        public const int CG15 = 7233;
    }

    /// <summary>
    /// How often an alert raised with one of these is sent (AlertHandler.SendAlert's maximum
    /// count).
    /// </summary>
    public static class EAlertRecipients
    {
        public const int CONNECT = 2;
    }
}

namespace Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl.TaskSurveyMenu
{
    /// <summary>
    /// How often an alert raised with one of these is sent (AlertHandler.SendAlert's maximum
    /// count).
    /// </summary>
    public static class ECAlertCodes
    {
        public const int OSCode = 2;
    }
}
