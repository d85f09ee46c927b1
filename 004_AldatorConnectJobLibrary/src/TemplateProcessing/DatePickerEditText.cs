/*
 * An edit box that takes no focus and opens a date picker on click, seeded from its text or
 * today's date, then writes the chosen date back as dd/MM/yyyy unless the dialog was left with
 * Back.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using System;
using Aldator.Common.DataStorage;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
	public class DatePickerEditText : EditText
	{
		public DatePickerEditText(Context context) : base(context)
		{
			Focusable = false;
			Click += DatePickerEditText_Click;
		}

		void DatePickerEditText_Click(object sender, EventArgs e)
		{
			DateTime dt = GetSelectedDate();
			// Android date pickers count months from zero, so March is passed as 2.
			Android.App.Dialog dialog = new TemplateDatePickerDialog(AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, DateChosen, dt.Year, dt.Month-1, dt.Day);
			dialog.SetTitle("Choose the date:");
			dialog.Show();
		}

		private DateTime GetSelectedDate()
		{
			if (Text == "")
				return TConverting.GetCurrentDT();
			return TConverting.ToDateTime(Text);
		}

		void DateChosen(object sender, Android.App.DatePickerDialog.DateSetEventArgs e)
		{
			if (TemplateDatePickerDialog.OnBackPressedVal == false)
				Text = e.Date.ToString("dd/MM/yyyy");
		}
	}
}
