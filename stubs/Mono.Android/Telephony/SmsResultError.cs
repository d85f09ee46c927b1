// Stand-in for Android: Android.Telephony result codes of sending a text.
namespace Android.Telephony
{
    public enum SmsResultError
    {
        GenericFailure = 1,
        RadioOff = 2,
        NullPdu = 3,
        NoService = 4,
    }
}
