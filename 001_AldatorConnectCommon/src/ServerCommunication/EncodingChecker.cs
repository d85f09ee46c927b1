using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.Common.ServerCommunication
{
    public class EncodingChecker
    {
        private System.Text.Encoding m_encoding;
        
        public EncodingChecker(System.Text.Encoding encoding)
        {
            m_encoding = encoding;
        }

        /// <summary>
        /// Certain characters, such as an ampersand &amp;, greater than &gt;, less than &lt; or double quote &#34; cannot be used directly in an XML text field or attribute value, 
        /// such characters must be escaped.
        ///
        /// Android generates an 'Illegal quoted string' error when it cannot parse a CDATA section in XML, e.g. that contains the &amp; &lt; ' " &gt; characters. 
        /// This removes emojis and any characters the encoding cannot handle.
        /// </summary>
        public string CheckMessageIsValid(string aPostData)
        {
            try
            {
                aPostData = EmojiCheck(aPostData);
                if (!IsDataValid(aPostData))
                {
                    Log.WriteLog("The encoding is not valid - checking the message for invalid characters", ELogType.GENERAL_LOG);
                    aPostData = Check(aPostData);
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(ex);
                AlertHandler.SendAlert(6682, "A problem occurred checking a message for encoding", ex, 2 );
            }
            return aPostData;
        }

        private string EmojiCheck( string aPostData )
        {
            var returnData = aPostData;
            StringBuilder workingPost = new StringBuilder(returnData);
            var emojiDetected = false;
            for (var i = workingPost.Length - 2; i >= 0; i--)
            {
                var character = workingPost[i].ToString() + workingPost[i + 1].ToString();
                if (IsSurrogatePair(character))
                {
                    workingPost[i] = '?';
                    workingPost[i + 1] = '?';
                    emojiDetected = true;
                }
            }
            if (emojiDetected)
            {
                Log.WriteLog("Emojis detected and removed from message", ELogType.VERBOSE_LOG);
            }
            return workingPost.ToString();
        }
        public bool IsSurrogatePair(string input)
        {
            // Supplementary characters are on different planes. 
            // Surrogate pairs each represent a single supplementary character. 
            return System.Text.RegularExpressions.Regex.IsMatch(input, @"[\uD800-\uDBFF][\uDC00-\uDFFF]");
        }


        private string Check( string aPostData )
        {
            var document = new XmlDocument();
            document.InnerXml = aPostData;
            foreach ( XmlNode childNode in document.ChildNodes )
            {
                CheckNode(childNode);
            }
            return document.OuterXml;
        }

        private void CheckNode ( XmlNode childNode )
        {   // Check for non-escaped text (or emojis)
            var nodeText = childNode.Value;
            if (nodeText != null && nodeText != "")
            {   // Check encoding - means node has text, not element, etc.
                if (!IsDataValid(nodeText))
                {
                    childNode.Value = CleanseData(nodeText);
                }
            }
            foreach (XmlNode grandChild in childNode.ChildNodes)
            {
                CheckNode(grandChild);
            }
        }

        private string CleanseData(string nodeText)
        {
            var result = new StringBuilder();
            for (var index = 0; index < nodeText.Length; index ++)
            {
                result.Append(nodeText[index]);
                if (!IsDataValid(result.ToString()))
                {
                    result.Remove(result.Length - 1,1);
                }
            }
            return result.ToString();
        }

        private bool IsDataValid(string data)
        {
            bool isValidData = true;
            
            try
            {
                m_encoding.GetBytes(data);
            }
            catch (Exception)
            {
                isValidData = false;
            }

            return isValidData;
        }

    }
}
