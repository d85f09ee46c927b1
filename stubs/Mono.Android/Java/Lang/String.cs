// Stand-in for Android: Java.Lang.String, ICharSequence and the boxed Integer.
namespace Java.Lang
{
    public interface ICharSequence : Android.Runtime.IJavaObject
    {
        string ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string m_value;

        public String(string value)
        {
            m_value = value ?? "";
        }

        public override string ToString()
        {
            return m_value;
        }

        public override bool Equals(object obj)
        {
            return obj is String && ((String)obj).m_value == m_value;
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }
    }

    public sealed class Integer : Object
    {
        private readonly int m_value;

        public Integer(int value)
        {
            m_value = value;
        }

        internal int Value
        {
            get { return m_value; }
        }

        public override string ToString()
        {
            return m_value.ToString();
        }

        public override bool Equals(object obj)
        {
            return obj is Integer && ((Integer)obj).m_value == m_value;
        }

        public override int GetHashCode()
        {
            return m_value;
        }
    }
}
