/*
 * Why a logout happened: user choice, low battery, database reset or idle.
 */
namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    public enum LogOutReason {UserChoice, LowBattery, ResetSystemDatabase, Idle}
}
