/*
 * Callback for a finished file move, carrying a flag for SD card use.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;




namespace Aldator.ConnectMobile4.DocumentPortal
{
    public interface IMoveFileLocationsCaller
    {
        void MoveCompleted(bool useSDCard);
    }
}
