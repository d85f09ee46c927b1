/*
 * Base touch listener that passes a press on a text view's right-hand compound drawable to the
 * subclass's OnDrawableTouch and leaves every other touch unhandled.
 */
using System;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Views;
using System.Linq;
using Android.Content;
using Aldator.Common;
using Aldator.Common.DataStorage;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
	public abstract class RightDrawableOnTouchListener : Java.Lang.Object, View.IOnTouchListener
	{
		private Drawable m_drawable;

		public abstract bool OnDrawableTouch(MotionEvent e);

		private int m_fuzz = 10;

		public RightDrawableOnTouchListener(TextView view)
		{
			// Compound drawables come as left, top, right, bottom, so index 2 is the right one; it
			// is captured once, so it must already be set on the view.
			System.Collections.Generic.List<Drawable> l_drawables = view.GetCompoundDrawables().ToList();
			if (l_drawables != null && l_drawables.Count == 4)
			{
				m_drawable = l_drawables[2];
			}
		}

		public bool OnTouch(View v, MotionEvent e)
		{
			if (e.Action == MotionEventActions.Down && m_drawable != null)
			{
				int x = (int)e.GetX();
				int y = (int)e.GetY();
				Rect bounds = m_drawable.Bounds;

				// The hit box is widened by m_fuzz pixels; for a 300-pixel view, a 40-pixel
				// drawable and 10 right padding, x from 250 to 300 counts.
				if (x >= (v.Width - bounds.Width() - m_fuzz)
					&& x <= (v.Width - v.PaddingRight + m_fuzz)
					&& y >= (v.PaddingTop - m_fuzz)
					&& y <= (v.Height - v.PaddingBottom) + m_fuzz)
				{
					return OnDrawableTouch(e);
				}
			}
			return false;
		}
	}
}
