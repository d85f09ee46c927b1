/*
 * Callback run after post-login work ends, with ok reporting success.
 */
namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    public interface IPostLogInCaller
    {
        void PostLogIn_PostLogInFinish(bool ok);
    }
}
