/*
 * Sends each touch on a view to an Android GestureDetector, first storing the view on
 * MyGestureDetector so its callbacks know which view was touched. If an exception occurs, its
 * message is logged and the touch is reported as unhandled.
 */
using System;
using Android.Views;
using Android.Content;
using Java.Lang;
using Aldator.Common;

namespace Aldator.ConnectMobile4.Diary
{
	public class MyGestureListener : Java.Lang.Object, View.IOnTouchListener
	{
		private GestureDetector m_gestureDetector;
		private MyGestureDetector m_myGestureDetector;

		public MyGestureListener(GestureDetector gestureDetector, MyGestureDetector myGestureDetector)
		{
			m_gestureDetector = gestureDetector;
			m_myGestureDetector = myGestureDetector;
		}

		public bool OnTouch(View v, MotionEvent e)
		{
			bool returnResult = false;
			try
			{
				m_myGestureDetector.ClickedView = v;
				// ClickedView must be set before this call, because the detector's callbacks run
				// inside it.
				returnResult = m_gestureDetector.OnTouchEvent(e);
			}
			catch(System.Exception exc) 
			{
				Log.WriteLog("An error occurred during MyGestureListener OnTouch [" + exc.Message + "]", ELogType.ERROR);
			}
			return returnResult;
		}

		public new void Dispose()
		{
			base.Dispose();
		}

		public new IntPtr Handle
		{
			get { return base.Handle; }
		}
	}
}
