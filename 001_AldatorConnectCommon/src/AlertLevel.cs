using Aldator.Connect.Common.UserMessages;

namespace Aldator.Connect.Common
{
    /// <summary>
    /// Each level is one less as a number, e.g. Lev4 is 3.
    /// </summary>
    public enum AlertLevel
    {
        Lev1 = 0,
        Lev2 = 1,
        Lev3 = 2,
        Lev4 = 3,
        Lev5 = 4,
        // Other names the code gives the levels (and the eAlertLevel spellings of BaseHttpFuncs).
        CRITICAL = Lev1,
        SmsEngineers = Lev1,
        alSMSENGINEERS = Lev1,
        Error = Lev2,
        ERROR = Lev2,
        Major = Lev2,
        ProcessingError = Lev2,
        alENGINEERS = Lev2,
        Medium = Lev3,
        Normal = Lev3,
        alANOMALY = Lev3,
        alINFORMATION = Lev4,
        Debug = Lev5,
        alSILENT = Lev5
    }
}
