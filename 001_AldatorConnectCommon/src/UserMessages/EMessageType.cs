/*
 * Message kinds; NotSet is 4, so the type's default is New.
 */
using Aldator.Common;

namespace Aldator.Connect.Common.UserMessages
{
    public enum EMessageType
    {
        New=0,
        Reply=1,
        ReceivedNew=2,
        ReceivedRead=3,
        NotSet=4,
        Private=5
    }
}
