using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

using Android.App;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Android.Util;

using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;

namespace Aldator.ConnectMobile4.Templates.TemplateForms
{
	/// <summary>
	/// Shrinks header TextViews on a background thread until they fit, then applies one shared size
	/// to all of them and caches it per template and orientation.
	/// </summary>
	public class AdjustTextViewTextTemplateForm
	{
		private List<TextView> m_tViews;
		private Activity m_activity;
		private bool m_isPortrait;
		private String m_templateName;
		private IAdjustTextViewTextTemplateFormCaller m_parent;
		bool m_fitAllTextToOneLine = true;

		public AdjustTextViewTextTemplateForm(List<TextView> tViews, Activity activity, bool isPortrait, String templateName, IAdjustTextViewTextTemplateFormCaller parent)
		{
			m_tViews = tViews;
			m_activity = activity;
			m_isPortrait = isPortrait;
			m_templateName = templateName;
			m_parent = parent;
            m_fitAllTextToOneLine = Aldator.Connect.Common.Settings.GetSettings().GetSettingValueBoolean("ForceTemplateHeadersToOneLine", true);
		}

		public void Go()
		{
			new Thread(RunThreaded).Start();
		}

        /// <summary>
        /// Headers are set to white while they are measured and turned back to black in finally, so
        /// the intermediate sizes are not shown. The parent is notified only if the activity still
        /// exists.
        /// </summary>
        private void RunThreaded()
        {
            try
            {
                if (AndroidSystemFuncs.IsActivityDisposed(m_activity))
                {
                    return;
                }

                SetAllHeadersTextColour(Color.White);

                // This pause gives the UI thread time to lay the headers out before LineCount is
                // read.
                Thread.Sleep(50);

                // A cached value of -1 means nothing is stored yet, so it has to be measured.
                float size = TemplateHeaderCache.GetSavedValue(m_templateName, m_isPortrait);
                if (size != -1)
                {
                    ResizeAllHeaders(size);
                    return;
                }

                List<TextView> tViews;
                if (m_fitAllTextToOneLine)
                {
                    // When not forcing one line, a header counts as oversized only if it has more
                    // lines than words. For example, "Job Site Notes" needs resizing only above 3
                    // lines.
                    tViews = m_tViews.Where(p => p.LineCount > 1).ToList();
                }
                else
                {
                    // I think that the .LineCount on a textview will include \n's and if the text is too long it wraps.
                    // So there are technically two times when more that one line is generated here: when the box isn't big enough (scale down the font)
                    // and when someone uses \n to draw on multiple lines in the designer.  We don't know what's right in this situation.
                    tViews = m_tViews.Where(p => p.LineCount >
                      p.Text.Split(' ').GetUpperBound(0) + 1
                      ).ToList();
                }
                bool parentPaused = false;

                if (tViews.Count > 0)
                {
                    // Note: We don't use i = tview.TextSize because it may not be valid.  We need a starting point that fits
                    float i = float.MaxValue;
                    // i collects the smallest size any header reached, so that every header ends
                    // up at that one size.
                    foreach (TextView tView in tViews)
                    {
                        int linesAtThisFontSize = tView.Text.Split(' ').GetUpperBound(0) + 1;
                        while (true)
                        {
                            // If anybody is running a huge Connect file, the TemplateHeaderCache can be REALLY slow because we never keep grabbing the stack.
                            // This means that if the calling activity is paused (ie, the user is pressing the back button), this thread still eventually
                            // causes the whole activity to restart when its finished with the cache.  Put some code in here to stop the thread hanging around
                            // when the parent activity is paused.
                            if (m_parent.IsActivityPaused())
                            {
                                // Shrinking still runs to the end, but a paused parent stops the
                                // result from being cached or applied.
                                parentPaused = true;
                            }
                            float tSize = tView.TextSize;
                            // Each pass takes 5px off. For example, 40px becomes 35 and then 30
                            // until it fits, or the size drops to 1px or below.
                            tSize -= 5;
                            if (tSize < i)
                            {
                                i = tSize;
                            }
                            // The size is set on the UI thread, and the sleep that follows lets
                            // layout update before LineCount is read again.
                            ActivitySupport.RunOnActivityThread(m_activity, () =>
                            {
                                tView.SetTextSize(ComplexUnitType.Px, tSize);
                                tView.RefreshDrawableState();
                            });
                            Thread.Sleep(100);
                            int lineCount = tView.LineCount;
                            if (m_fitAllTextToOneLine)
                            {
                                if (lineCount == 1)
                                {
                                    break;
                                }
                                else if (tSize <= 1)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // Hit a minimum resize value, or lines match characters (no wrapped text)
                                if (linesAtThisFontSize >= lineCount || tSize <= 1)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // MaxValue here means no header was shrunk, so nothing is saved.
                    if ((i != float.MaxValue) && (!parentPaused))
                    {
                        TemplateHeaderCache.SaveValue(m_templateName, m_isPortrait, i);
                        ResizeAllHeaders(i);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6137, "A problem occurred adjusting the startscreen text size", ex, EAlertPriority.Normal);
            }
            finally
            {
                Thread.Sleep(50);
                if (!AndroidSystemFuncs.IsActivityDisposed(m_activity))
                {
                    SetAllHeadersTextColour(Color.Black);                          
                    m_parent.TextViewAdjustmentFinished();
                }
            }
        }

		private void ResizeAllHeaders(float newSize)
		{
			ActivitySupport.RunOnActivityThread(m_activity, () =>
				{
					foreach (TextView tv in m_tViews)
					{
						tv.SetTextSize(ComplexUnitType.Px, newSize);
						tv.RefreshDrawableState();
					}
				});
		}

		private void SetAllHeadersTextColour(Android.Graphics.Color colour)
		{
            ActivitySupport.RunOnActivityThread(m_activity, () =>
			{
                try
                {
                    foreach (TextView tv in m_tViews)
                    {
                        tv.SetTextColor(colour);
                        tv.RefreshDrawableState();
                    }
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(6569, "A problem occurred in AdjustTextViewTextTemplateForm.SetAllHeadersTextColour", ex, EAlertPriority.Normal);
                }
			});
		}
	}
}
