/*
 * Shrinks the text of a list of TextViews step by step on a background thread until the text stops
 * wrapping. Each size change is posted to the activity's UI thread, and the thread waits 50 ms
 * before it reads the resulting LineCount. Set the properties before calling Go, because the
 * thread reads them after it starts. With SizeAllTextViewsTogether, every view gets the same size
 * until none of them wraps; otherwise each view is shrunk on its own.
 */
using Android.App;
using Android.Widget;
using System;
using System.Threading;
using Aldator.Common;
using Aldator.Connect.Common;
using System.Collections.Generic;

namespace Aldator.ConnectMobile4.Support
	{
	public class AdjustTextViewText
		{
		public int MSInitialPause { get { return m_msInitialPause; } set { m_msInitialPause = value; } }
		public int Step { get { return m_step; } set { m_step = value; } }
		public bool FitToOneLine { get { return m_fitToOneLine; } set { m_fitToOneLine = value; } }
		public bool SizeAllTextViewsTogether { get { return m_sizeAllTextViewsTogether; } set { m_sizeAllTextViewsTogether = value; } }

		private List<TextView> m_tViews;
		private Activity m_activity;
		private bool m_fitToOneLine;
		private bool m_sizeAllTextViewsTogether;
		/// <summary>
		/// -1 means no initial pause; only values above zero cause a sleep.
		/// </summary>
		private int m_msInitialPause = -1;
		/// <summary>
		/// Pixels taken off the text size on each iteration.
		/// </summary>
		private int m_step = 1;

		public AdjustTextViewText(List<TextView> tViews, Activity activity)
			{
			m_tViews = tViews;
			m_activity = activity;
			}

		public void Go()
			{
			Thread thread = new Thread(RunThreaded);
			thread.Start();
			}

		private void RunThreaded()
			{
			try
				{
				if (MSInitialPause > 0)
					{
					Thread.Sleep(MSInitialPause);
					}

				if (SizeAllTextViewsTogether)
					{
					SizeAllViewsOnOneLine();
					return;
					}

				int prevNoLines, noLines;
				foreach (TextView tView in m_tViews)
					{
					// Word count of the text: "Customer Orders" gives 2. Without FitToOneLine, the
					// loop stops once the line count is no more than this.
					prevNoLines = tView.Text.Split(' ').GetUpperBound(0) + 1;

					while (true)
						{
						// tSize is declared inside the loop, so each queued lambda captures its
						// own value.
						float tSize = tView.TextSize;
						tSize -= Step;
						ActivitySupport.RunOnActivityThread(m_activity, () =>
						{
							tView.SetTextSize(Android.Util.ComplexUnitType.Px, tSize);
							tView.RefreshDrawableState();
						});

						// Gives the UI thread time to apply the new size and lay out again before
						// LineCount is read.
						Thread.Sleep(50);

						noLines = tView.LineCount;

						if (FitToOneLine)
							{
							if (noLines == 1)
								break;
							else if (tSize <= 1)
								break;
							else
								continue;
							}

						// Also stops once the size reaches 1 or below.
						if (prevNoLines >= noLines || tSize <= 1)
							{
							break;
							}
						}
					}
				}
			catch (System.Exception ex)
				{
				AlertHandler.SendAlert(6137, "A problem occurred adjusting the startscreen text size", ex);
				}
			}

		private void SizeAllViewsOnOneLine()
			{
			// Starts from the first view's size, so all views end up at one shared size even if
			// they began at different sizes.
			float tSize = m_tViews[0].TextSize;

			do
				{
				tSize -= Step;
				ActivitySupport.RunOnActivityThread(m_activity, () =>
				{
					foreach (TextView tView in m_tViews)
						{
						tView.SetTextSize(Android.Util.ComplexUnitType.Px, tSize);
						tView.RefreshDrawableState();
						}
				});

				Thread.Sleep(50);
				} while (GetMaxNoLines() != 1 && tSize > 1);
			}

		/// <summary>
		/// Largest LineCount across the views; 0 for an empty list.
		/// </summary>
		private int GetMaxNoLines()
			{
			int max = 0;
			foreach (TextView tView in m_tViews)
				{
				if (tView.LineCount > max)
					max = tView.LineCount;
				}
			return max;
			}
		}
	}
