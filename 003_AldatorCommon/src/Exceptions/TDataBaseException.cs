/*
 * Abstract base for database errors; every subclass must supply an alert code, a message and an
 * inner exception.
 */
using System;

namespace Aldator.Common.Exceptions
{
        public abstract class TDataBaseException : AldatorBaseException
    {
        public TDataBaseException(int aAlertCode, string aMessage, Exception aException): base(aAlertCode, aMessage, aException)
        { }
    }
}
