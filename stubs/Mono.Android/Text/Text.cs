// Stand-in for Android: Android.Text (styled text, HTML text, input types and the text-change
// event arguments). A span keeps its style and range; the plain text is what the screen shows.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Java.Lang;

namespace Android.Text
{
    /// <summary>
    /// Styled text keeps its spans only as a list of style, start and end. HTML becomes plain text
    /// with no spans, where Android keeps styles such as bold and links.
    /// </summary>
    public interface ISpanned : ICharSequence
    {
    }

    public interface IEditable : ISpanned
    {
    }

    public class SpannableString : Java.Lang.Object, ISpanned
    {
        private readonly string m_text;
        internal readonly List<Tuple<Java.Lang.Object, int, int>> Spans = new List<Tuple<Java.Lang.Object, int, int>>();

        public SpannableString(string source)
        {
            m_text = source ?? "";
        }

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > m_text.Length || start > end)
            {
                throw new IndexOutOfBoundsException("setSpan (" + start + " ... " + end + ") ends beyond length " + m_text.Length);
            }
            Spans.Add(Tuple.Create(what, start, end));
        }

        public override string ToString()
        {
            return m_text;
        }
    }

    public class SpannableStringBuilder : Java.Lang.Object, IEditable
    {
        private readonly System.Text.StringBuilder m_text = new System.Text.StringBuilder();
        internal readonly List<Tuple<Java.Lang.Object, int, int>> Spans = new List<Tuple<Java.Lang.Object, int, int>>();

        public SpannableStringBuilder()
        {
        }

        public SpannableStringBuilder(string text)
        {
            m_text.Append(text);
        }

        public SpannableStringBuilder Append(string text)
        {
            m_text.Append(text);
            return this;
        }

        public SpannableStringBuilder Append(ICharSequence text)
        {
            m_text.Append(text == null ? "null" : text.ToString());
            return this;
        }

        public int Length()
        {
            return m_text.Length;
        }

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > m_text.Length || start > end)
            {
                throw new IndexOutOfBoundsException("setSpan (" + start + " ... " + end + ") ends beyond length " + m_text.Length);
            }
            Spans.Add(Tuple.Create(what, start, end));
        }

        public override string ToString()
        {
            return m_text.ToString();
        }
    }

    [Flags]
    public enum SpanTypes
    {
        InclusiveExclusive = 17,
        InclusiveInclusive = 18,
        ExclusiveExclusive = 33,
    }

    public static class Html
    {
        public static ISpanned FromHtml(string source)
        {
            return FromHtml(source, FromHtmlOptions.ModeLegacy);
        }

        /// <summary>The text of an HTML fragment: &lt;br&gt; and &lt;p&gt; break lines, other tags are dropped.</summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            string text = Regex.Replace(source ?? "", @"<\s*br\s*/?\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<\s*/?\s*p\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            text = Regex.Replace(text, "[ \t\r\n]*\n[ \t\r\n]*", "\n").Trim('\n');
            return new SpannableString(WebUtility.HtmlDecode(text));
        }
    }

    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
    }

    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        NumberFlagDecimal = 8192,
        TextFlagCapCharacters = 4096,
        TextFlagNoSuggestions = 524288,
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; private set; }

        public int Start { get; private set; }

        internal int BeforeCount { get; private set; }

        internal int AfterCount { get; private set; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        internal IEditable Editable { get; private set; }
    }

    public class TextPaint : Android.Graphics.Paint
    {
    }
}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object
    {
    }

    public class ForegroundColorSpan : CharacterStyle
    {
        public ForegroundColorSpan(Android.Graphics.Color color)
        {
            ForegroundColor = color.ToArgb();
        }

        internal int ForegroundColor { get; private set; }
    }

    public class RelativeSizeSpan : CharacterStyle
    {
        public RelativeSizeSpan(float proportion)
        {
            SizeChange = proportion;
        }

        internal float SizeChange { get; private set; }
    }

    public class StyleSpan : CharacterStyle
    {
        public StyleSpan(Android.Graphics.TypefaceStyle style)
        {
            Style = style;
        }

        internal Android.Graphics.TypefaceStyle Style { get; private set; }
    }

    public class UnderlineSpan : CharacterStyle
    {
        public UnderlineSpan()
        {
        }
    }

    public abstract class ClickableSpan : CharacterStyle
    {
        public abstract void OnClick(Android.Views.View widget);
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : Android.Runtime.IJavaObject
    {
    }

    /// <summary>
    /// This movement method has no behaviour, so tapping a clickable span never calls its OnClick,
    /// unlike on Android.
    /// </summary>
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        private static readonly LinkMovementMethod s_instance = new LinkMovementMethod();

        public static IMovementMethod Instance
        {
            get { return s_instance; }
        }
    }

    public class ScrollingMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public ScrollingMovementMethod()
        {
        }
    }
}
