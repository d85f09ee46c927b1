// Stand-in for Android: Android.Widget.TextView. It keeps its text (plain or styled), text size,
// colour, gravity and input type, and raises TextChanged and AfterTextChanged when its text changes.
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
    public class TextView : View
    {
        private ICharSequence m_text = new Java.Lang.String("");
        private readonly Drawable[] m_compoundDrawables = new Drawable[4];

        public TextView(Context context) : base(context)
        {
            TextSize = 14 * DisplayMetrics.ScreenDensity;
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            TextSize = 14 * DisplayMetrics.ScreenDensity;
        }

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            TextSize = 14 * DisplayMetrics.ScreenDensity;
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public string Text
        {
            get { return m_text.ToString(); }
            set { SetText(new Java.Lang.String(value), BufferType.Normal); }
        }

        internal ICharSequence TextFormatted
        {
            get { return m_text; }
            set { SetText(value, BufferType.Normal); }
        }

        public void SetText(string text, BufferType type)
        {
            SetText(new Java.Lang.String(text), type);
        }

        public virtual void SetText(ICharSequence text, BufferType type)
        {
            string before = m_text.ToString();
            m_text = text ?? new Java.Lang.String("");
            string after = m_text.ToString();
            EventHandler<TextChangedEventArgs> changed = TextChanged;
            if (changed != null)
            {
                changed(this, new TextChangedEventArgs(after, 0, before.Length, after.Length));
            }
            EventHandler<AfterTextChangedEventArgs> afterChanged = AfterTextChanged;
            if (afterChanged != null)
            {
                afterChanged(this, new AfterTextChangedEventArgs(new SpannableStringBuilder(after)));
            }
        }

        public void Append(string text)
        {
            SetText(new Java.Lang.String(Text + text), BufferType.Normal);
        }

        /// <summary>The text size in pixels.</summary>
        public float TextSize { get; set; }

        public void SetTextSize(ComplexUnitType unit, float size)
        {
            TextSize = TypedValue.ApplyDimension(unit, size, DisplayMetrics.Screen);
        }

        internal Color TextColor { get; private set; } = Color.Black;

        public void SetTextColor(Color color)
        {
            TextColor = color;
        }

        public GravityFlags Gravity { get; set; }

        public InputTypes InputType { get; set; }

        public void SetRawInputType(InputTypes type)
        {
            InputType = type;
        }

        public Typeface Typeface { get; set; }

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = Typeface.Create(tf, style);
        }

        public IMovementMethod MovementMethod { get; set; }

        public TextPaint Paint
        {
            // A new TextPaint is built on each call, so changes made to it never reach the view;
            // Android returns the view's own paint.
            get { return new TextPaint { TextSize = TextSize, Color = TextColor }; }
        }

        internal bool SingleLine { get; private set; }

        public void SetSingleLine(bool singleLine)
        {
            SingleLine = singleLine;
        }

        internal int MaxLines { get; private set; } = int.MaxValue;

        public void SetMaxLines(int maxLines)
        {
            MaxLines = maxLines;
        }

        /// <summary>
        /// Ignored in this stub, unlike Android, which applies it.
        /// </summary>
        public void SetHorizontallyScrolling(bool whether)
        {
        }

        /// <summary>
        /// Ignored in this stub, unlike Android, which hides or shows the cursor.
        /// </summary>
        public void SetCursorVisible(bool visible)
        {
        }

        /// <summary>
        /// Ignored in this stub; on Android all-caps changes how the text shows, while ContentWidth
        /// and LineCount here use the text as set.
        /// </summary>
        public void SetAllCaps(bool allCaps)
        {
        }

        internal int MinHeight { get; private set; }

        public void SetMinHeight(int minHeight)
        {
            MinHeight = minHeight;
        }

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            // The drawables' bounds are left as they are; Android sets each non-null drawable to
            // its intrinsic size.
            m_compoundDrawables[0] = left;
            m_compoundDrawables[1] = top;
            m_compoundDrawables[2] = right;
            m_compoundDrawables[3] = bottom;
        }

        public Drawable[] GetCompoundDrawables()
        {
            return (Drawable[])m_compoundDrawables.Clone();
        }

        /// <summary>The lines the text takes at the view's width (a character is about half the text size wide).</summary>
        public int LineCount
        {
            get
            {
                int inner = Width - PaddingLeft - PaddingRight;
                float charWidth = TextSize * 0.5f;
                int perLine = SingleLine || inner <= 0 ? int.MaxValue : System.Math.Max(1, (int)(inner / charWidth));
                int lines = Text.Split('\n').Sum(p => System.Math.Max(1, (p.Length + perLine - 1) / perLine));
                return System.Math.Min(lines, MaxLines);
            }
        }

        internal override int ContentWidth()
        {
            int longest = Text.Split('\n').Max(p => p.Length);
            return (int)(longest * TextSize * 0.5f);
        }

        internal override int ContentHeight()
        {
            return System.Math.Max(MinHeight, (int)(LineCount * TextSize * 1.2f));
        }

        public sealed class BufferType : Java.Lang.Object
        {
            public static readonly BufferType Normal = new BufferType();
            public static readonly BufferType Spannable = new BufferType();

            private BufferType()
            {
            }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Focusable = true;
        }

        internal int SelectionStart { get; private set; }

        public void SetSelection(int index)
        {
            // A negative index gets the same "ends beyond length" message here, where Android
            // reports it as starting before 0.
            if (index < 0 || index > Text.Length)
            {
                throw new Java.Lang.IndexOutOfBoundsException("setSpan (" + index + " ... " + index + ") ends beyond length " + Text.Length);
            }
            SelectionStart = index;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
