using System;
using System.Security.Cryptography;
using System.Text;

namespace Aldator.Connect.Common
{
    /// <summary>
    /// Text formats shared by the parts: the password hash, the text of a posted XML document,
    /// date/time values written into SQL, initials and proper case.
    /// </summary>
    public class BaseFormats
    {
        /// <summary>
        /// SHA-256 of the UTF-8 bytes, as lower-case hex. The users.password column the server
        /// sends holds this hash of the password, and authhash is this hash of rid + user +
        /// password.
        /// </summary>
        public static string GenerateHash(string aText)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(aText ?? ""));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Drops the characters XML 1.0 does not allow (control characters other than tab, line
        /// feed and carriage return), so the server can parse the posted document.
        /// </summary>
        public static string FormatXMLString(string aXML)
        {
            StringBuilder sb = new StringBuilder(aXML.Length);
            foreach (char c in aXML)
            {
                if (c >= 0x20 || c == '\t' || c == '\n' || c == '\r')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// A quoted 'yyyy-MM-dd HH:mm:ss' literal for SQL, or the bare NULL for an unset
        /// (default) date, so callers must not quote the result.
        /// </summary>
        public static string DateTimeGetDBNullFormat(DateTime aDateTime)
        {
            if (aDateTime == default(DateTime))
            {
                return "NULL";
            }
            return "'" + aDateTime.ToString("yyyy-MM-dd HH:mm:ss") + "'";
        }

        /// <summary>
        /// The first letter of each word, e.g. "NO ACCESS" gives "NA".
        /// </summary>
        public static string GetInitials(string aText)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string word in aText.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                sb.Append(word[0]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Each word starts upper case and goes on lower case, e.g. "jOHN smith" gives "John Smith".
        /// </summary>
        public static string PropCase(string aText)
        {
            char[] chars = aText.ToLower().ToCharArray();
            bool wordStart = true;
            for (int i = 0; i < chars.Length; i++)
            {
                if (char.IsWhiteSpace(chars[i]))
                {
                    wordStart = true;
                }
                else if (wordStart)
                {
                    chars[i] = char.ToUpper(chars[i]);
                    wordStart = false;
                }
            }
            return new string(chars);
        }
    }
}
