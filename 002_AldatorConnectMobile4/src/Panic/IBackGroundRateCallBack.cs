/*
 * Callback that hands back a background rate as a double.
 */
namespace Aldator.ConnectMobile4.Panic
{
    public interface IBackGroundRateCallBack
    {
        void BackgroundRateReturned(double backGroundRate);
    }
}
