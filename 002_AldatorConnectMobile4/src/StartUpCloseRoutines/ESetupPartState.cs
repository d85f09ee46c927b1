/*
 * Outcome of one setup part: not OK, OK, or cancelled.
 */
namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    public enum ESetupPartState { NotOK, OK, Cancel }
}
