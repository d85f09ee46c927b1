// Stand-in for Android: Android.Telephony.TelephonyManager; the phone has no telephone radio.
namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        internal TelephonyManager()
        {
        }

        public PhoneType PhoneType
        {
            get { return PhoneType.None; }
        }
    }

    public enum PhoneType
    {
        None = 0,
        Gsm = 1,
    }
}
