namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    /// <summary>
    /// Request codes of the screens the start screen opens for a result. None is 0, which is the
    /// admin code screen's request code; Barcode is the 41 the test barcode scan is started with.
    /// </summary>
    public enum ActivityAction
    {
        TravelHomeArrived = IntConstants.ARRIVED_CODE,
        ProtectionOptions = IntConstants.PROTECTION_STOP_ON_CLOSE_CODE,
        ForceLogOut = IntConstants.LOG_OUT_ON_CLOSE_CODE,
        Barcode = IntConstants.TEST_BARCODE_CODE
    }
}
