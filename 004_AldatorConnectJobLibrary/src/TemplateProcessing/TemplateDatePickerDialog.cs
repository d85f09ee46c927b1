/*
 * Extends the Android date picker dialog so that a back press is recorded in a static flag, and an
 * optional caller object is kept in a static field. Every instance shares both values, and each
 * constructor clears the flag, so it reflects only the most recently created dialog.
 */
using System;
using Android.App;
using Android.Content;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{

	public class TemplateDatePickerDialog : DatePickerDialog
	{
		static bool m_onBackPressed = false;
		static Object m_callingObject = false;

		public TemplateDatePickerDialog(Context context, EventHandler<DatePickerDialog.DateSetEventArgs> callback, int year, int month, int day)
		 : base(context, callback, year, month, day)
		{
			OnBackPressedVal = false;
		}

		public TemplateDatePickerDialog(Context context, EventHandler<DatePickerDialog.DateSetEventArgs> callback, int year, int month, int day, Object callingObject)
		 : this(context, callback, year, month, day)
		{
			CallingObject = callingObject;
		}

		public static bool OnBackPressedVal
		{
			set { m_onBackPressed = value; }
			get { return m_onBackPressed; }
		}

		public static object CallingObject
		{
			set { m_callingObject = value; }
			get { return m_callingObject; }
		}


		public override void OnBackPressed()
		{
			// The flag is set before the base handling runs, so it is already true when the dialog
			// closes through the back press.
			OnBackPressedVal = true;
			base.OnBackPressed();
		}
	}

}
