/*
 * Defines the communication exception, which adds the request URL and the server response text to
 * an alert-coded exception. It also defines a subclass for an unsupported server version that
 * keeps the server's version and the minimum required. These strings are empty when a constructor
 * does not supply them.
 */
using System;

namespace Aldator.Common.Exceptions
{
    [Serializable]
    public class CommunicationException : AldatorBaseException
    {
        public CommunicationException(int aAlertCode) :
            base(aAlertCode)
        { ;}

        public CommunicationException(int aAlertCode, string aMessage) :
            base(aAlertCode, aMessage)
        { }

        public CommunicationException(int aAlertCode, string aMessage, Exception aInnerException) :
            base(aAlertCode, aMessage, aInnerException)
        { }

        /// <summary>
        /// Only this constructor fills URL and ServerResponse; the other constructors leave them
        /// empty until the setters are used.
        /// </summary>
        public CommunicationException(int aAlertCode, string aMessage, Exception aInnerException, string aURL, string aServerResponse) :
            base(aAlertCode, aMessage, aInnerException)
        {
            m_ServerResponse = aServerResponse;
            m_URL = aURL;
        }

        public string URL
        {
            get { return m_URL; }
            set { m_URL = value; }
        }

        public string ServerResponse
        {
            get { return m_ServerResponse; }
            set { m_ServerResponse = value; }
        }

        private string m_URL = "";
        private string m_ServerResponse = "";
    }
    [Serializable]
    public class ServerVersionNotSupported : CommunicationException 
    {
        /// <summary>
        /// Passes no inner exception and an empty URL and response, so the versions are carried
        /// only in their own properties and in aMessage.
        /// </summary>
        public ServerVersionNotSupported(int aAlertCode, string aMessage, string aServerVersion, string aMinServerVersion) :
            base(aAlertCode, aMessage, null, "", "")
        {
            m_ServerVersion = aServerVersion;
            m_MinServerVesion = aMinServerVersion;
        }

        public string ServerVersion
        {
            get { return m_ServerVersion; }
            set { m_ServerVersion = value; }
        }

        public string MinServerVersion
        {
            get { return m_MinServerVesion; }
            set { m_MinServerVesion = value; }
        }

        private string m_ServerVersion = "";
        private string m_MinServerVesion = "";
    }
}
