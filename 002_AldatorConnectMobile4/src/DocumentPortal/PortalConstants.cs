namespace Aldator.ConnectMobile4.DocumentPortal
{
    /// <summary>
    /// Alert codes raised by the document library screen.
    /// </summary>
    public enum EConnectMobileAlerts
    {
        PortalData_OnCreateOptionsMenu_Error = 7201,
        PortalData_ChangeSDCardLocation_Error = 7202,
        PortalData_MoveToSDCard_Error = 7203,
        PortalData_ResetDataConfirmed_Error = 7204,
        PortalData_DeleteAllFilesThreaded_Error = 7205,
        PortalData_RefreshData_Error = 7206,
        PortalData_RefreshDataThreaded_Error = 7207,
        PortalData_PopulateDataAfterDataRefresh_Error = 7208
    }

    /// <summary>
    /// How often an alert raised with one of these is sent (AlertHandler.SendAlert's maximum
    /// count).
    /// </summary>
    public enum EAlertCategory
    {
        System = 2
    }

    /// <summary>
    /// Request codes of the screens the document library opens for a result.
    /// </summary>
    public enum EPortalActivities
    {
        ConfirmReset = IntConstants.RESET_DOC_PORTAL_DATA,
        ViewSearch = IntConstants.SEARCH_DOC_PORTAL_DATA
    }
}
