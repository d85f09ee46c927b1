/*
 * Tracks whether a pop-up is showing and receives long clicks.
 */
using Android.Views;

namespace Aldator.ConnectMobile4.Templates
{
    public interface IPopUpUser
    {
        bool IsPopUpDisplayed { get; set; }
        void LongClickDetected(View view);
    }
}
