using System;
using System.Threading;
using Android.Views;
using Aldator.Common;

namespace Aldator.ConnectMobile4.Support
{
    /// <summary>
    /// Tells a single click on a list row from a double click: Go waits out the double-click time
    /// after the first click, then reports a double click if the same row was clicked again in that
    /// time, else a single click.
    /// </summary>
    public class ListViewClickManager
    {
        private readonly DateTime m_firstClickDT;
        private readonly View m_view;
        private readonly IListViewClickProcessor m_processor;
        private ListViewClickType m_clickType = ListViewClickType.Single;

        public ListViewClickManager(DateTime firstClickDT, View view, IListViewClickProcessor processor)
        {
            m_firstClickDT = firstClickDT;
            m_view = view;
            m_processor = processor;
        }

        /// <summary>
        /// Runs on its own thread.
        /// </summary>
        public void Go()
        {
            Thread.Sleep(IntConstants.TIMEOUT_MS);

            if (m_clickType == ListViewClickType.Double)
            {
                m_processor.RespondToDoubleClick(m_view);
            }
            else
            {
                m_processor.RespondToSingleClick(m_view);
            }
        }

        public void HandleAnotherClick(View view)
        {
            // A click on another row, or after the wait, does not make a double click.
            if (view == m_view && (TConverting.GetCurrentDT() - m_firstClickDT).TotalMilliseconds <= IntConstants.TIMEOUT_MS)
            {
                m_clickType = ListViewClickType.Double;
            }
        }
    }
}
