/*
 * Transfer form modes. PickUpAfterTransfer has the same value as PickUp, so a switch or comparison
 * cannot tell those two apart.
 */
using System.Runtime;

using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.Stock;

using Android.Widget;
using Android.Graphics;
using Android.Content;

namespace Aldator.ConnectMobile4.Stock.Transfer
{
    public enum StockTransferFormMode { PickUp, Transfer, PickUpAfterTransfer = PickUp };
}
