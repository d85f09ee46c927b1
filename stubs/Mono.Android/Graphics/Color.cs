// Stand-in for Android: Android.Graphics.Color, an ARGB colour. The named colours are those of
// Xamarin's Color (the .NET known colours).
using System;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color
    {
        private int m_argb;

        public Color(int argb)
        {
            m_argb = argb;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            m_argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
        }

        public byte A
        {
            get { return (byte)(m_argb >> 24); }
            set { m_argb = (m_argb & 0x00ffffff) | (value << 24); }
        }

        public byte R
        {
            get { return (byte)(m_argb >> 16); }
            set { m_argb = (m_argb & unchecked((int)0xff00ffff)) | (value << 16); }
        }

        public byte G
        {
            get { return (byte)(m_argb >> 8); }
            set { m_argb = (m_argb & unchecked((int)0xffff00ff)) | (value << 8); }
        }

        public byte B
        {
            get { return (byte)m_argb; }
            set { m_argb = (m_argb & unchecked((int)0xffffff00)) | value; }
        }

        public int ToArgb()
        {
            return m_argb;
        }

        public static implicit operator int(Color color)
        {
            return color.m_argb;
        }

        private static Color Known(string name)
        {
            return new Color(System.Drawing.Color.FromName(name).ToArgb());
        }

        public static Color Black { get { return Known("Black"); } }
        public static Color Blue { get { return Known("Blue"); } }
        public static Color Cyan { get { return Known("Cyan"); } }
        public static Color Gold { get { return Known("Gold"); } }
        public static Color Gray { get { return Known("Gray"); } }
        public static Color Green { get { return Known("Green"); } }
        public static Color GreenYellow { get { return Known("GreenYellow"); } }
        public static Color IndianRed { get { return Known("IndianRed"); } }
        public static Color Indigo { get { return Known("Indigo"); } }
        public static Color LightGray { get { return Known("LightGray"); } }
        public static Color LightGreen { get { return Known("LightGreen"); } }
        public static Color Magenta { get { return Known("Magenta"); } }
        public static Color Plum { get { return Known("Plum"); } }
        public static Color Red { get { return Known("Red"); } }
        public static Color White { get { return Known("White"); } }
        public static Color WhiteSmoke { get { return Known("WhiteSmoke"); } }
        public static Color Yellow { get { return Known("Yellow"); } }

        /// <summary>"#RRGGBB", "#AARRGGBB" or one of Android's colour names.</summary>
        public static Color ParseColor(string colorString)
        {
            if (colorString != null && colorString.StartsWith("#") && (colorString.Length == 7 || colorString.Length == 9))
            {
                int value;
                // The hex part goes through int.TryParse with HexNumber, which allows spaces
                // around the digits; Android's parseColor rejects a string such as "# fffff", but
                // this stub takes it as a colour.
                if (int.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                {
                    return new Color(colorString.Length == 7 ? unchecked((int)0xff000000) | value : value);
                }
            }
            switch ((colorString ?? "").ToLowerInvariant())
            {
                case "black": return new Color(unchecked((int)0xff000000));
                case "darkgray": case "darkgrey": return new Color(unchecked((int)0xff444444));
                case "gray": case "grey": return new Color(unchecked((int)0xff888888));
                case "lightgray": case "lightgrey": return new Color(unchecked((int)0xffcccccc));
                case "white": return new Color(unchecked((int)0xffffffff));
                case "red": return new Color(unchecked((int)0xffff0000));
                case "green": return new Color(unchecked((int)0xff00ff00));
                case "blue": return new Color(unchecked((int)0xff0000ff));
                case "yellow": return new Color(unchecked((int)0xffffff00));
                case "cyan": case "aqua": return new Color(unchecked((int)0xff00ffff));
                case "magenta": case "fuchsia": return new Color(unchecked((int)0xffff00ff));
                case "lime": return new Color(unchecked((int)0xff00ff00));
                case "maroon": return new Color(unchecked((int)0xff800000));
                case "navy": return new Color(unchecked((int)0xff000080));
                case "olive": return new Color(unchecked((int)0xff808000));
                case "purple": return new Color(unchecked((int)0xff800080));
                case "silver": return new Color(unchecked((int)0xffc0c0c0));
                case "teal": return new Color(unchecked((int)0xff008080));
            }
            // A null string also ends here with IllegalArgumentException, while Android's
            // parseColor throws a NullPointerException for null.
            throw new Java.Lang.IllegalArgumentException("Unknown color");
        }

        public override string ToString()
        {
            return "#" + m_argb.ToString("x8");
        }
    }
}
