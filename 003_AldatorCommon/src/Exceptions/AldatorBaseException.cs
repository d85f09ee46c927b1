/*
 * Base exception carrying an integer alert code that every constructor sets and that Message
 * appends to the base text.
 */
using System;

namespace Aldator.Common.Exceptions
{
    [Serializable]
    public class AldatorBaseException : Exception 
    {
        public int AlertCode { get; private set;}

        public AldatorBaseException(int aAlertCode)
        {
            AlertCode = aAlertCode;
        }

        public AldatorBaseException(int aAlertCode, string aMessage) :
            base(aMessage)
        {
            AlertCode = aAlertCode;
        }

        public AldatorBaseException(int aAlertCode, string aMessage,  Exception aInnerException) :
            base(aMessage, aInnerException)
        {
            AlertCode = aAlertCode;
        }

        public override string Message
        {
            get
            {
                // With the message "Timeout" and code 12 this yields "Timeout [ac12]".
                return base.Message + " [ac" + AlertCode.ToString() + "]";
            }
        }
    }
}
