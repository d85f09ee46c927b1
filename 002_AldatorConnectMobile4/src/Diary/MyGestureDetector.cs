/*
 * Turns raw touches on a view into click, long-click and left/right swipe calls on an
 * IGestureRespondable. MyGestureListener sets ClickedView before each event reaches the Android
 * GestureDetector, which then calls these overrides. Taps and long presses are debounced through
 * one shared last-click time. A fling that stays level, travels far enough and moves fast enough
 * fires RespondLeft or RespondRight and records the fling time. OnDown starts a worker thread
 * that, after 600 ms, checks whether the latest scroll barely moved from the down point. If so, it
 * delivers a click on the activity thread; the scroll data is shared with that thread under
 * m_scrollObjectLock.
 */
using System;
using Android.Content;
using Android.Views;
using Android.App;
using Aldator.Common;
using System.Threading;
using Aldator.ConnectMobile4.Support;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.Diary
{
	public class MyGestureDetector : GestureDetector.SimpleOnGestureListener
	{
		View m_clickedView;
		Activity m_activity = null;
		/// <summary>
		/// Set to the number of pixels in a tenth of an inch; CheckForScrollEvent uses it as the
		/// maximum movement that still counts as a click.
		/// </summary>
		int m_pixelThreshold = 0;

		public View ClickedView
		{
			get { return m_clickedView; }
			set { m_clickedView = value; }
		}
	
		object m_scrollObjectLock = new object();


		/// <summary>
		/// Holds the position and time of the most recent scroll step.
		/// </summary>
		private class ScrollObject
		{
			public int MSSincePreviousEvent { get; set; }
			public float Distance { get; set; }
			public DateTime DT { get; set; }
			public float RawX { get; set; }
			public float RawY { get; set; }
			public float X { get; set; }
			public float Y { get; set; }
		}



		public MyGestureDetector(IGestureRespondable parent, Activity activity) 
		{
			m_activity = activity;
			ParentActivity = parent;
			SizePixels sizePixels = ViewSupport.GetScreenSizePixels(activity);
			SizeInches sizeInches = ViewSupport.GetScreenSizeInches(activity);
			double pixelsPerInchWidth = sizePixels.Width / sizeInches.Width;
			double pixelsPerInchHeight = sizePixels.Height / sizeInches.Height;
			double avgPixelsPerInches = (pixelsPerInchWidth + pixelsPerInchHeight) / 2;
			// For example, 1080x1920 pixels on a 2.5x4.4 inch screen gives about 432 and 436
			// pixels per inch. Their average is about 434, so the threshold is 43 pixels.
			m_pixelThreshold = (int)(0.1 * avgPixelsPerInches);
		}

		private IGestureRespondable m_parentActivity;

		/// <summary>
		/// The setter is public and the getter private, so callers can assign the responder but not
		/// read it back.
		/// </summary>
		public IGestureRespondable ParentActivity
		{
			private get { return m_parentActivity; }
			set { m_parentActivity = value; }
		}

		public override bool OnSingleTapUp(MotionEvent e)
		{
			bool returnResult = base.OnSingleTapUp(e);
			Log.WriteLog("MyGestureDetector - OnSingleTapUp returns [" + returnResult.ToString() + "]", ELogType.DEBUG);
			// Sleeps 100 ms on the thread that delivers the event before returning.
			Thread.Sleep(100);
			return returnResult;
		}

		public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
		{
			// Computes the straight-line length of this scroll step; for example, steps of 3 and 4
			// give 5.
			float distanceMoved = GetDistanceMoved(distanceX, distanceY);
			AddScrollObject(distanceMoved, DateTime.Now, e2.GetX(), e2.GetY(), e2.RawX, e2.RawY);
			return base.OnScroll(e1, e2, distanceX, distanceY);
		}

		ScrollObject m_scrollObject = null;

		/// <summary>
		/// Each scroll replaces the stored snapshot, so only the latest one survives.
		/// </summary>
		private void AddScrollObject(float distance, DateTime dt, float x, float y, float rawX, float rawY)
		{
			// Locked because CheckForScrollEvent reads the snapshot from a worker thread.
			lock (m_scrollObjectLock)
			{
				m_scrollObject = new ScrollObject()
				{
					Distance = distance,
					DT = dt,
					RawX = rawX,
					RawY = rawY,
					X = x,
					Y = y
				};
			}
		}

		private float GetDistanceMoved(float distanceX, float distanceY)
		{
			return (float)Math.Sqrt(Math.Pow(distanceX, 2) + Math.Pow(distanceY, 2));
		}

		public override void OnLongPress(MotionEvent e)
		{
			Log.WriteLog("MyGestureDetector - OnLongPress", ELogType.DEBUG);

			if (ClickedView == null)
				Log.WriteLog("MyGestureDetector - ClickedView = null", ELogType.DEBUG);
			else
				Log.WriteLog("MyGestureDetector - ClickedView = " + ClickedView.ToString(), ELogType.DEBUG);

			if (ClickedView != null)
			{
				// Long presses share the click debounce, so a long press soon after a tap is
				// ignored.
				if (HasEnoughTimeElapsedSinceLastClick(ClickedView))
					ParentActivity.RespondToLongClick(ClickedView, e.GetX(), e.GetY());
			}
			base.OnLongPress(e);
		}

		public override bool OnSingleTapConfirmed(MotionEvent e)
		{
			// Any exception is reported as a warning, and the base result is still returned.
			try
			{
				if (ClickedView != null)
				{
					if (HasEnoughTimeElapsedSinceLastClick(ClickedView))
						ParentActivity.RespondToClick(ClickedView, e.GetX(), e.GetY());
				}

				Log.WriteLog("MyGestureDetector - OnSingleTapConfirmed", ELogType.DEBUG);
				if (ClickedView == null)
					Log.WriteLog("MyGestureDetector - ClickedView = null", ELogType.DEBUG);
				else
					Log.WriteLog("MyGestureDetector - ClickedView = " + ClickedView.ToString(), ELogType.DEBUG);
			}
			catch (System.Exception exc)
			{
				AlertHandler.SendAlert(6417, "A problem occurred in OnSingleTapConfirmed.", exc, EAlertLevel.WARNING);
				Log.WriteLog("A problem occurred in OnSingleTapConfirmed.", ELogType.ERROR);
				Log.WriteErrorLog(exc);
			}
			return base.OnSingleTapConfirmed(e);
		}

		DateTime m_dtLastClick = default(DateTime);

		/// <summary>
		/// The threshold is 500 ms for the jobStringLayout and dailyTimeSheet views and 1500 ms for
		/// any other view. Only an accepted click moves the last-click time. For example, after a
		/// click at 0 ms on another view, a click at 1200 ms is rejected and one at 1600 ms is
		/// accepted.
		/// </summary>
		private bool HasEnoughTimeElapsedSinceLastClick(View clickedView)
		{
			bool result = false;

			DateTime dtNow = DateTime.Now;

			int msThreshold = (clickedView.Id == Resource.Id.jobStringLayout || clickedView.Id == Resource.Id.dailyTimeSheet) ? 500 : 1500;

			if (m_dtLastClick == default(DateTime))
			{
				Android.Util.Log.Debug("G7", "m_dtLastClick force set");
				// On the first call the last click is put exactly the threshold back, so the very
				// first click is accepted.
				m_dtLastClick = dtNow.AddMilliseconds(-msThreshold);
			}

			int msFromLastClick = (int)(dtNow - m_dtLastClick).TotalMilliseconds;

			if (msFromLastClick < msThreshold)
				result = false;
			else
				result = true;

			if (result)
				m_dtLastClick = dtNow;

			return result;
		}

		public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			try
			{
				#region Check if likely 'scroll'-type event
				// Too much vertical travel means the gesture is treated as a scroll, and the fling
				// is not handled.
				var ySeparation = Math.Abs(e1.GetY() - e2.GetY());
				// -ve velocityY is a 'scroll up'
				// +ve velocityY is a 'scroll down'
				if (ySeparation > IntConstants.SWIPE_MAX_OFF_PATH)
					return false;
				#endregion

				#region Check if likely 'swipe'-type event
				// A swipe needs both the minimum horizontal distance and the minimum horizontal
				// speed.
				bool hasMovedLeft = e1.GetX() - e2.GetX() > IntConstants.SWIPE_MIN_DISTANCE;
				bool hasMovedRight = e2.GetX() - e1.GetX() > IntConstants.SWIPE_MIN_DISTANCE;
				bool isFastEnough = Math.Abs(velocityX) > IntConstants.SWIPE_THRESHOLD_VELOCITY;
				if (hasMovedLeft && isFastEnough)
				{
					if (m_parentActivity != null)
					{
						m_parentActivity.RespondLeft();
						// Recording the fling time lets a pending CheckForScrollEvent for the same
						// press skip its click.
						m_onFlingDT = DateTime.Now;
						return true;
					}
				}
				else if (hasMovedRight && isFastEnough)
				{
					if (m_parentActivity != null)
					{
						m_parentActivity.RespondRight();
						m_onFlingDT = DateTime.Now;
						return true;
					}
				}
				#endregion
			}
			catch { }
			// Reached when the gesture is neither swipe, when no responder is set, or when an
			// exception was swallowed.
			return false;

		}

		MotionEvent m_onDownMotionEvent = null;
		DateTime m_onDownDT;

		DateTime m_onFlingDT;

		public override bool OnDown(MotionEvent e)
		{
			// Android recycles the event once OnDown returns, so CheckForScrollEvent reads a copy.
			m_onDownMotionEvent = MotionEvent.Obtain(e);
			// CheckForScrollEvent compares this press time with the last fling time.
			m_onDownDT = DateTime.Now;
			(new Thread(new ThreadStart(CheckForScrollEvent))).Start();
			Log.WriteLog("MyGestureDetector - OnDown", ELogType.DEBUG);
			return true;
		}

		/// <summary>
		/// Runs on a worker thread and waits 600 ms before reading the latest scroll. It gives up
		/// if a fling happened at or after this press. The scroll must be between 200 and 1000 ms
		/// old, and its raw position within m_pixelThreshold of the press point. For example, a
		/// press at (100,200) and a last scroll at (120,215) are 25 pixels apart, within a 43-pixel
		/// threshold, so the gesture becomes a click at the scroll's local coordinates.
		/// </summary>
		private void CheckForScrollEvent()
		{
			ScrollObject scrollObject = null;
			DateTime dtNow = default(DateTime);
			try
			{
				dtNow = DateTime.Now;
				Thread.Sleep(600);

				lock (m_scrollObjectLock)
				{
					scrollObject = m_scrollObject;
				}

				if (scrollObject != null)
				{
					if (m_onFlingDT >= m_onDownDT)
						return;

					double dtDiff = (DateTime.Now - scrollObject.DT).TotalMilliseconds;
					if (dtDiff > 200 && dtDiff < 1000)
					{
						double distanceMoved = Math.Sqrt(Math.Pow((double)(m_onDownMotionEvent.RawX - scrollObject.RawX), 2) + Math.Pow((double)(m_onDownMotionEvent.RawY - scrollObject.RawY), 2));

						if (distanceMoved <= m_pixelThreshold)
						{
							// The click is marshalled to the activity thread because the responder
							// works with views.
							ActivitySupport.RunOnActivityThread(m_activity, new Action(() =>
                            {
                                try
                                {
                                    ParentActivity.RespondToClick(ClickedView, scrollObject.X, scrollObject.Y);
                                }
                                catch (System.Exception exc)
                                {
                                    Log.WriteErrorLog(exc);
                                }
                            }));
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                AlertHandler.SendAlert(6564, "A problem occurred in CheckForScrollEvent", exc, EAlertLevel.WARNING);
            }
		}
	}
}
