/*
 * Callback through which a certificate fetch passes a cancellation back to its caller.
 */
using Aldator.Connect.JobLibrary.JobData;
using Aldator.ConnectMobile4.Support;

using Android.Content;
using Android.Views;
using Android.Widget;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    public interface IGetCertificateCaller
    {
        void Cancel();
    }
}
