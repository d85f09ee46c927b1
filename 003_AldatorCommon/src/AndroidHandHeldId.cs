using Android.Content;

namespace Aldator.Common
{
    /// <summary>
    /// The handheld ID the server knows this device by: the Android ID of the device (the same
    /// for every user of it). Empty when the device gives none.
    /// </summary>
    public static class AndroidHandHeldId
    {
        public static string GetHandheldID(Context aContext, string aUserID)
        {
            string lHandheldID = Android.Provider.Settings.Secure.GetString(aContext.ContentResolver, Android.Provider.Settings.Secure.AndroidId) ?? "";

            Log.WriteLog("Handheld ID for user [" + aUserID + "] is [" + lHandheldID + "]", ELogType.SETUP);

            return lHandheldID;
        }
    }
}
