// Stand-in for Android: Java.Util.Locale.
namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        private readonly string m_tag;

        private Locale(string tag)
        {
            m_tag = tag;
        }

        public static Locale Uk
        {
            get { return new Locale("en_GB"); }
        }

        public override string ToString()
        {
            return m_tag;
        }
    }
}
