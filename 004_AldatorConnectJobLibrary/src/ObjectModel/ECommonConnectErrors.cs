namespace Aldator.Connect.JobLibrary.ObjectModel
{
    /// <summary>
    /// Codes of the exceptions thrown when an object is compared with one of another type.
    /// </summary>
    public enum ECommonConnectErrors
    {
        iCEInvalidCast = 7183,
        iCEObjectTypeCheckViolation = 7184
    }
}
