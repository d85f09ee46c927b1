/*
 * Database exception for a failed SQL statement, keeping the full SQL text in SQLRequested.
 */
using System;

namespace Aldator.Common.Exceptions
{
     public class TSQLException : TDataBaseException
    {
        public string SQLRequested
        {
            get { return m_SQLRequested; }
        }

        private string m_SQLRequested = "";

        /// <summary>
        /// aSQLRequested must not be null. The message shows at most its first 200 characters,
        /// while SQLRequested keeps the whole text.
        /// </summary>
        public TSQLException(int aAlertCode, string aSQLRequested, Exception aException) :
            base(aAlertCode, "Error during executing SQL statement: [" + (aSQLRequested.Length < 200 ? aSQLRequested : aSQLRequested.Substring(0, 200)) + "]", aException)
        {
            m_SQLRequested = aSQLRequested;
        }
    }
}
