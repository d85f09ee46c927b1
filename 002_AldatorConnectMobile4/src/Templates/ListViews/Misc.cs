/*
 * Two click contracts for list views: a signature list that reports a clicked position, and a pair
 * of click and long-click handlers.
 */
using System;
using Android.Views;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    public interface ISignatureClickRespondable
    {
        void ItemClicked(int position);
    }

    public interface IPopUpClicker
    {
        void tView_Click(Object sender, EventArgs e);
        void tView_LongClick(Object sender, View.LongClickEventArgs e);
    }
}
