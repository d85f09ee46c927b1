// Stand-in for Android: Android.Widget.Toast, a short message the phone shows (printed with the
// next screen).
using Android.Content;

namespace Android.Widget
{
    public class Toast : Java.Lang.Object
    {
        private readonly string m_text;

        private Toast(string text)
        {
            m_text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            Android.Host.Phone.Say("toast: " + m_text);
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }
}
