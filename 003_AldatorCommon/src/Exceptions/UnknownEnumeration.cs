using System;

namespace Aldator.Common.Exceptions
{
    /// <summary>
    /// Thrown when a switch meets an enumeration value it has no case for; the message names the
    /// enumeration type and the value.
    /// </summary>
    public class UnknownEnumeration : AldatorBaseException
    {
        public UnknownEnumeration(int aAlertCode, Enum aValue) :
            base(aAlertCode, "Unknown enumeration value: " + (aValue == null ? "null" : aValue.GetType().Name + "." + aValue.ToString()))
        {
        }
    }
}
