namespace Aldator.ConnectMobile4.JobActivities.Assets
{
    /// <summary>
    /// Alert codes raised by the asset screens.
    /// </summary>
    public static class AlertNo
    {
        public const int ApplicationError = 7231;
    }

    /// <summary>
    /// Request codes of the asset form opened from the asset list.
    /// </summary>
    public enum ActivityRequestCode
    {
        AddAssetRequest = IntConstants.ADD_CODE,
        EditAssetRequest = IntConstants.EDIT_CODE
    }
}
