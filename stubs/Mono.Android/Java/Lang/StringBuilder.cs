// Stand-in for Android: Java.Lang.StringBuilder.
namespace Java.Lang
{
    public sealed class StringBuilder : Object, ICharSequence
    {
        private readonly System.Text.StringBuilder m_builder = new System.Text.StringBuilder();

        public StringBuilder()
        {
        }

        public StringBuilder Append(string value)
        {
            // Null adds nothing; Java appends the word null.
            m_builder.Append(value);
            return this;
        }

        public override string ToString()
        {
            return m_builder.ToString();
        }
    }
}
